/*
 * Popup view that turns button presses into the not-now and delete events its controller listens
 * to.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.User.Views
{
    public class DeleteAccountPopupView : NavView<EmptyIntent>
    {
        /// <summary>
        /// Empty default delegates let Invoke run without null checks.
        /// </summary>
        public event Action OnNotNowClicked = () => { };
        public event Action OnDeleteClicked = () => { };
        
        [SerializeField] private Button closeButton;
        [SerializeField] private Button notNowButton;
        [SerializeField] private Button deleteAccountButton;
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            // The close button closes the view directly and raises no event, so the controller's
            // not-now callback does not run for it.
            closeButton.onClick.AddListener(Close);
            notNowButton.onClick.AddListener(OnNotNowClick);
            deleteAccountButton.onClick.AddListener(OnDeleteAccountClick);
        }
        
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            closeButton.onClick.RemoveListener(Close);
            notNowButton.onClick.RemoveListener(OnNotNowClick);
            deleteAccountButton.onClick.RemoveListener(OnDeleteAccountClick);
        }
        
        private void OnNotNowClick()
        {
            OnNotNowClicked.Invoke();
        }
        
        private void OnDeleteAccountClick()
        {
            OnDeleteClicked.Invoke();
        }
    }
}
