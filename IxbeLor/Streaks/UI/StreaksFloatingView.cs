/*
 * Floating home-screen widget for an active streak. It ties its own subscriptions, and those of
 * the embedded app-launch notification, to the enable and disable cycle. Show feeds it the streak
 * id and end time before making it visible. Tapping it plays the open sound and starts
 * StreaksManager.TryToShowStreaksPopup without awaiting it.
 */
using IxbeLor.Streaks.Controllers;
using IxbeLor.Streaks.Managers;
using System;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.RemoteSettings;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Managers;
using UnityEngine;

namespace IxbeLor.Streaks.UI
{
    public class StreaksFloatingView: BaseFloatingView
    {
        [SerializeField] private AppLaunchFloatingNotificationView appLaunchNotification;
        
        private void OnEnable()
        {
            SubscribeToEvents();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeFromEvents();
        }

        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            appLaunchNotification.SubscribeToEvents();
        }
        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            appLaunchNotification.UnsubscribeFromEvents();
        }

        public void Show(StreaksData streaksData, Action timerEnded)
        {
            appLaunchNotification.Initialize(streaksData.StreakId);
            timerView.Init(streaksData.EndAt, timerEnded);
            // Activation comes after setup; if the object was inactive, this also triggers
            // OnEnable and its subscriptions.
            gameObject.SetActive(true);
        }

        protected override void OnRootClick()
        {
            AudioPlaybackManager.Instance.PlayClickToOpenPopup();
            // Not awaited; TryToShowStreaksPopup catches and logs its own exceptions.
            LazySingleton<StreaksManager>.Instance.TryToShowStreaksPopup().FireAndForget();
        }
    }
}
