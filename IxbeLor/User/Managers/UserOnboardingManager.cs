/*
 * Tracks the user's onboarding stage, stored in Preferences, and turns stage changes into
 * BaseOnboardingData events for the cash box, staged challenge, level-up bonus and quest features.
 * Current and previous onboarding data are kept side by side: each assignment through
 * OnboardingData moves the old value into the previous slot, and the First*Appearance checks
 * compare the two across a stage threshold. Init must run first because it creates the UserService
 * that every server call uses. Preload fetches the cash box reward settings and the server status
 * in parallel, then settles a completed onboarding. After a tournament the status is refreshed,
 * the TryToShow methods play the unlock flows, and Handle refreshes the floating icons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxbeLor.BonusGift.Data;
using IxbeLor.BonusGift.Managers;
using IxbeLor.CashBox.Data;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Interfaces;
using IxbeLor.LevelUpBonus.Data;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.Managers;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Managers;
using IxbeLor.RemoteSettings.Base;
using IxbeLor.RemoteSettings.BonusCashBox;
using IxbeLor.User.Communication;
using IxbeLor.User.Data;
using UnityEngine;

namespace IxbeLor.User.Managers
{
    public class UserOnboardingManager : PreloadableSingleton<UserOnboardingManager>,
        IDataPreloadHandler<List<BonusCashBoxSettingsData>>
    {
        public const int LevelForHideStarterPack = 4;
        public const string OnboardingStarterPackKey = "Onboarding_Starter_Pack";
        /// <summary>
        /// Element name read from the Bonus remote-settings category in PreloadDataObject; its JSON
        /// holds the cash box reward settings.
        /// </summary>
        private const string BonusCashBoxCategoryElement = "CashBox";

        private const RemoteSettingsCategory Category = RemoteSettingsCategory.Bonus;
        
        /// <summary>
        /// Compares the enum's integer values, so this depends on the enum being declared in
        /// progression order. It is true only for stages ordered before LiveMetagamesUnlocked.
        /// </summary>
        public bool StarterPackIsAllowed => (int)OnboardingData.Status < 
            (int)UserOnboardingStatus.LiveMetagamesUnlocked;

        /// <summary>
        /// Starts with a no-op handler, so the Invoke calls below need no null check. Subscribers
        /// get one data object per feature, including NotAvailableData instances that hide a
        /// feature.
        /// </summary>
        public event Action<BaseOnboardingData> OnboardingDataUpdated = _ => {};

        /// <summary>
        /// Set by PreloadDataObject. It stays null if the settings fetch or deserialization throws,
        /// and HandleBonusCashBox allows for that with ?. and IsNullOrEmpty.
        /// </summary>
        List<BonusCashBoxSettingsData> IDataPreloadHandler<List<BonusCashBoxSettingsData>>.PreloadedDataObject
        {
            get; set;
        }
      
        private UserService _userService;
        
        private UserOnboardingResponse.CommonData _onboardingData;
       
        /// <summary>
        /// Status before the most recent assignment through OnboardingData. Comparing it with
        /// _onboardingData shows which stage threshold the last update crossed.
        /// </summary>
        private UserOnboardingResponse.CommonData _prevOnboardingData;
        
        /// <summary>
        /// The getter loads from Preferences on first use. The setter saves the old value as
        /// previous, falling back to the stored value if nothing was loaded yet, then keeps the new
        /// value and persists it.
        /// </summary>
        private UserOnboardingResponse.CommonData OnboardingData
        {
            get => _onboardingData ??= LazySingleton<Preferences>.Instance.OnboardingData;
            set
            {
                _prevOnboardingData = _onboardingData ?? LazySingleton<Preferences>.Instance.OnboardingData;
                _onboardingData = value;
                LazySingleton<Preferences>.Instance.OnboardingData = value;
            }
        }

        /// <summary>
        /// True only for the update that crossed into TrophyRoyaleUnlocked or later. For example, a
        /// previous status below TrophyRoyaleUnlocked and a current one at or above it. Reads the
        /// backing fields directly, so both must already be filled by Init or the setter.
        /// </summary>
        public bool FirstCashBoxAppearance => _onboardingData.Status >= UserOnboardingStatus.TrophyRoyaleUnlocked &&
                                              _prevOnboardingData.Status < UserOnboardingStatus.TrophyRoyaleUnlocked;

        /// <summary>
        /// Fires when the status crosses into CashBoxUnlocked, the stage at which
        /// HandleStagedChallenge publishes the challenge teaser.
        /// </summary>
        private bool FirstStagedChallengeAppearance => _onboardingData.Status >= UserOnboardingStatus.CashBoxUnlocked &&
                                                      _prevOnboardingData.Status < UserOnboardingStatus.CashBoxUnlocked;

        /// <summary>
        /// Fires when the status crosses into ChallengeUnlocked, the first stage inside the
        /// IsLevelUpAvailable window.
        /// </summary>
        private bool FirstLevelUpAppearance => _onboardingData.Status >= UserOnboardingStatus.ChallengeUnlocked &&
                                               _prevOnboardingData.Status < UserOnboardingStatus.ChallengeUnlocked;

        /// <summary>
        /// Fires when the status crosses into LevelUpUnlocked, the first stage inside the
        /// IsQuestAvailable window.
        /// </summary>
        private bool FirstQuestAppearance => _onboardingData.Status >= UserOnboardingStatus.LevelUpUnlocked &&
                                             _prevOnboardingData.Status < UserOnboardingStatus.LevelUpUnlocked;

        public UserOnboardingStatus UserOnboardingStatus => OnboardingData.Status;

        public bool IsOnboardingCompleted => UserOnboardingStatus >= UserOnboardingStatus.OnboardingCompleted;

        /// <summary>
        /// Half-open window from ChallengeUnlocked up to, but not including, OnboardingCompleted.
        /// The level-up teaser is offered here before the feature itself unlocks.
        /// </summary>
        public bool IsLevelUpAvailable =>
            UserOnboardingStatus >= UserOnboardingStatus.ChallengeUnlocked &&
            UserOnboardingStatus < UserOnboardingStatus.OnboardingCompleted;
        
        public bool IsLevelUpUnlocked => UserOnboardingStatus >= UserOnboardingStatus.LevelUpUnlocked &&
                               UserOnboardingStatus < UserOnboardingStatus.OnboardingCompleted;

        /// <summary>
        /// Uses the same window as IsLevelUpUnlocked: the quest teaser appears once level-up
        /// unlocks.
        /// </summary>
        public bool IsQuestAvailable => UserOnboardingStatus >= UserOnboardingStatus.LevelUpUnlocked &&
                                       UserOnboardingStatus < UserOnboardingStatus.OnboardingCompleted;

        public bool IsQuestUnlocked => UserOnboardingStatus >= UserOnboardingStatus.QuestUnlocked &&
                                      UserOnboardingStatus < UserOnboardingStatus.OnboardingCompleted;
        
        /// <summary>
        /// Seeds both the current and previous data from the same stored value. No First*Appearance
        /// flag is true until a later assignment changes the status.
        /// </summary>
        public void Init(CancellationToken cancellationToken)
        {
            _userService = new UserService(cancellationToken);
            _onboardingData = LazySingleton<Preferences>.Instance.OnboardingData;
            _prevOnboardingData = LazySingleton<Preferences>.Instance.OnboardingData;
        }

        /// <summary>
        /// Resets both in-memory and stored state, including the second staged challenge markers
        /// written by HandleStagedChallenge. The next OnboardingData read reloads from Preferences.
        /// </summary>
        public void Clear()
        {
            _onboardingData = null;
            _prevOnboardingData = null;
            LazySingleton<Preferences>.Instance.OnboardingData = null;
            LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested = false;
            LazySingleton<Preferences>.Instance.SecondStagedChallengeId = "";
        }
        
        /// <summary>
        /// The settings fetch and the status fetch run at the same time. The completed-status check
        /// must wait for both because it reads the fresh status. UpdateOnboardingStates catches
        /// nothing, so its exceptions surface from WhenAll.
        /// </summary>
        protected override async Task PreloadData()
        {
            await Task.WhenAll(StatusDataPreloader.PreloadDataObject(),UpdateOnboardingStates());
            await CheckPossibleCompletedStatus();
        }
        
        private IDataPreloadHandler<List<BonusCashBoxSettingsData>> StatusDataPreloader => this;


        /// <summary>
        /// Catches and logs all errors, so a settings failure does not fail the preload.
        /// PreloadedDataObject then stays as it was.
        /// </summary>
        async Task IDataPreloadHandler<List<BonusCashBoxSettingsData>>.PreloadDataObject()
        {
            try
            {
                var response = await LazySingleton<RemoteSettingManager>.Instance
                    .GetCategoryElement(Category,
                        BonusCashBoxCategoryElement);
                
                // The remote setting's value is a JSON array that becomes the list of cash box
                // reward settings.
                StatusDataPreloader.PreloadedDataObject = JsonConvert.DeserializeObject<List<BonusCashBoxSettingsData>>(response.Response.Data.Value);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public async Task PostTournamentAsync()
        {
            if (IsOnboardingCompleted)
            {
                return;
            }
            await UpdateOnboardingPostTournamentAsync();
        }

        /// <summary>
        /// Asks the server again only while onboarding is unfinished. An error response or empty
        /// data stores LiveMetagamesUnlocked with a zero level. At that stage StarterPackIsAllowed
        /// and the level-up and quest windows are all false. Exceptions are logged, and the stored
        /// data is left unchanged.
        /// </summary>
        public async Task UpdateOnboardingPostTournamentAsync()
        {
            if (OnboardingData.Status < UserOnboardingStatus.OnboardingCompleted)
            {
                try
                {
                    ServerResponseMessage<UserOnboardingResponse> response = await _userService.GetOnboardingAsync();
                    if (!response.InternalError.HasValue && response.Response.Data != null)
                    {
                        // Assigning through the property moves the old data into
                        // _prevOnboardingData. This is what lets the TryToShow methods detect the
                        // transition.
                        OnboardingData = response.Response.Data;
                    }
                    else
                    {
                        OnboardingData =
                            new UserOnboardingResponse.CommonData {
                                Status = UserOnboardingStatus.LiveMetagamesUnlocked,
                                LevelToUnlockStatus = 0
                            };
                    }
                    
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        /// <summary>
        /// Uses the same fallback as the post-tournament update, but without exception handling.
        /// </summary>
        public async Task UpdateOnboardingStates()
        {
            var response =  await _userService.GetOnboardingAsync();
            if (!response.InternalError.HasValue && response.Response.Data != null)
            {
                // Writing the field before the property makes the setter copy the new data into
                // _prevOnboardingData as well. After this call the previous and current data are
                // the same object, and no First*Appearance flag is true.
                _onboardingData = response.Response.Data;
                OnboardingData = response.Response.Data;
            }
            else
            {
                OnboardingData = new UserOnboardingResponse.CommonData { Status = UserOnboardingStatus.LiveMetagamesUnlocked, LevelToUnlockStatus = 0 };
            }
        }

        /// <summary>
        /// Returns null when the request throws, so callers must handle a null response.
        /// </summary>
        public async Task<BaseResponse> StartOnboarding()
        {
            try
            {
                var response = await _userService.PostOnboardingAsync();
                return response.Response;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Cash box unlock flow for the latest transition. It shows the teaser on first appearance,
        /// then, once CashBoxUnlocked is reached, the onboarding gift.
        /// </summary>
        public async Task TryToShowBonusCashBox()
        {
            try
            {
                if (FirstCashBoxAppearance)
                {
                    HandleBonusCashBox();
                }
                if (_onboardingData.Status >= UserOnboardingStatus.CashBoxUnlocked)
                {
                    // Direct step from TrophyRoyaleUnlocked: stores the onboarding gift, publishes
                    // unlock data, and waits until a subscriber completes IconUnlockTcs. Only then
                    // does it try to show the gift. If nothing was shown, the gift is reset;
                    // otherwise the icon is hidden.
                    if (_prevOnboardingData.Status == UserOnboardingStatus.TrophyRoyaleUnlocked)
                    {
                        var giftType = BonusGiftType.OnboardingCashBoxGift;
                        var types = new[] { giftType };
                        LazySingleton<BonusGiftManager>.Instance.StoreBonusGifts(types);
                        var onboardingCashBoxData = new BonusCashBoxOnboardingData(
                            _onboardingData.LevelToUnlockStatus,
                            false,
                            true,
                            0m,
                            0m,
                            true);
                        OnboardingDataUpdated.Invoke(onboardingCashBoxData);
                        await onboardingCashBoxData.IconUnlockTcs.Task;
                        if ((await LazySingleton<BonusGiftManager>.Instance.TryToShowBonusGiftsAsync(types)).IsNullOrEmpty())
                        {
                            LazySingleton<BonusGiftManager>.Instance.ResetBonusGift(giftType);
                            return;
                        }
                        OnboardingDataUpdated.Invoke(BonusCashBoxOnboardingData.NotAvailableData());
                      return;
                    }
                    // The previous status was below TrophyRoyaleUnlocked, so the teaser stage was
                    // skipped. The gift is shown without the icon unlock animation.
                    if (_prevOnboardingData.Status < UserOnboardingStatus.TrophyRoyaleUnlocked)
                    {
                        var giftType = BonusGiftType.OnboardingCashBoxGift;
                        var types = new[] { giftType };
                        LazySingleton<BonusGiftManager>.Instance.StoreBonusGifts(types);
                        if ((await LazySingleton<BonusGiftManager>.Instance.TryToShowBonusGiftsAsync(types)).IsNullOrEmpty())
                        {
                            LazySingleton<BonusGiftManager>.Instance.ResetBonusGift(giftType);
                            return;
                        }
                        OnboardingDataUpdated.Invoke(BonusCashBoxOnboardingData.NotAvailableData());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        /// <summary>
        /// Staged challenge flow. It shows the teaser when CashBoxUnlocked is first reached, then
        /// reacts once ChallengeUnlocked is reached.
        /// </summary>
        public async Task TryToShowStagedChallenge()
        {
            if (FirstStagedChallengeAppearance)
            {
                await HandleStagedChallenge();
            }
            if (_onboardingData.Status >= UserOnboardingStatus.ChallengeUnlocked)
            {
                // The previous stage was at or before CashBoxUnlocked, so this update unlocks the
                // challenge. A challenge already Revealed is skipped.
                if ((int)_prevOnboardingData.Status <= (int)UserOnboardingStatus.CashBoxUnlocked)
                {
                    StagedChallengeOnboardingData challengeOnboardingData = null;
                    var challengeData = LazySingleton<ChallengesManager>.Instance.StagedChallengeData;
                    if (challengeData != null && challengeData.UserProgressStatus != ChallengeStatus.Revealed)
                    {
                        // The two constructors differ only in the seventh flag. It is true when
                        // coming straight from CashBoxUnlocked, where the teaser icon was showing,
                        // and false when that stage was skipped.
                        if (_prevOnboardingData.Status == UserOnboardingStatus.CashBoxUnlocked)
                        {
                            challengeOnboardingData = new StagedChallengeOnboardingData(true, false, 0, challengeData.EndDate,
                                challengeData.Type, challengeData, true, false);
                        }

                        if (_prevOnboardingData.Status < UserOnboardingStatus.CashBoxUnlocked)
                        {
                            challengeOnboardingData =  new StagedChallengeOnboardingData(true, false, 0, challengeData.EndDate,
                                challengeData.Type, challengeData, false, false);
                        }
                        if(challengeOnboardingData == null) return;
     
                        // Waits for the subscriber to finish the icon unlock before opening the
                        // challenge, then logs the first-unlock analytics event.
                        OnboardingDataUpdated.Invoke(challengeOnboardingData);
                        await challengeOnboardingData.IconUnlockTcs.Task;
                        await LazySingleton<ChallengesManager>.Instance.ShowStagedChallenge();
                        MonoSingleton<Analytics>.Instance.LogEvent("unlocked_first_challenge");
                    }
                }
                else
                {
                    // The challenge was unlocked in an earlier update. Only new progress that
                    // reached Completed triggers the extra-flag data and shows the challenge
                    // again.
                    var challengeData = LazySingleton<ChallengesManager>.Instance.StagedChallengeData;
                    if (challengeData == null || challengeData.UserProgressStatus == ChallengeStatus.Revealed)
                    {
                        return;
                    }
                    if (challengeData.IsNewProgress && challengeData.UserProgressStatus == ChallengeStatus.Completed)
                    {
                        var challengeOnboardingData =  new StagedChallengeOnboardingData(true, false, 0, challengeData.EndDate,
                            challengeData.Type, challengeData, false, false, true);
                        OnboardingDataUpdated.Invoke(challengeOnboardingData);
                        await challengeOnboardingData.IconUnlockTcs.Task;
                        await LazySingleton<ChallengesManager>.Instance.ShowStagedChallenge();
                    }
                }
            }
        }
        
        /// <summary>
        /// Level-up bonus flow. result is true only when this update moved from ChallengeUnlocked
        /// to a later stage, and it is passed to the popup manager.
        /// </summary>
        public async Task TryToShowLevelUpBonus()
        {
            if (IsLevelUpAvailable)
            {
                if (FirstLevelUpAppearance)
                {
                    await HandleBonusLevelUp();
                }
                if (IsLevelUpUnlocked)
                {
                    var result = _prevOnboardingData.Status == UserOnboardingStatus.ChallengeUnlocked &&
                                               _onboardingData.Status > UserOnboardingStatus.ChallengeUnlocked;

                    await LazySingleton<LevelUpBonusManager>.Instance.TryToShowLevelUpBonusPopup(result);
                }
            }
        }
        
        /// <summary>
        /// Quest flow. It shows the teaser when LevelUpUnlocked is first reached, then shows the
        /// quest once QuestUnlocked is reached from LevelUpUnlocked or earlier.
        /// </summary>
        public async Task TryToShowStagedQuest()
        {
            if (IsQuestAvailable)
            {
                if (FirstQuestAppearance)
                {
                    await HandleStagedQuest();
                }
                if (_onboardingData.Status >= UserOnboardingStatus.QuestUnlocked &&
                    _prevOnboardingData.Status <= UserOnboardingStatus.LevelUpUnlocked)
                {
                    // Only the direct step from LevelUpUnlocked refreshes the active quest and
                    // plays the icon unlock. LevelToUnlockStatus is passed as the quest's secLeft
                    // value. Errors are logged.
                    if (_prevOnboardingData.Status == UserOnboardingStatus.LevelUpUnlocked)
                    {
                        try
                        {
                            var res = await LazySingleton<QuestsManager>.Instance.UpdateActiveQuestAsync();
                            if (res)
                            {
                                var secLeft = OnboardingData.LevelToUnlockStatus;
                                var endDate = LazySingleton<QuestsManager>.Instance.ActiveQuestData.EndAt;
                                var questOnboardingData =  new StagedQuestOnboardingData(true, false, secLeft, endDate, 
                                    true);
                                OnboardingDataUpdated.Invoke(questOnboardingData);
                                await questOnboardingData.IconUnlockTcs.Task;  
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        } 
                    }
                    // Runs for every qualifying transition, including skipped stages and a refresh
                    // that failed or returned false.
                    await LazySingleton<QuestsManager>.Instance.TryShowActiveQuest();
                }
            }
        }
        
        /// <summary>
        /// Refreshes the four floating icons one after another, in a fixed order. Each updater
        /// skips the feature whose first appearance is handled by the matching TryToShow method.
        /// </summary>
        public async Task Handle()
        {
             await UpdateBonusCashBoxFloatingIcon();
             await UpdateStagedChallengeFloatingIcon();
             await UpdateStagedLevelUpBonusFloatingIcon();
             await UpdateStagedQuestFloatingIcon();
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. HandleBonusCashBox itself is
        /// synchronous.
        /// </summary>
        public async Task UpdateBonusCashBoxFloatingIcon()
        {
            if (!FirstCashBoxAppearance)
            {
                HandleBonusCashBox();
            }
        }

        public async Task UpdateStagedQuestFloatingIcon()
        {
            if (!FirstQuestAppearance)
            {
                await HandleStagedQuest();
            }
        }

        public async Task UpdateStagedChallengeFloatingIcon()
        {
            if (!FirstStagedChallengeAppearance)
            {
                await HandleStagedChallenge();
            }
        }

        public async Task UpdateStagedLevelUpBonusFloatingIcon()
        {
            if (!FirstLevelUpAppearance)
            {
                await HandleBonusLevelUp();
            }
        }
        
        //Handle CashBox
        private void HandleBonusCashBox()
        {
            // Teaser stage: publishes the smallest and largest reward amounts from the preloaded
            // settings. For example, rewards 5, 20 and 10 give min 5 and max 20; with no settings
            // both stay 0.
            if (_onboardingData.Status == UserOnboardingStatus.TrophyRoyaleUnlocked)
            {
                var rewardValues = StatusDataPreloader
                                                    .PreloadedDataObject?.Select(
                                                        settingsData => settingsData.Reward.Amount)
                                                    .ToList();
                decimal minSum = default;
                decimal maxSum = default;
                if(!rewardValues.IsNullOrEmpty())
                {
                    minSum = rewardValues.Min();
                    maxSum = rewardValues.Max();
                }
                var onboardingCashBoxData = new BonusCashBoxOnboardingData(_onboardingData.LevelToUnlockStatus,
                    true, true, minSum, maxSum);
                OnboardingDataUpdated.Invoke(onboardingCashBoxData);
                return;
            }
            // && binds tighter than ||. Hides the icon below TrophyRoyaleUnlocked, at
            // OnboardingCompleted or later, or when both the previous and current status are
            // already past TrophyRoyaleUnlocked. A fresh move past TrophyRoyaleUnlocked publishes
            // nothing here; TryToShowBonusCashBox handles it.
            if (_onboardingData.Status < UserOnboardingStatus.TrophyRoyaleUnlocked
                || _onboardingData.Status >= UserOnboardingStatus.OnboardingCompleted
                || _onboardingData.Status > UserOnboardingStatus.TrophyRoyaleUnlocked
                && _prevOnboardingData.Status > UserOnboardingStatus.TrophyRoyaleUnlocked)
            {
                var cashBoxData = BonusCashBoxOnboardingData.NotAvailableData();
                OnboardingDataUpdated.Invoke(cashBoxData);
            }
        }
        
        /// <summary>
        /// At CashBoxUnlocked this publishes a locked challenge teaser with a placeholder end date
        /// one day ahead. Its last flag is true when the stage was just reached.
        /// </summary>
        public async Task HandleStagedChallenge()
        {
            if (_onboardingData.Status == UserOnboardingStatus.CashBoxUnlocked)
            {
                var challengeOnboardingData = new StagedChallengeOnboardingData(true, true, _onboardingData.LevelToUnlockStatus,
                    DateTime.UtcNow.AddDays(1), ChallengeType.OnboardingFirst3xTimes, null, false,
                    _prevOnboardingData.Status < UserOnboardingStatus.CashBoxUnlocked);
                OnboardingDataUpdated.Invoke(challengeOnboardingData);
                return;
            }
            if (_onboardingData.Status >= UserOnboardingStatus.ChallengeUnlocked
                && _onboardingData.Status < UserOnboardingStatus.LiveMetagamesUnlocked)
            {
                // Inside the active window the staged challenge is fetched from the server. A
                // missing or Revealed challenge hides the icon.
                var challengeData = await LazySingleton<ChallengesManager>.Instance.GetStagedChallenge();
                if (challengeData == null || challengeData.UserProgressStatus == ChallengeStatus.Revealed)
                {
                    OnboardingDataUpdated.Invoke(StagedChallengeOnboardingData.NotAvailableData());
                    return;
                }

                // A second onboarding challenge that is only Created is not shown. Its id and a
                // requested flag go to Preferences, and the icon is hidden.
                if (challengeData.UserProgressStatus == ChallengeStatus.Created &&
                    challengeData.Type == ChallengeType.OnboardingSecond3xCashTimes)
                {
                    LazySingleton<Preferences>.Instance.SecondStagedChallengeRequested = true;
                    LazySingleton<Preferences>.Instance.SecondStagedChallengeId = challengeData.ChallengeId;
                    OnboardingDataUpdated.Invoke(StagedChallengeOnboardingData.NotAvailableData());
                    return;
                }
                // The locked flag and the level come from the previous data. The icon therefore
                // reflects the state before this update until the unlock flow completes.
                var challengeOnboardingData = new StagedChallengeOnboardingData(true, 
                    _prevOnboardingData.Status == UserOnboardingStatus.CashBoxUnlocked,
                    _prevOnboardingData.LevelToUnlockStatus, challengeData.EndDate,
                    challengeData.Type, challengeData,false, _prevOnboardingData.Status < UserOnboardingStatus.CashBoxUnlocked);
                OnboardingDataUpdated.Invoke(challengeOnboardingData);
            }
            else
            {
                // Statuses below CashBoxUnlocked or after OnboardingCompleted hide the icon.
                // Statuses from LiveMetagamesUnlocked up to OnboardingCompleted that reach this
                // branch publish nothing.
                if ((int)_onboardingData.Status < (int)UserOnboardingStatus.CashBoxUnlocked
                    || _onboardingData.Status > UserOnboardingStatus.OnboardingCompleted)
                {
                    OnboardingDataUpdated.Invoke(StagedChallengeOnboardingData.NotAvailableData());
                }
            }
        }
        
        /// <summary>
        /// Publishes level-up data whose locked flag stays true while the status is below
        /// LevelUpUnlocked. The bonus status refresh is skipped when this update left
        /// ChallengeUnlocked. Outside the window the icon is hidden.
        /// </summary>
        private async Task HandleBonusLevelUp()
        {
            if (IsLevelUpAvailable)
            {
                var result = _prevOnboardingData.Status == UserOnboardingStatus.ChallengeUnlocked &&
                             _onboardingData.Status > UserOnboardingStatus.ChallengeUnlocked;

                var levelUpOnboardingData = new LevelUpBonusOnboardingData(OnboardingData.LevelToUnlockStatus,
                    OnboardingData.Status < UserOnboardingStatus.LevelUpUnlocked, true);
                OnboardingDataUpdated.Invoke(levelUpOnboardingData);
                if (!result)
                {
                   await LazySingleton<LevelUpBonusManager>.Instance.UpdateLevelUpBonusStatus();
                }
            }
            else
            {
                OnboardingDataUpdated.Invoke(LevelUpBonusOnboardingData.NotAvailableData());
            }
        }

        /// <summary>
        /// Quest icon data. At LevelUpUnlocked it publishes a locked teaser ending now; later
        /// stages use the active quest from QuestsManager.
        /// </summary>
        private async Task HandleStagedQuest()
        {
            if (IsQuestAvailable)
            {
                if (_onboardingData.Status == UserOnboardingStatus.LevelUpUnlocked)
                {
                    var questOnboardingData = new StagedQuestOnboardingData(true, true, _onboardingData.LevelToUnlockStatus, 
                        DateTime.UtcNow, false);
                    OnboardingDataUpdated.Invoke(questOnboardingData);
                    return;
                }
                if (_onboardingData.Status > UserOnboardingStatus.LevelUpUnlocked)
                {
                    var result = await LazySingleton<QuestsManager>.Instance.UpdateActiveQuestAsync();
                    if (result)
                    {
                        var activeQuestData = LazySingleton<QuestsManager>.Instance.ActiveQuestData;
                        var progressData = LazySingleton<QuestsManager>.Instance.Progression?.Data;
                        // Progress counts as active when the quest has not expired and any
                        // progress entry is not Revealed. Missing progression data counts as
                        // active.
                        var hasActiveProgress = !activeQuestData.IsExpired &&
                                                (progressData?.QuestUserProgress?.Any(
                                                    p => p.Status != QuestMetagameStatus.Revealed) ?? true);
                        var questOnboardingData = new StagedQuestOnboardingData(hasActiveProgress, 
                            _prevOnboardingData.Status == UserOnboardingStatus.LevelUpUnlocked,
                            _prevOnboardingData.LevelToUnlockStatus, 
                            activeQuestData.EndAt, false);
                        OnboardingDataUpdated.Invoke(questOnboardingData);
                        return;
                    }

                    // Reached when the active quest refresh returns false; the quest icon is
                    // hidden.
                    var stagedQuestOnboardingData = StagedQuestOnboardingData.NotAvailableData();
                    OnboardingDataUpdated.Invoke(stagedQuestOnboardingData);
                }
            }
            else
            {
                var questOnboardingNotAvailableData = StagedQuestOnboardingData.NotAvailableData();
                OnboardingDataUpdated.Invoke(questOnboardingNotAvailableData);
            }
        }

        /// <summary>
        /// Acts only at exactly OnboardingCompleted. It asks the server to unlock live ops, and on
        /// success stores LiveMetagamesUnlocked locally without fetching again. Error responses go
        /// to ErrorHandler, and exceptions are logged.
        /// </summary>
        public async Task CheckPossibleCompletedStatus()
        {
            try
            {
                if (UserOnboardingStatus == UserOnboardingStatus.OnboardingCompleted)
                {
                    var response = await _userService.OnboardingUnlockLiveOpsAsync();
                    if (response.InternalError.HasValue)
                    {
                        ErrorHandler.HandleError(response.InternalError.Value);
                    }
                    else
                    {
                        OnboardingData =
                            new UserOnboardingResponse.CommonData {
                                Status = UserOnboardingStatus.LiveMetagamesUnlocked, LevelToUnlockStatus = 0
                            };
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
