/*
 * Shows the quests progression popup. It builds one list item per quest stage from the active
 * quest's metagames and the user's per-quest progress, picks the current quest, fills a view
 * intent and scrolls the list to that quest. Show branches on the intent: staged quests use
 * progress already carried in the intent, while the other path first fetches fresh progression
 * through QuestsManager and retries through the error handler on failure. Both paths copy the
 * current quest's numbers into the event fields before sending the "viewed" event, and every later
 * analytics call reads those fields. Unloading the view completes the controller with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.Managers;
using IxbeLor.Quests.Views;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.Quests.Controllers
{
    public class QuestsProgressionPopupController : NavViewControllerWithResult<QuestsProgressionPopupView, QuestsProgressionPopupControllerIntent, QuestsPopupViewIntent, bool>, IAppLaunchFloatingStatusUpdateTrigger
    {
        /// <summary>
        /// Identifies this popup to the app-launch popup ordering manager whenever the floating
        /// status is reported.
        /// </summary>
        public AppLaunchPopupType TypeToNotify => AppLaunchPopupType.Quests;
        
        /// <summary>
        /// Zero-based list index to scroll to, taken from the current quest number minus one; quest
        /// 0 stays at 0.
        /// </summary>
        private int _questNumberToScroll;

        /// <summary>
        /// Snapshot of the current quest that is attached to every analytics event; it is filled
        /// when the popup is shown, and until then it holds defaults and an empty reward label.
        /// </summary>
        private int _currentQuestNumberForEvents;
        private int _questsAmountFOrEvents;
        private int _currentPointsAmountForEvents;
        private int _neededPointsAmountFoEvents;
        private string _currentRewardForEvents = "";
        private DateTime _initialEndTime;
            
        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // The popup's result is true, and it is reported only once its view has finished
            // unloading.
            Complete(true);
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // UnsubscribeFromEvents removes these same three handlers, so any handler added here
            // must also be removed there.
            View.InfoButtonClicked += OnInfoButtonClicked;
            View.CloseClicked += CloseClicked;
            View.TipClicked += OnTipClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.InfoButtonClicked -= OnInfoButtonClicked;
            View.CloseClicked -= CloseClicked;
            View.TipClicked -= OnTipClicked;
        }

        public override void Show(object intent)
        {
            // The intent is stored first because both branches below read Intent.
            SetControllerIntent(intent);
            // Staged quests render from progress passed in the intent with no fetch; all other
            // quests go through LoadDataAndShow.
            if (Intent.IsStagedQuest)
            {
                ShowStagedQuest(Intent.StagedData, Intent.StagedQuestUserProgress);
            }
            else
            {
                LoadDataAndShow();
            }
        }

        /// <summary>
        /// Builds the staged popup from caller-supplied data. Unlike LoadDataAndShow, it passes no
        /// item backgrounds, sets the three popup sprites to null and marks the view intent as
        /// staged.
        /// </summary>
        private void ShowStagedQuest(Data.ActiveQuestData activeData,
            List<QuestsUserProgressionResponse.QuestProgress> questUserProgress)
        {
            var questItemDatas = new List<Data.QuestItemData>();
            var lastMetaGameIndex = activeData.MetaGames.Count - 1;
            var isCompleted = false;
            QuestsResponse.Metagame currentMetaGame;
            // Produces one item per metagame, in metagame order. A matched quest is active when it
            // is InProgress. A status ordered after InProgress marks it done and nulls its reward
            // amount and type, so QuestItem shows no reward text. Unmatched quests keep their
            // reward and are neither active nor done.
            foreach (var metaGame in activeData.MetaGames) {
                var progress =
                    questUserProgress.Find(questProgress => questProgress.QuestNumber == metaGame.QuestNumber);
                if (progress != null)
                {
                    decimal? amount = progress.Status > QuestMetagameStatus.InProgress
                        ? null
                        : metaGame.Reward.Amount;
                    RewardType? type = progress.Status > QuestMetagameStatus.InProgress
                        ? null
                        : metaGame.Reward.Type;
                    questItemDatas.Add(new Data.QuestItemData(
                        progress.Status == QuestMetagameStatus.InProgress,
                        progress.Status > QuestMetagameStatus.InProgress,
                        metaGame.QuestNumber, rewardAmount: amount,
                        rewardType: type));
                    // Reassigned on every matched quest, so only the last match counts: the flag
                    // is true only when the last metagame has progress with a status after
                    // InProgress.
                    isCompleted = activeData.MetaGames[lastMetaGameIndex].QuestNumber == progress.QuestNumber &&
                                  progress.Status > QuestMetagameStatus.InProgress;
                }
                else {
                    questItemDatas.Add(new Data.QuestItemData(false, false, metaGame.QuestNumber,
                        rewardAmount: metaGame.Reward.Amount,
                        rewardType: metaGame.Reward.Type));
                }
            }

            // The current quest is the first InProgress entry, or else the last progress entry,
            // for example when every quest is finished. An empty progress list makes this index
            // throw.
            var currentQuestProgress = 
                questUserProgress.Find(questProgress => questProgress.Status == QuestMetagameStatus.InProgress) ?? 
                questUserProgress[questUserProgress.Count - 1];
            currentMetaGame =
                activeData.MetaGames.Find(questData => questData.QuestNumber == currentQuestProgress.QuestNumber);

            // For quest number 3 the scroll index becomes 2. It is computed from the quest number,
            // before the list is reversed below.
            _questNumberToScroll = currentMetaGame.QuestNumber;
            if (_questNumberToScroll > 0)
            {
                _questNumberToScroll--;
            }

            // Reversing puts the last metagame first in the list handed to the view.
            questItemDatas.Reverse();
            // Maps the current reward type to its analytics label. Any other type throws here,
            // before the popup is shown.
            switch (currentMetaGame.Reward.Type)
            {
                case RewardType.Cash:
                    _currentRewardForEvents = "cash";
                    break;
                case RewardType.BonusCash:
                    _currentRewardForEvents = "bonus_cash";
                    break;
                case RewardType.Xp:
                    _currentRewardForEvents = "XP";
                    break;
                case RewardType.VirtualCurrency:
                    _currentRewardForEvents = "token";
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Reports the quest id to the popup ordering manager before the view opens.
            NotifyAppLaunchFloatingStatusChanged(activeData.QuestId);
            
            ShowView(new QuestsPopupViewIntent()
            {
                AmountOfIconsForCurrentQuest = currentMetaGame.Points,
                CurrentAmountOfIconsForCurrentQuest = currentQuestProgress.Points,
                GrandPrizeAmount = activeData.MetaGames[lastMetaGameIndex].Reward.Amount,
                GrandPrizeSprite = null,
                GrandPrizeRewardType = activeData.MetaGames[lastMetaGameIndex].Reward.Type,
                IconSprite = null,
                PopupBackground = null,
                PrizeAmountForCurrentQuest = currentMetaGame.Reward.Amount,
                RewardTypeForCurrentQuest = currentMetaGame.Reward.Type,
                QuestItemDatas = questItemDatas,
                IsCompleted = isCompleted,
                TimerEndDate = activeData.EndAt,
                IsStaged = true,
                TimerEndedAction = () =>
                {
                    // When the countdown ends, the cached quest data is reset and the popup
                    // closes.
                    LazySingleton<QuestsManager>.Instance.ResetQuestData();
                    Close();
                }
            });
            
            // These fields must be set before the "viewed" event below, because
            // SendAnalyticsWithCommonPayload reads them.
            _currentQuestNumberForEvents = currentMetaGame.QuestNumber;
            _questsAmountFOrEvents = questItemDatas.Count;
            _currentPointsAmountForEvents = currentQuestProgress.Points;
            _neededPointsAmountFoEvents = currentMetaGame.Points;
            _initialEndTime = activeData.EndAt;
            // Scrolling follows ShowView so it acts on the list just handed to the view.
            View.ScrollQuestsTo(_questNumberToScroll);
            // The screen is "landing" during the startup flow and "home" otherwise.
            SendAnalyticsWithCommonPayload("viewed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest",
                _currentRewardForEvents);
        }

        /// <summary>
        /// Fetches progression, then mirrors ShowStagedQuest using ActiveQuestData, including its
        /// item backgrounds, icon, popup background and grand-prize sprite. As an async void method
        /// it has no caller to receive exceptions, so any exception is only logged in the catch
        /// below.
        /// </summary>
        private async void LoadDataAndShow()
        {
            try
            {
                var questUserData = await LazySingleton<QuestsManager>.Instance.UpdateQuestUserProgression();
                // An internal error goes to the error handler with this method as the retry
                // action. A response without data does the same, using an error built from code
                // -1.
                if (questUserData.InternalError != null)
                {
                    ErrorHandler.HandleError(questUserData.InternalError.Value, LoadDataAndShow,
                        sourceForEvents: "quests");
                    return;
                }

                if (questUserData.Response.Data == null)
                {
                    ErrorHandler.HandleError(
                        ErrorCodeHelper.GetHumanizedInternalError(-1), LoadDataAndShow,
                        sourceForEvents: "quests");
                    return;
                }

                // Metagames come from the manager's cached ActiveQuestData, read after the update
                // call, while progress comes from the fresh response.
                var activeData = LazySingleton<QuestsManager>.Instance.ActiveQuestData;
                var questItemDatas = new List<Data.QuestItemData>();
                var lastMetaGameIndex = activeData.MetaGames.Count - 1;
                var isCompleted = false;
                foreach (var metaGame in activeData.MetaGames)
                {
                    var progress =
                        questUserData.Response.Data.QuestUserProgress.Find(questProgress =>
                            questProgress.QuestNumber == metaGame.QuestNumber);
                    if (progress != null)
                    {
                        decimal? amount = progress.Status > QuestMetagameStatus.InProgress
                            ? null
                            : metaGame.Reward.Amount;
                        RewardType? type = progress.Status > QuestMetagameStatus.InProgress
                            ? null
                            : metaGame.Reward.Type;
                        questItemDatas.Add(new Data.QuestItemData(
                            progress.Status == QuestMetagameStatus.InProgress,
                            progress.Status > QuestMetagameStatus.InProgress,
                            metaGame.QuestNumber, activeData.NumberBackground, activeData.RectangleBackground,
                            rewardAmount: amount, rewardType: type));
                        // As in the staged path, the last matched quest decides the flag.
                        isCompleted = activeData.MetaGames[lastMetaGameIndex].QuestNumber ==
                                      progress.QuestNumber && progress.Status > QuestMetagameStatus.InProgress;
                    }
                    else
                    {
                        questItemDatas.Add(new Data.QuestItemData(false, false, metaGame.QuestNumber,
                            activeData.NumberBackground, activeData.RectangleBackground,
                            rewardAmount: metaGame.Reward.Amount,
                            rewardType: metaGame.Reward.Type));
                    }
                }

                // Uses the same rule as the staged path: the first InProgress entry, else the last
                // entry. An empty list throws and ends up in the catch below.
                var currentQuestProgress = questUserData.Response.Data.QuestUserProgress.Find(
                    questProgress => questProgress.Status == QuestMetagameStatus.InProgress) ?? questUserData.Response.Data.QuestUserProgress[
                    questUserData.Response.Data.QuestUserProgress.Count - 1];
                var currentMetaGame =
                    activeData.MetaGames.Find(
                        questData => questData.QuestNumber == currentQuestProgress.QuestNumber);

                _questNumberToScroll = currentMetaGame.QuestNumber;
                if (_questNumberToScroll > 0)
                {
                    _questNumberToScroll--;
                }

                questItemDatas.Reverse();
                // Uses the same labels as the staged path but has no default case, so an unlisted
                // type keeps the previous label, which is initially empty.
                switch (currentMetaGame.Reward.Type)
                {
                    case RewardType.Cash:
                        _currentRewardForEvents = "cash";
                        break;
                    case RewardType.BonusCash:
                        _currentRewardForEvents = "bonus_cash";
                        break;
                    case RewardType.Xp:
                        _currentRewardForEvents = "XP";
                        break;
                    case RewardType.VirtualCurrency:
                        _currentRewardForEvents = "token";
                        break;
                }
                NotifyAppLaunchFloatingStatusChanged(activeData.QuestId);
                
                // Unlike the staged path, IsStaged is left at its default here.
                ShowView(new QuestsPopupViewIntent()
                {
                    AmountOfIconsForCurrentQuest = currentMetaGame.Points,
                    CurrentAmountOfIconsForCurrentQuest = currentQuestProgress.Points,
                    GrandPrizeAmount = activeData.MetaGames[lastMetaGameIndex].Reward.Amount,
                    GrandPrizeSprite = activeData.GrandPrizeRectangle,
                    GrandPrizeRewardType = activeData.MetaGames[lastMetaGameIndex].Reward.Type,
                    IconSprite = activeData.SymbolIcon,
                    PopupBackground = activeData.PopupBackgroundBig,
                    PrizeAmountForCurrentQuest = currentMetaGame.Reward.Amount,
                    RewardTypeForCurrentQuest = currentMetaGame.Reward.Type,
                    QuestItemDatas = questItemDatas,
                    IsCompleted = isCompleted,
                    TimerEndDate = activeData.EndAt,
                    TimerEndedAction = () =>
                    {
                        LazySingleton<QuestsManager>.Instance.ResetQuestData();
                        Close();
                    }
                });
                // These fields must be set before the "viewed" event, as in the staged path.
                _currentQuestNumberForEvents = currentMetaGame.QuestNumber;
                _questsAmountFOrEvents = questItemDatas.Count;
                _currentPointsAmountForEvents = currentQuestProgress.Points;
                _neededPointsAmountFoEvents = currentMetaGame.Points;
                _initialEndTime = activeData.EndAt;
                View.ScrollQuestsTo(_questNumberToScroll);
                SendAnalyticsWithCommonPayload("viewed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest",
                    _currentRewardForEvents);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private void OnInfoButtonClicked()
        {
            // Logs the "how_to_win" click, then shows the tip with the point rules of the active
            // quest and the staged flag from the intent.
            SendAnalyticsWithCommonPayload("clicked", "how_to_win", "quests", "quest", _currentRewardForEvents);
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            var data = LazySingleton<QuestsManager>.Instance.ActiveQuestData;
            View.ShowHowToWinTip(Intent.IsStagedQuest, data.SymbolIcon, data.PointsForFirstPlace, data.PointForScore,
                data.PointForCashTournament);
        }

        private void OnTipClicked()
        {
            // Logs closing the tip before hiding it.
            SendAnalyticsWithCommonPayload("closed", "how_to_win", "quests", "quest", _currentRewardForEvents);
            View.HideHowToWinTip();
        }

        private void CloseClicked()
        {
            // The close event uses the same landing/home screen rule as the viewed event.
            SendAnalyticsWithCommonPayload("closed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest",
                _currentRewardForEvents);
            Close();
        }
        
        private void SendAnalyticsWithCommonPayload(string action, string obj = null,
            string screen = null, string value1 = null, string value2 = null)
        {
            // Concatenates key-value pairs built by Analytics.ToKvpFormat. time_left is measured
            // from now to the end time captured at show. The theme name falls back to an empty
            // string when no quest is active.
            string extraParameters = new StringBuilder()
                .Append(Analytics.ToKvpFormat("current_quest_number", _currentQuestNumberForEvents))
                .Append(Analytics.ToKvpFormat("total_quest_count", _questsAmountFOrEvents))
                .Append(Analytics.ToKvpFormat("symbol_collected", _currentPointsAmountForEvents))
                .Append(Analytics.ToKvpFormat("symbol_needed", _neededPointsAmountFoEvents))
                .Append(Analytics.ToKvpFormat("time_left",
                    TimeManager.GetTimeDefaultFormatted(_initialEndTime - DateTime.UtcNow, true)))
                .Append(Analytics.ToKvpFormat("quest_theme_name", LazySingleton<QuestsManager>.Instance.ActiveQuestData?.Name ?? ""))
                .ToString();
            // Only the five leading arguments and the extra parameter string are filled; the six
            // arguments between them stay null.
            MonoSingleton<Analytics>.Instance.LogEvent(action, obj, screen, value1, value2, null, null, null, null, null, null, extraParameters);
        }

        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            // Forwards the Quests popup type together with the given id.
            LazySingleton<AppLaunchPopupOrderingManager>.Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }
}
