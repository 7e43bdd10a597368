/*
 * Exposes the follow-us popup's four buttons as plain events. Button listeners are attached in
 * SubscribeToUiEvents and detached in UnsubscribeFromUiEvents. Each listener only forwards the
 * click to its event, which the controller handles.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.FollowUs.Views
{
    public class FollowUsPopupView : NavView<EmptyIntent>
    {
        /// <summary>
        /// Each event starts with an empty handler, so Invoke works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action InstagramButtonClicked = () => { };
        public event Action TwitterButtonClicked = () => { };
        public event Action FacebookButtonClicked = () => { };
        public event Action CloseButtonClicked = () => { };
        
        [SerializeField] private Button instagramButton;
        [SerializeField] private Button twitterButton;
        [SerializeField] private Button facebookButton;
        [SerializeField] private Button popupCloseButton;

        /// <summary>
        /// The base subscription runs first. Each listener added here is matched by a removal in
        /// UnsubscribeFromUiEvents, so repeated subscribe cycles do not stack clicks.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            instagramButton.onClick.AddListener(OnInstagramButtonClicked);
            twitterButton.onClick.AddListener(OnTwitterButtonClicked);
            facebookButton.onClick.AddListener(OnFacebookButtonClicked);
            popupCloseButton.onClick.AddListener(OnCloseButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            instagramButton.onClick.RemoveListener(OnInstagramButtonClicked);
            twitterButton.onClick.RemoveListener(OnTwitterButtonClicked);
            facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            popupCloseButton.onClick.RemoveListener(OnCloseButtonClicked);
        }
        
        /// <summary>
        /// Forwarding through named private methods gives RemoveListener the same target and method
        /// that AddListener received.
        /// </summary>
        private void OnInstagramButtonClicked()
        {
            InstagramButtonClicked.Invoke();
        }

        private void OnTwitterButtonClicked()
        {
            TwitterButtonClicked.Invoke();
        }

        private void OnFacebookButtonClicked()
        {
            FacebookButtonClicked.Invoke();
        }

        private void OnCloseButtonClicked()
        {
            CloseButtonClicked.Invoke();
        }
    }
}
