/*
 * A confirmation popup with yes, no and close buttons. Yes raises AcceptButtonClicked and no
 * raises RejectButtonClicked. Close calls the view's own Close without raising any event. Each
 * listener added in SubscribeToUiEvents is removed in UnsubscribeFromUiEvents.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine.UI;
using UnityEngine;

namespace IxbeLor.Auth.Views
{
    public class SignOutPopupView: NavView<EmptyIntent>
    {
        [SerializeField] private Button yesButton;
        [SerializeField] private Button noButton;
        [SerializeField] private Button closeButton;
        
        /// <summary>
        /// Empty default handlers let Invoke run with no subscribers.
        /// </summary>
        public event Action AcceptButtonClicked = () => { };
        public event Action RejectButtonClicked = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            yesButton.onClick.AddListener(OnAcceptButtonClicked);
            noButton.onClick.AddListener(OnRejectButtonClicked);
            closeButton.onClick.AddListener(Close);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            yesButton.onClick.RemoveListener(OnAcceptButtonClicked);
            noButton.onClick.RemoveListener(OnRejectButtonClicked);
            closeButton.onClick.RemoveListener(Close);
        }

        private void OnRejectButtonClicked()
        {
            RejectButtonClicked.Invoke();
        }
        
        private void OnAcceptButtonClicked()
        {
            AcceptButtonClicked.Invoke();
        }
    }
}
