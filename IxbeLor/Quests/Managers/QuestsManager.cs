/*
 * Keeps the player's current quest and its objective progress, fetching both through QuestsService
 * and persisting the latest progression in Preferences so it survives restarts. Init creates the
 * service that every fetch uses, so it has to be called first. Assigning ActiveQuestData or
 * Progression raises events. A quest whose id differs from the stored progression's wipes that
 * progression, and each new Progression pushes the old one into a previous slot.
 * CheckProgressionForRewards fetches progression, claims rewards when needed, diffs previous
 * against current, refreshes wallet or XP, plays the currency animation and, once the whole quest
 * is done, resets state and reopens the quest popup.
 */
#nullable enable
using System;
using System.Text;
using System.Linq;
using System.Threading;
using UnityEngine;
using IxbeLor.Tournaments;
using IxbeLor.Tournaments.Data;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Data;
using IxbeLor.Framework;
using IxbeLor.Managers;
using IxbeLor.Core.Utils;
using IxbeLor.Core.Common;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Navigation;
using IxbeLor.Quests.Controllers;
using IxbeLor.Core.Extensions;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.Data;
using IxbeLor.UserWallet.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.CurrencyAnimation.Controllers;
using IxbeLor.User.Managers;

namespace IxbeLor.Quests.Managers
{
    public class QuestsManager : PreloadableSingleton<QuestsManager>
    {  
        /// <summary>
        /// Created only in Init; every server call below goes through it.
        /// </summary>
        private QuestsService _questsService;

        /// <summary>
        /// Backing field; PreLoadActiveQuestAsync and Clear write it directly, which skips the id
        /// check and the ActiveQuestsUpdated event in the setter.
        /// </summary>
        private ActiveQuestData _activeQuestData;
        /// <summary>
        /// True from the moment progression is stored in CheckProgressionForRewards until the
        /// reward flow ends and RewardsChecked fires.
        /// </summary>
        public bool IsCheckingForReward = false;

        /// <summary>
        /// The progression held before the latest Progression assignment; GetQuestUpdateData diffs
        /// its last entry against the current one.
        /// </summary>
        private QuestsUserProgressionResponse _prevProgression;
        private QuestsUserProgressionResponse _progression;

        // EVENTS //
        public event Action<ActiveQuestData> ActiveQuestsUpdated = delegate {};
        /// <summary>
        /// Raised only by TryToShowQuestFloatingOnStartup, after preloading has finished.
        /// </summary>
        public event Action<ActiveQuestData> TriggerUiUpdate = delegate {};
        public event Action ProgressionUpdated = delegate {};
        public event Action RewardsChecked = delegate {};
        
        /// <summary>
        /// Must run before preloading or any fetch, because _questsService stays null until then.
        /// </summary>
        public void Init(CancellationToken cancellationToken)
        {
            _questsService = new QuestsService(cancellationToken);
        }

        /// <summary>
        /// Public reads, private writes; every write raises ActiveQuestsUpdated, even when the
        /// value is unchanged.
        /// </summary>
        public ActiveQuestData ActiveQuestData
        {
            get => _activeQuestData;
            private set
            {
                // The stored progression belongs to another quest, so it is dropped from memory
                // and Preferences. Null against a progression without a quest id counts as a match
                // and keeps it.
                if (value?.QuestId != Progression?.Data?.QuestId)
                {
                    Preferences.Instance.QuestProgression = null;
                    _prevProgression = null;
                    _progression = null;
                }

                _activeQuestData = value;
                ActiveQuestsUpdated.Invoke(_activeQuestData);
            }
        }

        /// <summary>
        /// Falls back to the copy persisted in Preferences when nothing is held in memory, so
        /// progression survives an app restart.
        /// </summary>
        public QuestsUserProgressionResponse Progression
        {
            get => _progression ??= Preferences.Instance.QuestProgression;
            private set
            {
                // The outgoing value, or the persisted one when memory is empty, becomes the
                // baseline that the next reward check compares against.
                _prevProgression = _progression ?? Preferences.Instance.QuestProgression;
                _progression = value;
                Preferences.Instance.QuestProgression = value;

                ProgressionUpdated.Invoke();
            }
        }

        /// <summary>
        /// Resets all state without raising any event, unlike ResetQuestData.
        /// </summary>
        public void Clear()
        {
            IsCheckingForReward = false;
            _activeQuestData = null;
            Preferences.Instance.QuestProgression = null;
            _prevProgression = null;
            _progression = null;
        }

        /// <summary>
        /// Does nothing without an active quest; otherwise clears both values through their
        /// setters, so listeners get ActiveQuestsUpdated and ProgressionUpdated.
        /// </summary>
        public void ResetQuestData()
        {
            if (ActiveQuestData == null)
                return;
            
            // Setting null first lets the setter drop progression that belongs to the old quest
            // before Progression is cleared.
            ActiveQuestData = null;
            Progression = null;
        }

        protected override async Task PreloadData()
        {
            await PreLoadActiveQuestAsync();
        }

        /// <summary>
        /// Errors are only logged, so a failed preload leaves no active quest and does not stop the
        /// preload.
        /// </summary>
        private async Task PreLoadActiveQuestAsync()
        {
            try
            {
                _activeQuestData = await GetActiveQuestAsync();

                // Same id check as the ActiveQuestData setter, repeated here because the field is
                // written directly.
                if (_activeQuestData?.QuestId != Progression?.Data?.QuestId)
                {
                    Preferences.Instance.QuestProgression = null;
                    _prevProgression = null;
                    _progression = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Waits for preloading to end before reading ActiveQuestData, so listeners of
        /// TriggerUiUpdate see the preloaded quest.
        /// </summary>
        public async Task TryToShowQuestFloatingOnStartup()
        {
            await WaitUntilPreloading(false);

            if (ActiveQuestData != null)
            {
                TriggerUiUpdate.Invoke(ActiveQuestData);
            }
        }
        
        /// <summary>
        /// Uses the quest already held and does not refetch it. The result reflects ActiveQuestData
        /// after the popup has closed.
        /// </summary>
        public async Task<bool> TryToShowQuestOnStartup()
        {
            // Check that we actually have an active quest
            if ((ActiveQuestData != null))  
            {
                // The startup flag reaches the popup only on the non-staged path; the staged
                // intent always sets IsStartupFlow to false.
                await ShowQuests(true); // Triggers only on start popup
            }

            return ActiveQuestData != null;
        }
        
        /// <summary>
        /// Refetches the quest first, so the setter's events and id check run before the popup
        /// opens.
        /// </summary>
        public async Task<bool> TryShowActiveQuest()
        {
            var isQuestAvailable = await UpdateActiveQuestAsync();

            if (isQuestAvailable)
            {
                await ShowQuests(false);  
            }
            
            return isQuestAvailable;
        }

        /// <summary>
        /// Mirrors ShowQuests but opens the progression popup, using only the stored quest and
        /// progression.
        /// </summary>
        public async Task ShowProgressionQuestPopup()
        {
            if (ActiveQuestData != null)
            {
                if(LazySingleton<UserOnboardingManager>.Instance.IsQuestAvailable)
                {
                    // Prefers the cached objective list and only calls the server when it is
                    // missing.
                    var stagedQuestUserProgress = Progression?.Data?.QuestUserProgress ?? 
                        (await GetQuestUserProgression())?.Response.Data?.QuestUserProgress;
                    
                    // On the staged path, nothing opens when no objective progress can be found.
                    if(!stagedQuestUserProgress.IsNullOrEmpty())
                    { 
                        var popupIntent = new QuestsProgressionPopupControllerIntent()
                        {
                            IsStartupFlow = false,
                            IsStagedQuest = true,
                            StagedData = ActiveQuestData,
                            StagedQuestUserProgress = stagedQuestUserProgress
                        };
                        
                        await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<QuestsProgressionPopupController, bool>(popupIntent);
                    }
                }
            
                else
                {
                    // Without quest availability, the progression popup gets an intent carrying no
                    // quest data at all.
                    var popupIntent = new QuestsProgressionPopupControllerIntent()
                    {
                        IsStartupFlow = false,
                    };
                    
                    await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<QuestsProgressionPopupController, bool>(popupIntent);

                }
            }
        }

        /// <summary>
        /// Optional arguments override the stored quest and progression.
        /// CheckRewardsFromQuestUpdateData passes saved copies because ResetQuestData has already
        /// cleared both.
        /// </summary>
        public async Task ShowQuests(bool isStartupFlow = false, ActiveQuestData? activeQuestData = null,
            QuestsUserProgressionResponse? progression = null)
        {
            var tempActiveQuestData = activeQuestData ?? ActiveQuestData;
            var tempProgression = progression ?? Progression;

            if (tempActiveQuestData != null)
            {
                if(LazySingleton<UserOnboardingManager>.Instance.IsQuestAvailable)
                {
                    // Same fallback as ShowProgressionQuestPopup: cached objective list first,
                    // server only when it is missing.
                    var stagedQuestUserProgress = tempProgression?.Data?.QuestUserProgress ?? 
                        (await GetQuestUserProgression())?.Response.Data?.QuestUserProgress;
                    
                    if(!stagedQuestUserProgress.IsNullOrEmpty())
                    { 
                        // Staged quests pass their objective progress to the popup; isStartupFlow
                        // is ignored here.
                        var popupIntent = new QuestsFloatingPopupControllerIntent()
                        {
                            IsStartupFlow = false,
                            IsStagedQuest = true,
                            StagedData = tempActiveQuestData,
                            StagedQuestUserProgress = stagedQuestUserProgress
                        };
                 
                        await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<QuestsFloatingPopupController, bool>(popupIntent);
                    }
                }
            
                else
                {
                    // Non-staged quests pass only the quest and the startup flag; the popup gets
                    // no progress list.
                    var popupIntent = new QuestsFloatingPopupControllerIntent()
                    {
                        IsStartupFlow = isStartupFlow,
                        ActiveQuestData = tempActiveQuestData
                    };
                    
                    await PopupNavManager
                        .Instance.ShowPopupAndWaitResultAsync<QuestsFloatingPopupController, bool>(popupIntent);
                }
            }
        }
        
        /// <summary>
        /// Returns false both when there is no quest and when fetching threw, after logging the
        /// error.
        /// </summary>
        public async Task<bool> UpdateActiveQuestAsync()
        {
            try
            {
                // Assigning through the setter raises ActiveQuestsUpdated and drops progression
                // that belongs to another quest.
                ActiveQuestData = await GetActiveQuestAsync();
                return ActiveQuestData != null;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        
        /// <summary>
        /// Picks the source from onboarding state: staged quests when IsQuestUnlocked, else the
        /// regular active quest once onboarding is complete, else nothing, which returns null.
        /// Server errors are logged and rethrown. Cancellation returns null.
        /// </summary>
        [ItemCanBeNull]
        public async Task<ActiveQuestData?> GetActiveQuestAsync()
        {
            // Show quest only if it game quest or after mono complete
            try
            {
                var isStagedQuests = LazySingleton<UserOnboardingManager>.Instance.IsQuestUnlocked;

                QuestsResponse.CommonData? data = null;
                InternalError? firstError = default;
                
                // A staged quest takes priority even after onboarding is complete.
                if (isStagedQuests)
                {
                    var responseStagedQuests = await _questsService.GetStagedQuestData();
                    
                    firstError = responseStagedQuests.InternalError;
                    data = responseStagedQuests.Response.Data;
                }
                else if (LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted)
                {
                    var response = await _questsService.GetActiveQuest();
                    
                    firstError = response.InternalError;
                    data = response.Response.Data;
                }
                
                // Thrown inside the try, so the general catch below logs it and rethrows it to the
                // caller.
                if (firstError != null)
                {
                    throw new Exception("response.InternalError != null");
                }

                // Also reached when neither branch ran, because onboarding is not complete and
                // staged quests are locked.
                if (data == null)
                {
                    return null;
                }
                
                ActiveQuestData quest = new ActiveQuestData
                (
                    data.Name, 
                    data.QuestId, 
                    data.StartAt,
                    data.EndAt,
                    data.PointsForFirstPlace,
                    data.PointForScore,
                    data.PointForCashTournament,
                    data.MetaGames
                );

                // Staged quests are returned without images; regular quests wait for every asset
                // to download, cancelled when the app closes.
                return isStagedQuests ? 
                    quest 
                    : 
                    await quest.LoadDataAsync(
                        FileLoader.Instance.DownloadSpriteAsync,            //ImageDownloadMethod
                        GameServiceManager.Instance.AppCloseCT,             //CancellationToken
                        data.Assets.FloatingIcon,                           //FloatingIcon
                        data.Assets.Background,                             //Background
                        data.Assets.SmallBackground,
                        data.Assets.SymbolIcon,                             //SymbolIcon
                        data.Assets.Rectangle,                              //Rectangle
                        data.Assets.Number,                                 //Number
                        data.Assets.GrandPrize,                             //GrandPrize
                        data.Assets.GrandPrizeRectangle                     //GrandPrizeRectangle
                    );
            }
            catch (OperationCanceledException)
            {
                // A cancelled request or download reads as no active quest rather than an error.
                return null;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Storing the response shifts the old progression into _prevProgression, so calling this
        /// between reward checks moves the diff baseline.
        /// </summary>
        public async Task<ServerResponseMessage<QuestsUserProgressionResponse>> UpdateQuestUserProgression()
        {
            var response = await GetQuestUserProgression();
            // The response is stored even when it carries an InternalError.
            Progression = response.Response;
            
            return response;
        }
        
        /// <summary>
        /// On the staged path, builds a response from staged quest data instead of calling the
        /// progression endpoint, copying its response code and error. On the regular path, fills in
        /// a default Data for the active quest when the server returns none.
        /// </summary>
        public async Task<ServerResponseMessage<QuestsUserProgressionResponse>> GetQuestUserProgression()
        {
            if (LazySingleton<UserOnboardingManager>.Instance.IsQuestAvailable)
            {
                var stagedDataResponse = await _questsService.GetStagedQuestData();

                var stagedQuestData = stagedDataResponse.Response?.Data;

                // Starts from default data for the staged quest id and start time; Data stays null
                // when there is no staged quest.
                var preparedQuestsUserProgressionResponse = new QuestsUserProgressionResponse
                {
                    Data = stagedQuestData == null
                        ? null
                        : QuestsUserProgressionResponse.CommonData.DefaultData(stagedQuestData.QuestId,
                            stagedQuestData.StartAt)
                };

                // Replaces the default objective list only when the staged data carries a
                // non-empty one.
                if (stagedQuestData != null &&
                    !stagedDataResponse.Response.Data.QuestUserProgress.IsNullOrEmpty())
                {
                    preparedQuestsUserProgressionResponse.Data.QuestUserProgress =
                        stagedDataResponse.Response.Data.QuestUserProgress;
                }

                var preparedServerResponseMessage = new
                    ServerResponseMessage<QuestsUserProgressionResponse>()
                    .With(x =>
                    {
                        x.Response = preparedQuestsUserProgressionResponse;
                        x.ResponseCode = stagedDataResponse.ResponseCode;
                        x.InternalError = stagedDataResponse.InternalError;
                    });

                // Seeds the in-memory baseline only when none is held. It checks the field, so a
                // copy persisted in Preferences does not count. It writes the field directly,
                // which skips the setter's event and persistence.
                if (_progression == null && stagedQuestData != null &&
                    preparedServerResponseMessage.Response.Data.QuestUserProgress.Any(
                        qp => qp.Status == QuestMetagameStatus.InProgress))
                {
                    // When an objective is already completed, the baseline is default data, so the
                    // next reward check sees progress made since that default.
                    if (preparedServerResponseMessage.Response.Data.QuestUserProgress
                        .Any(qp => qp.Status == QuestMetagameStatus.Completed))
                    {
                        _progression = new QuestsUserProgressionResponse
                        {
                            Data = QuestsUserProgressionResponse.CommonData
                                .DefaultData(stagedQuestData.QuestId, stagedQuestData.StartAt)
                        };
                    }

                    else
                    {
                        // The baseline is the very object being returned. When a caller then
                        // assigns that same response to Progression, previous and current are
                        // equal and the diff finds no change.
                        _progression = preparedQuestsUserProgressionResponse;
                    }
                }

                return preparedServerResponseMessage;
            }

            var result = await _questsService.GetQuestUserProgression();
            // Without an active quest the server result is returned as it is, even with a null
            // Response.
            if (ActiveQuestData != null)
            {
                if (result.Response == null)
                {
                    result.Response = new QuestsUserProgressionResponse
                    {
                        Data = QuestsUserProgressionResponse.CommonData.DefaultData(ActiveQuestData.QuestId,
                            ActiveQuestData.StartAt)
                    };
                }
                else if (result.Response.Data == null)
                {
                    result.Response.Data = QuestsUserProgressionResponse.CommonData
                        .DefaultData(ActiveQuestData.QuestId, ActiveQuestData.StartAt);
                }
            }
            return result;
        }

        /// <summary>
        /// Compares the last objective entry before and after the latest Progression assignment.
        /// Null means no visible change, including when either list is missing or empty.
        /// </summary>
        private QuestUpdateData? GetQuestUpdateData(bool isStagedQuests)
        {
            try
            {
                // Last() on an empty list throws; the catch below turns that into a warning and a
                // null result.
                var prevLastProgress = _prevProgression?.Data.QuestUserProgress.Last();
                var lastProgress = _progression.Data?.QuestUserProgress.Last();
                
                if (prevLastProgress == null || lastProgress == null)
                    return null;

                // A change is either a move to another objective or new points on the same one.
                if (prevLastProgress.QuestNumber != lastProgress.QuestNumber ||
                    prevLastProgress.Points != lastProgress.Points)
                {
                    var metagames = new List<QuestsResponse.Metagame>();
                    // Positions in QuestUserProgress are used as indices into MetaGames. Example:
                    // the previous last entry sits at index 1 and the current list has 3 entries,
                    // so MetaGames[1] and MetaGames[2] are added.
                    var index = _progression.Data!.QuestUserProgress.FindIndex(q =>
                        q.QuestNumber == prevLastProgress.QuestNumber);
                    // When the previous objective is not found, the list stays empty but update
                    // data is still built.
                    if (index >= 0 && index < ActiveQuestData!.MetaGames!.Count)
                    {
                        metagames.Add(ActiveQuestData.MetaGames[index]);

                        for (var i = index + 1; i < _progression.Data.QuestUserProgress.Count; i++)
                            metagames.Add(ActiveQuestData.MetaGames[i]);
                    }

                    var questUpdateData = new QuestUpdateData(
                        ActiveQuestData!.SymbolIcon!,
                        prevLastProgress,
                        lastProgress,
                        metagames,
                        isStagedQuests
                    );

                    return questUpdateData;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }

            return null;
        }
        
        /// <summary>
        /// Returns true only when there was a change to animate. The early returns for errors or
        /// missing data leave IsCheckingForReward unset and raise no RewardsChecked.
        /// </summary>
        public async Task<bool> CheckProgressionForRewards()
        {
            if(ActiveQuestData != null)
            {
                var progressResponseMessage = await GetQuestUserProgression();
                // A failed fetch stops here without touching stored progression.
                if (progressResponseMessage.InternalError != null)
                    return false;
                
                // A missing Data is replaced by default data and stored, giving the next check a
                // baseline; nothing is rewarded this time.
                if (progressResponseMessage.Response.Data == null)
                {
                    progressResponseMessage.Response.Data = QuestsUserProgressionResponse.CommonData.DefaultData(
                        ActiveQuestData.QuestId, ActiveQuestData.StartAt);
                    Progression = progressResponseMessage.Response;
                    return false;
                }
                
                // The quest counts as complete when every metagame has an entry and the last one's
                // status ranks at or above Completed in the enum.
                var questCompleted = progressResponseMessage.Response.Data!.QuestUserProgress!.Count ==
                                     ActiveQuestData.MetaGames!.Count &&
                                     progressResponseMessage.Response.Data.QuestUserProgress.Last().Status >=
                                     QuestMetagameStatus.Completed;

                // IsProgressOld compares the stored list's count with the fetched one, so it must
                // run before Progression is reassigned. Example: 2 stored entries against 3 from
                // the server means an unclaimed change, so rewards are claimed.
                if (IsProgressOld(progressResponseMessage) || questCompleted)
                {
                    var claimResponseMessage = await _questsService.ClaimQuestRewards(ActiveQuestData.QuestId);
                    if (claimResponseMessage.InternalError != null)
                        return false;

                    // A failed claim returns false before progression is stored, so the same
                    // change is seen again on the next check.
                    if (claimResponseMessage.Response.Data?.ClaimedMetaGames?.Count > 0)
                    {
                        // Completion stands only if the claim includes the last objective's
                        // number.
                        questCompleted &= claimResponseMessage.Response.Data.ClaimedMetaGames.Any(cmg =>
                            cmg.QuestNumber == progressResponseMessage.Response.Data.QuestUserProgress.Last().QuestNumber);

                        OnQuestProgressClaimedAnalytics(questCompleted,
                            claimResponseMessage.Response.Data.ClaimedMetaGames.Count);
                    }
                }

                // Storing the fresh response makes the old one the previous value that
                // GetQuestUpdateData diffs against, so this order is needed.
                IsCheckingForReward = true;
                Progression = progressResponseMessage.Response;
                var qud = GetQuestUpdateData(LazySingleton<UserOnboardingManager>.Instance.IsQuestUnlocked);

                return await CheckRewardsFromQuestUpdateData(qud, questCompleted,
                    progressResponseMessage.Response.Data);
            }

            return false; //Active quests null
        }

        /// <summary>
        /// In case app was closed after game end, before claiming reward, data will already be recalculated, and non-claimed,
        /// but we just compare Progression on server with Progression on device before calling GetUserProgression()
        /// </summary>
        private bool IsProgressOld(ServerResponseMessage<QuestsUserProgressionResponse> progressResponseMessage) =>
            Progression?.Data?.QuestUserProgress is
            { } oldProgress
            &&
            oldProgress.Count !=
            progressResponseMessage.Response.Data?.QuestUserProgress?.Count;

        /// <summary>
        /// Handles a computed change: refreshes balances the change affects, logs analytics and
        /// waits for the currency animation. A completed quest is then reset and shown again. Both
        /// outcomes end with IsCheckingForReward cleared and RewardsChecked raised.
        /// </summary>
        private async Task<bool> CheckRewardsFromQuestUpdateData(QuestUpdateData? qud, bool questCompleted,
            QuestsUserProgressionResponse.CommonData data)
        {
            if (qud != null)
            {
                var checkCash = false;
                var checkVirtual = false;
                var checkProgress = false;

                // Only bars that end exactly at their maximum count as granting a reward, and
                // their reward type decides which balances to refresh.
                foreach (var bar in qud.BarUpdateList)
                {
                    if (bar.MaxAmount == bar.FinalAmount)
                    {
                        checkCash |= bar.InitialData.Item2 == RewardType.Cash ||
                                     bar.InitialData.Item2 == RewardType.BonusCash;
                        checkProgress |= bar.InitialData.Item2 == RewardType.Xp;
                        checkVirtual |= bar.InitialData.Item2 == RewardType.VirtualCurrency;
                    }
                }

                // The wallet is refreshed once for cash, bonus cash or virtual currency; each
                // update data is taken only for the kinds that were hit.
                if (checkCash || checkVirtual)
                {
                    await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet();
                    qud.CashUpdateData = checkCash ? LazySingleton<UserWalletManager>.Instance.GetCashUpdateData() : null;
                    qud.VirtualUpdateData =
                        checkVirtual ? LazySingleton<UserWalletManager>.Instance.GetVirtualUpdateData() : null;
                }

                if (checkProgress)
                {
                    await LazySingleton<ProgressionManager>.Instance.UpdateUserProgression();
                    qud.XpUpdateData = LazySingleton<ProgressionManager>.Instance.GetXpUpdateData();
                }

                OnQuestCollectedAnalytics(qud, questCompleted, data);

                var intent = new QuestCurrencyAnimationIntent()
                {
                    QuestUpdateData = qud,
                    CallerCancelToken = GameServiceManager.Instance.AppCloseCT
                };

                await CurrencyAnimationNavManager.Instance
                    .ShowCurrencyAnimationAsync<CurrencyAnimationController, bool>(intent);

                // Saved before ResetQuestData clears them, so the final popup can still show the
                // finished quest.
                var tempQuest = ActiveQuestData;
                var tempProgression = Progression;

                if (questCompleted)
                {
                    ResetQuestData();
                }

                // Listeners are told the check ended before progression rewards run and before the
                // final popup opens.
                IsCheckingForReward = false;
                RewardsChecked?.Invoke();

                // Progression rewards are checked only after the animation and the event, and only
                // when an XP bar was filled.
                if (checkProgress)
                {
                    await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false);
                }
                
                if (questCompleted)
                {
                    await ShowQuests(false, tempQuest, tempProgression);
                }

                return true;
            }

            // No change to show: the flag is still cleared and listeners still notified.
            IsCheckingForReward = false;
            RewardsChecked?.Invoke();
            return false;
        }

        /// <summary>
        /// Logs one objective event per claimed metagame, plus one metagame event when the whole
        /// quest was completed.
        /// </summary>
        private void OnQuestProgressClaimedAnalytics(bool completed, int claimedCount)
        {
            for (var i = 0; i < claimedCount; i++)
            {
                Analytics.Instance.LogEvent("completed_quest_objective");
            }

            if (completed)
            {
                Analytics.Instance.LogEvent("completed_quest_metagame");
            }
        }
        
        /// <summary>
        /// Builds the collected event from the update data and the latest objective list;
        /// ActiveQuestData must still be set, so this runs before any reset.
        /// </summary>
        private void OnQuestCollectedAnalytics(QuestUpdateData qud, bool questCompleted,
            QuestsUserProgressionResponse.CommonData data)
        {
            // Prize kinds are joined with a bar. Example: cash and XP on a completed quest give
            // "bonus_cash|xp|jackpot"; cash update data is labelled bonus_cash whether the bar was
            // cash or bonus cash.
            StringBuilder prizeTypeBuilder = new StringBuilder("");

            if (qud.CashUpdateData != null)
                prizeTypeBuilder.Append("bonus_cash");

            if (qud.VirtualUpdateData != null)
                prizeTypeBuilder.Append((prizeTypeBuilder.Length == 0 ? "" : "|") + "token");

            if (qud.XpUpdateData != null)
                prizeTypeBuilder.Append((prizeTypeBuilder.Length == 0 ? "" : "|") + "xp");

            if (questCompleted)
                prizeTypeBuilder.Append((prizeTypeBuilder.Length == 0 ? "" : "|") + "jackpot");

            // Reports the first objective still in progress, or the last one when none is.
            var metaGame = data.QuestUserProgress.Find(progress =>
                               progress.Status == QuestMetagameStatus.InProgress) ??
                           data.QuestUserProgress.Last();
            // Looks up the matching metagame by number to report the points it needs next to the
            // points collected.
            var currentMetaGame =
                ActiveQuestData.MetaGames.Find(mg => mg.QuestNumber == metaGame.QuestNumber);

            var parameters = new StringBuilder("") 
                .Append(Analytics.ToKvpFormat("current_quest_number", currentMetaGame.QuestNumber))
                .Append(Analytics.ToKvpFormat("total_quest_count", ActiveQuestData.MetaGames.Count))
                .Append(Analytics.ToKvpFormat("symbol_collected", metaGame.Points))
                .Append(Analytics.ToKvpFormat("symbol_needed", currentMetaGame.Points))
                .Append(Analytics.ToKvpFormat("quest_theme_name", ActiveQuestData.Name)).ToString();
            
            // The label is all_quest for a completed quest and prize otherwise. Missing amounts
            // are logged as zero, and the XP amount carries a percent sign.
            Analytics.Instance.LogEvent("collected",
                questCompleted ? "all_quest" : "prize",
                "quests",
                "quest",
                Analytics.ToKvpFormat("prize_type", prizeTypeBuilder.ToString()) ?? "",
                null,
                null,
                null,
                $"{qud.CashUpdateData?.Amount ?? decimal.Zero}",
                $"{qud.VirtualUpdateData?.Amount ?? decimal.Zero}",
                $"{qud.XpUpdateData?.GetXpAmountToAnimate() ?? 0}%",
                parameters,
                null
            );
        }
    }
}
