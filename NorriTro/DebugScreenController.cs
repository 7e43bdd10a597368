/*
 * Drives the debug screen: it listens for the button events its view raises and answers each one.
 * Depending on the button, it opens the sign-out, sign-up or registration popup, reloads user data
 * and moves to the home screen, asks for the rate-us popup, forces a crash, or stores or clears
 * the custom gateway and identity URLs in Preferences. The registration and home actions first
 * check that the user is authorized. Handlers are added in SubscribeToEvents and removed in
 * UnsubscribeFromEvents, so both lists must name the same handlers.
 */
using IxbeLor.Auth.Controllers;
using IxbeLor.Auth.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.RateUs.Managers;
using IxbeLor.User.Managers;
using UnityEngine;
using UnityEngine.Diagnostics;

namespace NorriTro
{
    public class DebugScreenController : NavViewController<DebugScreenView, EmptyIntent>
    {
        /// <summary>
        /// Runs the base subscriptions first, then adds one handler per view event; any event added
        /// here must also be removed below, or the handler stays attached to the view.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.SignOutClicked += OnSignOutClicked;
            View.SignUpClicked += OnSignUpClicked;
            View.RegisterClicked += OnRegisterClicked;
            View.HomeClicked += OnHomeClicked;
            View.RateUsClicked += OnRateUsClicked;
            View.CrashAppClicked += OnCrashAppClicked;
            View.ApplyClicked += OnApplyClicked;
            View.ResetClicked += OnResetClicked;
        }
        protected override void UnsubscribeFromEvents()
        {
            View.SignOutClicked -= OnSignOutClicked;
            View.SignUpClicked -= OnSignUpClicked;
            View.RegisterClicked -= OnRegisterClicked;
            View.HomeClicked -= OnHomeClicked;
            View.RateUsClicked -= OnRateUsClicked;
            View.CrashAppClicked -= OnCrashAppClicked;
            View.ApplyClicked -= OnApplyClicked;
            View.ResetClicked -= OnResetClicked;
        }

        private void OnSignOutClicked()
        {
            PopupNavManager.Instance.ShowPopup<SignOutPopupController>(new EmptyIntent());
        }

        private void OnSignUpClicked()
        {
            PopupNavManager.Instance.ShowPopup<SignUpPopupController>(new SignUpPopupIntent() {ShowCloseButton = true});
        }

        /// <summary>
        /// If no user is authorized, this shows an info popup whose Continue action does nothing
        /// and returns without opening registration.
        /// </summary>
        private void OnRegisterClicked()
        {
            if (!LazySingleton<AuthManager>.Instance.IsUserAuthorized)
            {
                PopupNavManager.Instance.ShowInfoPopup("Test Error",
                                                       "You should authorize first[this is a test error, will be removed in Release mode]",
                                                       "Continue",
                                                       actionClicked: () =>
                                                       {
                                                           return;
                                                       });
                return;
            }

            // The popup's close button closes this same popup type through OnCloseTouched.
            PopupNavManager.Instance.ShowPopup<RegistrationPopupController>(new RegistrationPopupControllerIntent
            {
                ShowCloseButton = true,
                OnCloseTouched = () =>
                {
                    PopupNavManager.Instance.ClosePopup<RegistrationPopupController>();
                }
            });
        }

        /// <summary>
        /// This is async void because it handles an event. If LoadData throws, the finally block
        /// still hides the HUD, the exception leaves this method, and the home screen is not shown.
        /// </summary>
        private async void OnHomeClicked()
        {
            if (!LazySingleton<AuthManager>.Instance.IsUserAuthorized)
            {
                PopupNavManager.Instance.ShowInfoPopup("Test Error",
                                                       "You should authorize first[this is DEV  error]",
                                                       "Continue",
                                                       actionClicked: () =>
                                                       {
                                                           return;
                                                       });
                return;
            }

            // The debug screen closes before loading starts, so only the loading HUD is visible
            // while LoadData runs.
            Close();
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                // When UserData is null, the ?. operator passes a null user id to LoadData.
                await LazySingleton<AppStartupManager>.Instance.LoadData(LazySingleton<UserManager>.Instance.UserData?.UserId);
            }
            finally
            {
                // Runs whether LoadData completed or threw, so the HUD is never left showing.
                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }

            // Reached only after a successful load; the home screen opens on its Home tab.
            ScreenNavManager.Instance.ShowScreen<HomeScreenController>(new HomeScreenControllerIntent
            {
                StartTab = HomeScreenTab.Home
            });
        }
        private void OnRateUsClicked()
        {
            // FireAndForget leaves the task unawaited, so this handler returns at once, before any
            // popup appears.
            LazySingleton<RateUsManager>.Instance
                .TryToShowRateUsPopup()
                .FireAndForget();
        }
        private void OnCrashAppClicked()
        {
            // Unity's ForceCrash with the Abort category ends the process, so nothing after this
            // call runs.
            Utils.ForceCrash(ForcedCrashCategory.Abort);
        }
        private void OnApplyClicked(string gateway, string identity)
        {
            // Stores the texts exactly as typed, with no checks; empty strings are stored as they
            // are.
            LazySingleton<Preferences>.Instance.CustomGatewayUrl = gateway;
            LazySingleton<Preferences>.Instance.CustomIdentityUrl = identity;
        }
        private void OnResetClicked()
        {
            // Reset writes empty strings and then clears the input fields so the view matches the
            // stored values. Apply needs no such step because the fields already show what was
            // saved.
            LazySingleton<Preferences>.Instance.CustomGatewayUrl = string.Empty;
            LazySingleton<Preferences>.Instance.CustomIdentityUrl = string.Empty;
            View.SetCustomUrlValues(string.Empty, string.Empty);
        }
    }
}
