/*
 * Shows the landing screen and at once opens a sign-up popup over it. Both the popup's login and
 * its sign-in callbacks go to the single OnUserSignedIn action taken from the screen's intent.
 */
using System;
using IxbeLor.Auth.Controllers;
using IxbeLor.Core.Navigation;

namespace Features.Landing
{
    
    public class SolitaireLandingScreenControllerIntent
    {
        /// <summary>
        /// Defaults to an empty action, so invoking it when no callback was supplied does nothing.
        /// </summary>
        public Action OnUserSignedIn = () => { };
    }
    
    public class SolitaireLandingScreenController : NavViewController<SolitaireLandingScreenView, SolitaireLandingScreenControllerIntent, EmptyIntent>
    {
        public override void Show(object intent)
        {
            base.Show(intent);

            var signUpIntent = new SignUpPopupIntent
            {
                OnUserLoginCallback = OnUserSignedIn,
                OnUserSignInCallback = OnUserSignedIn
            };
            
            PopupNavManager.Instance.ShowPopup<SignUpPopupController>(signUpIntent);
            
        }

        private void OnUserSignedIn()
        {
            Intent.OnUserSignedIn.Invoke();
        }
    }
}
