/*
 * Relays the need-more-funds popup's close and get-more clicks as events. Unlike the views wired
 * to the base Close, the close button here only raises CloseClicked, which leaves closing to the
 * subscriber.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine.UI;
using UnityEngine;

namespace IxbeLor.HomeScreen.Views
{
    public class NeedMoreFundsPopupView : NavView<EmptyIntent>
    {
        public event Action GetMoreClicked = delegate {};
        public event Action CloseClicked = delegate {};

        [SerializeField] private Button closeButton;
        [SerializeField] private Button getMoreButton;

        /// <summary>
        /// The base subscription runs first, and UnsubscribeFromUiEvents removes the same two
        /// handlers, so repeated open cycles do not stack them.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseClicked);
            getMoreButton.onClick.AddListener(OnGetMoreButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            getMoreButton.onClick.RemoveListener(OnGetMoreButtonClicked);
        }
        
        private void OnGetMoreButtonClicked()
        {
            GetMoreClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }
    }
}
