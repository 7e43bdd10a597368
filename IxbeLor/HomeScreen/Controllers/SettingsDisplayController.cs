/*
 * Drives the settings popup: toggles for sound, music and haptics, links to the FAQ and privacy
 * policy, and entry points for sign-in, sign-out and account deletion. Show reads the current
 * audio, haptic and registration state into the view intent. The toggle handlers write straight
 * back to the sound and haptic managers. Sign-in and sign-out close this popup before opening
 * their own. The delete-account popup opens on top of it and closes it through its callbacks.
 */
using IxbeLor.Auth.Controllers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.HomeScreen.Views;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Controllers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using IxbeLor.WebView.Coontrollers;

using UnityEngine;

using AnalyticsManager = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.HomeScreen.Controllers
{
    public class SettingsDisplayController : NavViewController<SettingsDisplayView, EmptyIntent, SettingDisplayViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.FaqClick += OnFAQClick;
            View.PrivacyPolicyClick += OnPrivacyPolicyClick;
            View.SignInClick += OnSignInClick;
            View.SignOutClick += OnSignOutClick;
            View.SoundToggleClick += OnSoundToggleClick;
            View.MusicToggleClick += OnMusicToggleClick;
            View.HapticToggleClick += OnHapticToggleClick;
            View.DeleteAccountClicked += OnDeleteAccountClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.FaqClick -= OnFAQClick;
            View.PrivacyPolicyClick -= OnPrivacyPolicyClick;
            View.SignInClick -= OnSignInClick;
            View.SignOutClick -= OnSignOutClick;
            View.SoundToggleClick -= OnSoundToggleClick;
            View.MusicToggleClick -= OnMusicToggleClick;
            View.HapticToggleClick -= OnHapticToggleClick;
            View.DeleteAccountClicked -= OnDeleteAccountClicked;
        }

        public override void Show(object emptyIntent)
        {
            SetControllerIntent(emptyIntent);

            // IsRegistered falls back to false when no user data is loaded, so the view is set up
            // as unregistered.
            ShowView(new SettingDisplayViewIntent()
            {
                SoundVolumeEnabled = MonoSingleton<SoundManager>.Instance.SfxVolumeEnabled,
                MusicVolumeEnabled = MonoSingleton<SoundManager>.Instance.MusicVolumeEnabled,
                HapticEnabled = LazySingleton<HapticManager>.Instance.HapticEnabled,
                IsRegistered = LazySingleton<UserManager>.Instance.UserData?.IsRegistered ?? false,
            });
        }

        private void OnFAQClick()
        {
            // Opens the FAQ in an in-app web popup where a web view is supported. Otherwise it
            // hands the URL to the system through Application.OpenURL.
            if (UniWebView.IsWebViewSupported)
            {
                ShowWebView(GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.FaqUrl, "FAQ");
            }
            else
            {
                Application.OpenURL(GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.FaqUrl);
            }
        }

        /// <summary>
        /// Uses the same web view fallback as the FAQ link, with the privacy policy URL.
        /// </summary>
        private void OnPrivacyPolicyClick()
        {
            if (UniWebView.IsWebViewSupported)
            {
                ShowWebView(GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.PrivacyPolicyUrl, "Privacy");
            }
            else
            {
                Application.OpenURL(GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.PrivacyPolicyUrl);
            }
        }

        private void ShowWebView(string url, string title)
        {
            PopupNavManager.Instance.ShowPopup<WebPopupController>(new WebPopupIntent
            {
                Title = title,
                Url = url
            });
        }

        private void OnSignInClick()
        {
            // Settings is closed before the sign-in popup opens, and the OnLogin callback does not
            // reopen it.
            Close();

            MonoSingleton<AnalyticsManager>.Instance.LogEvent("clicked",
                "sign_in",
                "settings");

            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

            PopupNavManager.Instance.ShowPopup<SignInPopupController>(new SignInPopupControllerIntent()
            {
                SourceScreenForEvents = "settings",
                OnLogin = async () =>
                {
                    // After a login the app reloads its state for the new user. The loading HUD is
                    // shown, and cached startup and service data is cleared while core data is
                    // kept. Wallet and progression refreshes start without being awaited, and
                    // startup data is loaded for the new user id. The finally block hides the HUD
                    // even if loading throws. In that case the exception propagates, and the
                    // launch sequence and home tab update are skipped.
                    LazySingleton<LoadingHUDManager>.Instance.Show();

                    LazySingleton<AppStartupManager>.Instance.Clear();
                    GameServiceManager.Instance.Clear(withCoreData: false);

                    LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "settings").FireAndForget();
                    LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "settings").FireAndForget();

                    try
                    {
                        await LazySingleton<AppStartupManager>.Instance.LoadData(LazySingleton<UserManager>.Instance.UserData?.UserId);
                    }
                    finally
                    {
                        LazySingleton<LoadingHUDManager>.Instance.Hide();
                    }

                    await LazySingleton<AppStartupManager>.Instance.ShowAppLaunchSequence(GameServiceManager.Instance.AppCloseCT);
                    HomeTabController.UpdateHomeTabRequestedExternally.Invoke();
                }
            });
        }

        private void OnSignOutClick()
        {
            Close();
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            PopupNavManager.Instance.ShowPopup<SignOutPopupController>(new EmptyIntent());
        }

        /// <summary>
        /// Each slider acts as an on/off switch: any value above zero enables the setting, and zero
        /// or below disables it. For example, 0.5 turns sound effects on and 0 turns them off.
        /// </summary>
        private void OnSoundToggleClick(float sliderValue)
        {
            MonoSingleton<SoundManager>.Instance.SfxVolumeEnabled = sliderValue > 0f;
        }

        private void OnMusicToggleClick(float sliderValue)
        {
            MonoSingleton<SoundManager>.Instance.MusicVolumeEnabled = sliderValue > 0f;
        }

        private void OnHapticToggleClick(float sliderValue)
        {
            LazySingleton<HapticManager>.Instance.HapticEnabled = sliderValue > 0f;
        }

        /// <summary>
        /// Settings stays open under the delete-account popup, and both its not-now and logout
        /// callbacks close it.
        /// </summary>
        private void OnDeleteAccountClicked()
        {
            PopupNavManager.Instance.ShowPopup<DeleteAccountPopupController>(new DeleteAccountControllerIntent
            {
                OnNotNowClicked = Close,
                OnLogout = Close
            });
        }
    }
}
