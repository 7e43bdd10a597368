/*
 * Shows the informational popup for an active streak with a countdown to its end. On show it tells
 * the app-launch popup ordering manager, under the StreakBonus type and the streak's id, that this
 * floating item changed status. It then passes EndAt to the view as the timer end. Closing through
 * the view waits for the close to finish and completes with true.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.RemoteSettings;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Streaks.Managers;
using IxbeLor.Streaks.Views;

namespace IxbeLor.Streaks.Controllers
{
    public class StreaksPopupControllerIntent
    {
        /// <summary>
        /// Must be non-null; Show reads its StreakId and EndAt.
        /// </summary>
        public StreaksData StreaksData;
    }
    public class StreaksPopupController : NavViewControllerWithResult<StreaksPopupView, StreaksPopupControllerIntent, StreaksPopupViewIntent, bool>, IAppLaunchFloatingStatusUpdateTrigger
    {
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.StreakBonus;
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += OnClose;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= OnClose;
        }
        
        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            
            NotifyAppLaunchFloatingStatusChanged(Intent.StreaksData.StreakId);

            ShowView(new StreaksPopupViewIntent()
            {
                TimerEndDate = Intent.StreaksData.EndAt
            });
        }

        private async void OnClose()
        {
            await CloseAsync();
            Complete(true);
        }
         
        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
