/*
 * Opens the help or settings popup from the side menu, then closes the menu. Button events from
 * the view are subscribed and unsubscribed together with the base controller's own handlers. Each
 * click first runs the matching intent callback, which may be null, then plays the click sound.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Views;

namespace IxbeLor.HomeScreen.Controllers
{
    public class HamburgerMenuPopupControllerIntent
    {
        public Action OnSettingsClicked;
        public Action OnHelpClicked;
    }

    /// <summary>
    /// Receives callbacks from its opener through the intent and returns an EmptyIntent.
    /// </summary>
    public class HamburgerMenuPopupController : NavViewController<HamburgerMenuPopupView, HamburgerMenuPopupControllerIntent, EmptyIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.SettingsButtonClicked += SettingsButtonClicked;
            View.HelpButtonClicked += HelpButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.SettingsButtonClicked -= SettingsButtonClicked;
            View.HelpButtonClicked -= HelpButtonClicked;
        }

        private void HelpButtonClicked()
        {
            Intent.OnHelpClicked?.Invoke();
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            // The target popup is requested before this menu closes itself.
            PopupNavManager.Instance.ShowPopup<HelpPopupController>();
            
            Close();
        }

        private void SettingsButtonClicked()
        {
            Intent.OnSettingsClicked?.Invoke();
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            PopupNavManager.Instance.ShowPopup<SettingsDisplayController>();
            
            Close();
        }

    }
}
