/*
 * Relays the virtual currency info popup's get-tokens click as an event, while the close button
 * calls the base Close directly.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine.UI;
using UnityEngine;
namespace IxbeLor.HomeScreen.Views
{
    public class VirtualCurrencyInfoPopupView : NavView<EmptyIntent>
    {
        public event Action GetTokenClicked = delegate {};

        [SerializeField] private Button closeButton;
        [SerializeField] private Button getTokensButton;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(Close);
            getTokensButton.onClick.AddListener(OnGetTokenClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(Close);
            getTokensButton.onClick.RemoveListener(OnGetTokenClicked);
        }
        
        private void OnGetTokenClicked()
        {
            // Subscribers run before Close, while the popup is still open, and the popup then
            // closes itself whatever they did.
            GetTokenClicked.Invoke();
            Close();
        }
    }
}
