/*
 * Runs the promo code entry screen: it relays the view's submit and close clicks and logs
 * analytics when the screen is shown and when it unloads. On submit it closes the screen first,
 * then either shows an alert for an empty code or hands the code to the invite friends manager
 * together with a TaskCompletionSource. The manager resolves that source with the outcome. A true
 * outcome leads to a status refresh, and if the refreshed data has a referrer promo code, the
 * intent's callback fires.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.InviteFriends.Views;
using Newtonsoft.Json;
using UnityEngine;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using MoreMountains.NiceVibrations;


namespace IxbeLor.InviteFriends.Controllers
{
    /// <summary>
    /// Intent handed to Show; its only member is the callback used after a successful submission.
    /// </summary>
    public class EnteringPromoCodeControllerIntent
    {
        /// <summary>
        /// Fired from OnUserSignedIn when the refreshed status has a non-empty referrer promo code;
        /// it may be left null, so it is invoked with ?.
        /// </summary>
        public Action OnSignedInUserAlreadyUsedPromoCode;
    }
    
    public class EnteringPromoCodeController : NavViewController<EnteringPromoCodeView, EnteringPromoCodeControllerIntent>
    {
        /// <summary>
        /// Handlers attached here must match those removed in UnsubscribeFromEvents, or a reopened
        /// screen would run OnSubmitClicked more than once per click.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.SubmitClicked += OnSubmitClicked;
            View.CloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.SubmitClicked -= OnSubmitClicked;
            View.CloseClicked -= OnCloseClicked;
        }

        /// <summary>
        /// The "closed" event is logged after the base unload handling, not in OnCloseClicked.
        /// </summary>
        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            Analytics.Instance.LogEvent(
                action: "closed",
                @object: "promo_code",
                screen: "gift",
                value1: "promo_code"
            );
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            
            Analytics.Instance.LogEvent(
                action: "viewed",
                @object: "promo_code",
                screen: "gift",
                value1: "promo_code"
            );
        }

        /// <summary>
        /// Async void because it is an event handler; nothing awaits it, so the catch block is
        /// where any exception from closing, logging or submitting ends up, written out with
        /// Debug.LogError.
        /// </summary>
        private async void OnSubmitClicked(string promoCode)
        {
            try
            {
                // The screen is closed before the input is checked, so the invalid code alert and
                // any later outcome appear after this screen is gone.
                await CloseAsync();

                // An empty code is never sent to the manager; the alert logs its own "closed"
                // event when dismissed and the method stops here.
                if (promoCode.IsNullOrEmpty())
                {
                    Analytics.Instance.LogEvent(
                        action: "viewed",
                        @object: "invalid_promo_code",
                        screen: "gift",
                        value1: "promo_code",
                        misc: "Invalid promo code."
                    );
                    
                    PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                    {
                        TitleText = "Oops...",
                        DescriptionText = "Invalid promo code.",
                        AcceptButtonText = "Continue",
                        CloseClicked = () => 
                        { 
                            Analytics.Instance.LogEvent(
                                action: "closed",
                                @object: "invalid_promo_code",
                                screen: "gift",
                                value1: "promo_code",
                                misc: "Invalid promo code."
                            );
                        }
                    });
                    return;
                }
                
                Analytics.Instance.LogEvent(
                    action: "clicked",
                    @object: "submitted",
                    screen: "promo_code",
                    value1: "promo_code",
                    misc: Analytics.ToKvpFormat("invite_code", promoCode)
                );
                
                // The await below resumes only once the manager sets a result on this source.
                var tcs = new TaskCompletionSource<bool>();
                LazySingleton<InviteFriendsManager>.Instance.SubmitPromoCode(promoCode, tcs, "promo_code");
                // A false result ends the flow here with nothing more shown by this controller.
                if (await tcs.Task)
                {
                    OnUserSignedIn();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Refreshes the invite status and reads the referrer promo code from the response; a
        /// non-empty value means the signed-in account already used a code, so the intent callback
        /// is raised.
        /// </summary>
        private async void OnUserSignedIn()
        {
            var response = await LazySingleton<InviteFriendsManager>.Instance.UpdateInviteFriendsUserStatusAsync(true);

            if (!response.Response.Data.ReferrerPromoCode.IsNullOrEmpty())
            {
                Intent.OnSignedInUserAlreadyUsedPromoCode?.Invoke();
            }
        }

        private async void OnCloseClicked()
        {
            await CloseAsync();
        }
    }
}
