/*
 * Shows a floating quest popup with progress toward the current quest stage and the grand prize,
 * and completes with true once its view has finished unloading. Show takes one of two paths:
 * staged data carried in the intent is shown directly, or else the user's progression is fetched
 * from QuestsManager first. Both paths take the first in-progress entry as the current quest (or
 * the last entry if none is in progress), map its reward type to an analytics label and notify the
 * app-launch popup ordering manager. They then build the view intent, store the analytics fields
 * and log a "viewed" event. Either button logs "closed" with the same fields before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Timing;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Managers;
using IxbeLor.Quests.Views;
using UnityEngine;

namespace IxbeLor.Quests.Controllers
{
    /// <summary>
    /// Navigation controller whose bool result is always true, and which also acts as a
    /// floating-status trigger for app-launch popup ordering.
    /// </summary>
    public class QuestsFloatingPopupController : NavViewControllerWithResult<QuestsFloatingPopupView, QuestsFloatingPopupControllerIntent, QuestsFloatingPopupViewIntent, bool>, 
        RemoteSettings.AppLaunchPopupOrdering.IAppLaunchFloatingStatusUpdateTrigger
    {
        private int _questNumberToScroll;

        /// <summary>
        /// Analytics fields, filled by either show path just after the view is shown and read by
        /// SendAnalyticsWithCommonPayload for both "viewed" and "closed".
        /// </summary>
        private int _currentQuestNumberForEvents;
        private int _questsAmountFOrEvents;
        private int _currentPointsAmountForEvents;
        private int _neededPointsAmountFoEvents;
        /// <summary>
        /// Starts empty, so a close before any show path has run logs an empty reward label.
        /// </summary>
        private string _currentRewardForEvents = "";
        private DateTime _initialEndTime;

        /// <summary>
        /// Identifies this trigger to the ordering manager as the Quests popup type.
        /// </summary>
        public RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType TypeToNotify => RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupType.Quests;


        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();
            // Runs for every close route, including the timer ending, so the result does not
            // reveal which button was pressed.
            Complete(true);
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseClicked += CloseClicked;
            // Play Now goes through the same close handler, so it logs "closed" and closes like
            // the close button.
            View.PlayNowClicked += OnPlayNowClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseClicked -= CloseClicked;
            View.PlayNowClicked -= OnPlayNowClicked;
        }

        public override void Show(object intent)
        {
            // Must run first, because every later step reads Intent.
            SetControllerIntent(intent);

            // Staged quests bring their progress in the intent, so no server fetch is made.
            if (Intent.IsStagedQuest)
            {
                ShowStagedQuest(Intent.StagedData, Intent.StagedQuestUserProgress);
                return;
            }
            
            LoadDataAndShow();
        }

        private void ShowStagedQuest(ActiveQuestData activeQuestData, List<QuestsUserProgressionResponse.QuestProgress> questUserProgress)
        {
            // Completed means the progress entry for the last metagame has a status beyond
            // InProgress; if no entry matches, the pattern fails on null and the result is false.
            var isCompleted = questUserProgress.Find(questProgress => questProgress.QuestNumber == activeQuestData.MetaGames[^1].QuestNumber)
                              is { Status: > QuestMetagameStatus.InProgress };

            // The first InProgress entry wins; if none is in progress (for example, every stage is
            // past InProgress), the last entry is used. An empty list throws at the index.
            var currentQuestProgress = questUserProgress
                .Find(questProgress => questProgress.Status == QuestMetagameStatus.InProgress) ?? questUserProgress[^1];

            // Joins progress to its definition by QuestNumber; if no metagame matches, the switch
            // below throws on null.
            var currentQuestData = activeQuestData.MetaGames.Find(questData =>
                questData.QuestNumber == currentQuestProgress.QuestNumber);

            // Converts the reward type to the label sent as value2 in analytics; any other type
            // throws NotImplementedException, and on this path nothing catches it inside Show.
            switch (currentQuestData.Reward.Type) {
                case Tournaments.Data.RewardType.Cash:
                    _currentRewardForEvents = "cash";
                    break;
                case Tournaments.Data.RewardType.BonusCash:
                    _currentRewardForEvents = "bonus_cash";
                    break;
                case Tournaments.Data.RewardType.Xp:
                    _currentRewardForEvents = "XP";
                    break;
                case Tournaments.Data.RewardType.VirtualCurrency:
                    _currentRewardForEvents = "token";
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The ordering manager is told before the view is shown, keyed by the quest id.
            NotifyAppLaunchFloatingStatusChanged(activeQuestData.QuestId);

            // The staged path supplies no sprites and marks the view as staged; the scoring values
            // come from the intent's staged data.
            var questViewIntent = new QuestsFloatingPopupViewIntent
            {
                AmountOfPointsForCurrentQuest = currentQuestData.Points,
                CurrentAmountOfPointsForCurrentQuest = currentQuestProgress.Points,
                GrandPrizeAmount =  activeQuestData.MetaGames[^1].Reward.Amount,
                GrandPrizeSprite = null,
                GrandPrizeRewardType = activeQuestData.MetaGames[^1].Reward.Type,
                IconSprite = null,
                PopupBackground = null,
                PrizeAmountForCurrentQuest = currentQuestData.Reward.Amount,
                RewardTypeForCurrentQuest = currentQuestData.Reward.Type,
                IsCompleted = isCompleted,
                TimerEndDate = activeQuestData.EndAt,
                IsStaged = true,
                TimerEndedAction = () =>
                {
                    // When the countdown reaches its end, cached quest data is reset before the
                    // popup closes.
                    QuestsManager.Instance.ResetQuestData();
                    Close();
                },
                PointsForFirstPlace = Intent.StagedData.PointsForFirstPlace,
                PointForScore = Intent.StagedData.PointForScore,
                PointForCashTournament = Intent.StagedData.PointForCashTournament
            };
            
            ShowView(questViewIntent);
        
            // These are stored after ShowView but before the "viewed" event, so that event already
            // carries them.
            _currentQuestNumberForEvents = currentQuestData.QuestNumber; 
            _questsAmountFOrEvents = activeQuestData.MetaGames.Count; 
            _currentPointsAmountForEvents = currentQuestProgress.Points; 
            _neededPointsAmountFoEvents = currentQuestData.Points; 
            _initialEndTime = activeQuestData.EndAt; 
            
            // The screen is "landing" during the startup flow and "home" otherwise.
            SendAnalyticsWithCommonPayload("viewed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest", _currentRewardForEvents);
        }

        /// <summary>
        /// async void cannot hand exceptions to a caller, so the whole body sits inside try/catch
        /// and failures are only logged.
        /// </summary>
        private async void LoadDataAndShow()
        {
            try
            {
                var response = await QuestsManager.Instance.UpdateQuestUserProgression();

                if (response.InternalError != null)
                {
                    // The method passes itself as the retry callback, so a retry repeats the full
                    // fetch.
                    ErrorHandler.HandleError(response.InternalError.Value, LoadDataAndShow, sourceForEvents:"quests");
                    return;
                }

                if (response.Response.Data == null)
                {
                    // Missing data is treated as an internal error and offered the same retry.
                    var error = ErrorCodeHelper.GetHumanizedInternalError(-1);
                    ErrorHandler.HandleError(error, LoadDataAndShow, sourceForEvents:"quests");
                    return;
                }

                // On this path the quest definition comes from the intent, while progress comes
                // from the fresh server response.
                ActiveQuestData activeQuestData = Intent.ActiveQuestData;
                List<QuestsUserProgressionResponse.QuestProgress> questUserProgress = response.Response.Data.QuestUserProgress;

                var isCompleted = questUserProgress.Find(questProgress => questProgress.QuestNumber == activeQuestData.MetaGames[^1].QuestNumber)
                                  is { Status: > QuestMetagameStatus.InProgress };

                QuestsUserProgressionResponse.QuestProgress currentQuestProgress = questUserProgress.Find(questProgress =>
                    questProgress.Status == QuestMetagameStatus.InProgress) ?? questUserProgress[^1];
            
                QuestsResponse.Metagame currentQuestData = activeQuestData.MetaGames.Find(questData =>
                    questData.QuestNumber == currentQuestProgress.QuestNumber);
            
                switch (currentQuestData.Reward.Type) {
                    case Tournaments.Data.RewardType.Cash:
                        _currentRewardForEvents = "cash";
                        break;
                    case Tournaments.Data.RewardType.BonusCash:
                        _currentRewardForEvents = "bonus_cash";
                        break;
                    case Tournaments.Data.RewardType.Xp:
                        _currentRewardForEvents = "XP";
                        break;
                    case Tournaments.Data.RewardType.VirtualCurrency:
                        _currentRewardForEvents = "token";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                
                NotifyAppLaunchFloatingStatusChanged(activeQuestData.QuestId);
            
                // Unlike the staged path, the sprites and background come from the active quest
                // data, and IsStaged keeps its default.
                var questViewIntent = new QuestsFloatingPopupViewIntent()
                                      {
                                          AmountOfPointsForCurrentQuest = currentQuestData.Points,
                                          CurrentAmountOfPointsForCurrentQuest = currentQuestProgress.Points,
                                          GrandPrizeAmount =  activeQuestData.MetaGames[^1].Reward.Amount,
                                          GrandPrizeSprite = activeQuestData.GrandPrize,
                                          GrandPrizeRewardType = activeQuestData.MetaGames[^1].Reward.Type,
                                          IconSprite = activeQuestData.SymbolIcon,
                                          PopupBackground = activeQuestData.PopupBackgroundSmall,
                                          PrizeAmountForCurrentQuest = currentQuestData.Reward.Amount,
                                          RewardTypeForCurrentQuest = currentQuestData.Reward.Type,
                                          IsCompleted = isCompleted,
                                          TimerEndDate = activeQuestData.EndAt,
                                          TimerEndedAction = () =>
                                          {
                                              QuestsManager.Instance.ResetQuestData();
                                              Close();
                                          },
                                          PointsForFirstPlace = activeQuestData.PointsForFirstPlace,
                                          PointForScore = activeQuestData.PointForScore,
                                          PointForCashTournament =activeQuestData.PointForCashTournament
                                      };
            
                ShowView(questViewIntent);
            
                _currentQuestNumberForEvents = currentQuestData.QuestNumber;
                _questsAmountFOrEvents = activeQuestData.MetaGames.Count;
                _currentPointsAmountForEvents = currentQuestProgress.Points;
                _neededPointsAmountFoEvents = currentQuestData.Points;
                _initialEndTime = activeQuestData.EndAt;
                
                SendAnalyticsWithCommonPayload("viewed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest", _currentRewardForEvents);
            }
            catch (Exception e)
            {
                // This also catches the reward-type NotImplementedException, in which case no view
                // is shown and no "viewed" event is logged.
                Debug.LogError(e);
            }
        }

        private void OnPlayNowClicked() => CloseClicked();

        private void CloseClicked()
        {
            // The same common payload is sent as for "viewed", with time_left recomputed at the
            // moment of closing.
            SendAnalyticsWithCommonPayload("closed", "pop_up", Intent.IsStartupFlow ? "landing" : "home", "quest", _currentRewardForEvents);
            Close();
        }
        
        private void SendAnalyticsWithCommonPayload(string action, string obj = null, string screen = null, string value1 = null, string value2 = null)
        {
            // Each field is appended in key-value form; time_left is the end time minus the
            // current UTC time, so it becomes negative after the end. The theme name falls back to
            // an empty string when Intent.ActiveQuestData is null.
            string miscJson = new StringBuilder("")
                              .Append(Analytics.ToKvpFormat("current_quest_number", _currentQuestNumberForEvents))
                              .Append(Analytics.ToKvpFormat("total_quest_count", _questsAmountFOrEvents))
                              .Append(Analytics.ToKvpFormat("symbol_collected", _currentPointsAmountForEvents))
                              .Append(Analytics.ToKvpFormat("symbol_needed", _neededPointsAmountFoEvents))
                              .Append(Analytics.ToKvpFormat("time_left", TimeManager.GetTimeDefaultFormatted(_initialEndTime - DateTime.UtcNow)))
                              .Append(Analytics.ToKvpFormat("quest_theme_name", Intent.ActiveQuestData?.Name ?? ""))
                              .ToString();
            
            Analytics.Instance.LogEvent(
                action: action,
                @object: obj,
                screen: screen,
                value1: value1,
                value2: value2,
                misc: miscJson);
        }

        /// <summary>
        /// Public because it is part of the floating-status trigger interface; both show paths call
        /// it with the active quest id.
        /// </summary>
        public void NotifyAppLaunchFloatingStatusChanged(string id)
        {
            RemoteSettings.AppLaunchPopupOrdering.AppLaunchPopupOrderingManager
                .Instance.NotifyFloatingStatusChanged(TypeToNotify, id);
        }
    }

    /// <summary>
    /// Carries the startup-flow flag and, for staged quests, the progress list and quest data shown
    /// without a fetch.
    /// </summary>
    public class QuestsProgressionPopupControllerIntent
    {
        public bool IsStartupFlow;
        public bool IsStagedQuest;
        public List<QuestsUserProgressionResponse.QuestProgress> StagedQuestUserProgress;
        public ActiveQuestData StagedData;
    }
}
