/*
 * The sign-up popup view, built on the shared profile editing base. It adds a login button that
 * raises LoginClicked and a setter that shows a given sprite in the inherited selected image. The
 * login listener is added and removed together with the base class's UI events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views
{
    public class SignUpPopupView : BaseProfileDataEditView<Controllers.SignUpPopupIntent>
    {
        public event Action LoginClicked = () => { };
        
        [SerializeField]
        private Button loginButton;

        public void SetAvatarSprite(Sprite avatarSprite)
        {
            selectedImage.sprite = avatarSprite;
        }

        public override void ResetState()
        {
            // The close button's visibility follows the intent's ShowCloseButton each time the
            // state resets.
            closeButton.gameObject.SetActive(Intent.ShowCloseButton);
        }

        private void OnLoginClicked()
        {
            LoginClicked.Invoke();
        }
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            loginButton.onClick.AddListener(OnLoginClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            loginButton.onClick.RemoveListener(OnLoginClicked);
        }
    }
}
