/*
 * Loads the current trophy royale standings and shows them with the user's own rank, the event
 * settings and a consolation reward. Show stores the intent, creates the controller cancellation
 * scope and starts ShowPopup without awaiting it. The view receives ControllerCt, which is
 * cancelled when the view finishes unloading. A successful load logs a Viewed event, notifies the
 * popup ordering manager and shows the view. A load error opens the shared error dialog with a
 * retry, and a response without data completes with false. The close and how-to-win events each
 * log analytics with time left, rank and VIP flag.
 */
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Timing;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.TrophyRoyale.Views;
using IxbeLor.User.Managers;
using TrophyRoyaleManager = IxbeLor.TrophyRoyale.Managers.TrophyRoyaleManager;

namespace IxbeLor.TrophyRoyale.Controllers
{
    public class TrophyRoyalePendingPopupController : TrophyRoyaleBasePopupController<TrophyRoyalePendingPopupView, TrophyRoyaleBaseControllerIntent, TrophyRoyaleBaseViewIntent, bool>
    {
        /// <summary>
        /// Cached from the loaded results so the close and how-to-win analytics can report the
        /// rank. It stays 0 until a load succeeds.
        /// </summary>
        private int _userRank;
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.TrophyRoyale;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += OnCloseClicked;
            View.HowToWinOpened += HowToWinOpened;
            View.HowToWinClosed += HowToWinClosed;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= OnCloseClicked;
            View.HowToWinOpened -= HowToWinOpened;
            View.HowToWinClosed -= HowToWinClosed;
        }

        /// <summary>
        /// Cancelling the local source also cancels the linked ControllerCt handed to the view, so
        /// anything holding that token sees cancellation once the view has unloaded.
        /// </summary>
        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            ControllerLocalCts?.Cancel();
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // Must come before ShowPopup, which copies ControllerCt into the view intent.
            InitControllerCancellation();
            ShowPopup().FireAndForget("ShowPopup");
        }

        protected virtual async Task ShowPopup()
        {
            var response = await TrophyRoyaleManager.Instance.GetTrophyRoyaleResults();
            // Success needs both no internal error and non-null Data.
            if (response.InternalError == null && response.Response.Data != null)
            {
                TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData userStats = response.Response.Data.Self;
                TrophyRoyaleResultsResponse.TrophyRoyaleSettings eventSettings = response.Response.Data.Settings;
                var participants = response.Response.Data.Top;

                // OrderBy is deferred: this is a lazily sorted sequence of Top by Rank, and it is
                // sorted again each time it is enumerated. Top itself is passed on in its original
                // order.
                var ignoreDownRankOutOfTopMembers = participants.OrderBy(p => p.Rank);
                _userRank = userStats.Rank;

                // ConsolationReward comes from the base class pick and is null when the settings
                // list no possible consolation rewards.
                var intent = new TrophyRoyaleBaseViewIntent
                {
                    Self = userStats,
                    Settings = eventSettings,
                    Top = participants,
                    OrderedParticipants = ignoreDownRankOutOfTopMembers,
                    ConsolationReward = GetConsolationReward(eventSettings.ConsolationPrize),
                    TimerEndDate = Intent.EndDate,
                    IsVip = Intent.IsVip,
                    CancellationToken = ControllerCt,
                };

                MonoSingleton<Analytics>.Instance.LogEvent(
                    Analytics.LogEvents.Viewed, 
                    Analytics.SlugNames.TrophyRoyaleRank, 
                    Analytics.SlugNames.Home, 
                    Analytics.SlugNames.TrophyRoyale, 
                    null, 
                    null,
                    null, 
                    null, 
                    null, 
                    null, 
                    null,
                    new StringBuilder("")
                        .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, GetRemainingTimeInSeconds()))
                        .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TrophyRoyaleRank, _userRank))
                        .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                        .ToString()
                );

                NotifyAppLaunchFloatingStatusChanged(string.Empty);
                ShowView(intent);
                // The screen input blocker is switched off after the view is shown, and the
                // failure branch switches it off as well.
                ScreenInputBlocker.Instance.SetActive(false);
            }
            else
            {
                ScreenInputBlocker.Instance.SetActive(false);
                // No internal error but no data means there is nothing to show, so the popup
                // completes with false without opening an error dialog.
                if (response.InternalError == null)
                {
                    Complete(false);
                    return;
                }
                // Only a retry action is passed. The retry reruns the whole load, including the
                // request and the view setup.
                ErrorHandler.HandleError(response.InternalError.Value,
                    retryAction: () => ShowPopup().FireAndForget(),
                    sourceForEvents: "trophy_royale");
            }
        }

        /// <summary>
        /// Logs Closed for the rank screen, then closes and completes with true.
        /// </summary>
        private void OnCloseClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Closed, 
                Analytics.SlugNames.TrophyRoyaleRank, 
                Analytics.SlugNames.Home, 
                Analytics.SlugNames.TrophyRoyale, 
                null, 
                null,
                null, 
                null, 
                null, 
                null, 
                null,
                new StringBuilder("")
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, GetRemainingTimeInSeconds()))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TrophyRoyaleRank, _userRank))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
            
            Close();
            Complete(true);
        }

        /// <summary>
        /// Only logs analytics; the controller does nothing else when the view reports that the
        /// how-to-win panel closed.
        /// </summary>
        private void HowToWinClosed()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Closed, 
                Analytics.SlugNames.HowToWin, 
                Analytics.SlugNames.TrophyRoyale, 
                Analytics.SlugNames.TrophyRoyale, 
                null, 
                null,
                null, 
                null, 
                null, 
                null, 
                null,
                new StringBuilder("")
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, GetRemainingTimeInSeconds()))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TrophyRoyaleRank, _userRank))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
        }

        /// <summary>
        /// Viewed counterpart of HowToWinClosed, with the same payload.
        /// </summary>
        private void HowToWinOpened()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Viewed, 
                Analytics.SlugNames.HowToWin, 
                Analytics.SlugNames.TrophyRoyale, 
                Analytics.SlugNames.TrophyRoyale, 
                null, 
                null,
                null, 
                null, 
                null, 
                null, 
                null,
                new StringBuilder("")
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, GetRemainingTimeInSeconds()))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TrophyRoyaleRank, _userRank))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
        }

        /// <summary>
        /// Returns a formatted duration string, not a number. It passes the seconds from now until
        /// Intent.EndDate to TimeManager, so an end 90 seconds away passes 90. After the end date
        /// the value is negative.
        /// </summary>
        private string GetRemainingTimeInSeconds()
        {
            var timeUtilEnd = (Intent.EndDate - System.DateTime.UtcNow).TotalSeconds;
            return TimeManager.GetTimeDefaultFormatted(timeUtilEnd, durationInwords: true);
        }
        
        /// <summary>
        /// Uses this class's own TypeToNotify, which has the same value as the base one.
        /// </summary>
        public void NotifyAppLaunchFloatingStatusChanged(string id) =>
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
    }
}
