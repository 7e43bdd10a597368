/*
 * Shows the home screen's floating quest icon and keeps it in step with the quests manager.
 * SubscribeToEvents hooks ActiveQuestsUpdated and TriggerUiUpdate to the same handler and
 * subscribes the launch notification; UnsubscribeFromEvents removes all three. A click logs an
 * analytics event, plays the open sound and opens the quests screen without awaiting. The handler
 * hides the icon through ResetState when there is no quest or no background sprite. Otherwise it
 * fills the icon, starts a timer toward the quest's end time with a callback that asks the manager
 * to update the active quest, and shows the icon.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using UnityEngine;

namespace IxbeLor.Quests.UI
{
    public class QuestsFloatingView : BaseFloatingView
    {
        [SerializeField]
        private AppLaunchFloatingNotificationView appLaunchNotification;
        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated += OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate += OnActiveQuestsUpdated;
            appLaunchNotification.SubscribeToEvents();
        }

        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            LazySingleton<QuestsManager>.Instance.ActiveQuestsUpdated -= OnActiveQuestsUpdated;
            LazySingleton<QuestsManager>.Instance.TriggerUiUpdate -= OnActiveQuestsUpdated;
            appLaunchNotification.UnsubscribeFromEvents();
        }

        protected override void OnRootClick()
        {
            Analytics.Instance.LogEvent("clicked", "floating_icon", "home", "quest");
            AudioPlaybackManager.Instance.PlayClickToOpenPopup();
            LazySingleton<QuestsManager>.Instance.ShowQuests().FireAndForget();
        }

        private void OnActiveQuestsUpdated(ActiveQuestData activeQuestData)
        {
            // A quest without a background sprite is handled like having no quest at all.
            if (activeQuestData == null || activeQuestData.FloatingIconBackground == null)
            {
                ResetState();
                return;
            }
            // Ties the launch notification to this quest's id.
            appLaunchNotification.Initialize(activeQuestData.QuestId);
            background.sprite = activeQuestData.FloatingIconBackground;
            timerView.Init(activeQuestData.EndAt, () => LazySingleton<QuestsManager>.Instance.UpdateActiveQuestAsync().FireAndForget());
            // The background is switched on only after its sprite and timer are set.
            background.gameObject.SetActive(true);
        }
    }
}
