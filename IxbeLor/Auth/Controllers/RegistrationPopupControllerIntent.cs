using System;

namespace IxbeLor.Auth.Controllers
{
    public class RegistrationPopupControllerIntent
    {
        /// <summary>
        /// Separate callbacks let the caller react differently to sign-in, registration and close.
        /// </summary>
        public bool ShowCloseButton;
        public string SourceForEvents;
        public Action OnUserSignedIn;
        public Action OnUserRegistered;
        public Action OnCloseTouched;
    }
}
