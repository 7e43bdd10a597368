/*
 * Info popup for trophy royale that forwards lock state, level, timer end, rewards and VIP flag to
 * its view. Showing it logs a Viewed analytics event and tells the app launch popup ordering
 * manager that the TrophyRoyale floating status changed. The view's close event logs a matching
 * Closed event and closes the popup. Unlike the other trophy royale popups, it derives from
 * NavViewController and produces no result value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Timing;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Views;
using IxbeLor.User.Managers;

namespace IxbeLor.TrophyRoyale.Controllers
{
    /// <summary>
    /// Plain data from the caller. Show copies each field one to one into the view intent.
    /// </summary>
    public class TrophyRoyaleInactiveControllerIntent
    {
        public bool IsLocked;
        public bool IsVip;
        public int Level;
        public DateTime TimerEndDate;
        public List<TrophyRoyaleResultsResponse.RewardData> Rewards;
    }
    
    public class TrophyRoyaleInactivePopupController : NavViewController<TrophyRoyaleInactivePopupView, TrophyRoyaleInactiveControllerIntent, TrophyRoyaleInactiveViewIntent>, IAppLaunchFloatingStatusUpdateTrigger
    {
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.TrophyRoyale;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.OnClose += OnClose;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.OnClose -= OnClose;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            
            // The VIP value in the analytics comes from UserManager's current user data, not from
            // the intent.
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Viewed, 
                Analytics.SlugNames.TrophyRoyaleInfo, 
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
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, TimeManager.GetTimeDefaultFormatted(1, durationInwords: true)))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
            
            // Sent with an empty id before the view is shown.
            NotifyAppLaunchFloatingStatusChanged(string.Empty);
            
            ShowView(new TrophyRoyaleInactiveViewIntent()
            {
                IsLocked = Intent.IsLocked,
                Level = Intent.Level,
                TimerEndDate = Intent.TimerEndDate,
                Rewards = Intent.Rewards,
                IsVip = Intent.IsVip
            });
        }

        /// <summary>
        /// Logs the same payload as Show, but with the Closed event, then closes. The view's
        /// OnClose is the only path in this controller that calls Close.
        /// </summary>
        private void OnClose()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                Analytics.LogEvents.Closed, 
                Analytics.SlugNames.TrophyRoyaleInfo, 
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
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.TimeLeft, TimeManager.GetTimeDefaultFormatted(1, durationInwords: true)))
                    .Append(Analytics.ToKvpFormat(Analytics.SlugNames.VipOnly, LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString()
            );
            
            Close();
        }

        /// <summary>
        /// Same forwarding as the base popup controller. Because this class does not derive from
        /// it, it implements the interface itself.
        /// </summary>
        public void NotifyAppLaunchFloatingStatusChanged(string id) =>
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
    }
}
