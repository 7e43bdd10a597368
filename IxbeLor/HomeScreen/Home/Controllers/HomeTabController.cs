/*
 * Runs the home tab: it loads tournament templates, turns each into an item view model marked as
 * blocked, pending unlock or VIP-activated, and orders them so playable items come first and
 * locked ones follow by unlock level. It remembers, per user, which templates were locked by
 * level, so that when the level rises the view can play an unlock transition before the item
 * settles. After each content refresh it updates a chain of bonus, deposit, quest, VIP, challenge,
 * onboarding and streak managers in sequence. It then starts a repeating bounce animation or
 * scrolls to the first newly unlocked item. It also routes clicks from tournament items and the
 * trophy floating widget to popups or play flows, with guards against double taps and against
 * reveals while a command runs.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.DeepLinks.Managers;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.HomeScreen.Home.Views;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.Quests.Managers;
using IxbeLor.Streaks.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Controllers;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.Controllers
{
    /// <summary>
    /// Home tab on top of the generic tab controller: LoadTabContent builds the HomeViewIntent from
    /// server templates, and UpdateTabContent wraps the base refresh with the follow-up manager
    /// updates.
    /// </summary>
    public class HomeTabController : HomeScreenTabViewController<HomeTabView, HomeViewIntent>
    {
        /// <summary>
        /// Static hooks let other code ask the live home tab to refresh or prepare a drag. They
        /// start as empty lambdas, so invoking them never hits null even when no tab is subscribed.
        /// </summary>
        public static Action UpdateHomeTabRequestedExternally = () => { };
        public static Action PotentialDragRequestedExternally = () => { };
        /// <summary>
        /// Maps template id to unlock level for templates seen locked for the current user. An
        /// entry moves to the pending map once the user reaches exactly that level.
        /// </summary>
        private Dictionary<string, int> _blockedTournaments = new();
        /// <summary>
        /// Maps template id to unlock level for templates that just became reachable and whose
        /// unlock transition the view has not yet reported as done through OnPendingUnblocked.
        /// </summary>
        private Dictionary<string, int> _pendingUnblockTournaments = new();
        /// <summary>
        /// Ids of VIP templates shown as VIP-activated, removed again when the view reports them
        /// through OnVipUnblocked; being a set, repeated loads add no duplicates.
        /// </summary>
        private HashSet<string> _pendingVipUnblockTournaments = new ();
        /// <summary>
        /// The user the two maps above belong to; a different user id at load time resets both
        /// maps, so one account's lock history is not applied to another.
        /// </summary>
        private string _userIdForBlockedTracking;

        /// <summary>
        /// Idle pause between rounds of the bounce animation on visible tournament items.
        /// </summary>
        private const int DelayBetweenBounceAnimMS = 5000;
        private const int MaxTimeForUpdateTabContentMS = 5000;

        /// <summary>
        /// Non-null only while a bounce loop runs: StartTimerForBounceAnim refuses to start a
        /// second loop, and scrolling or a reload cancels the current one.
        /// </summary>
        private CancellationTokenSource _bounceAnimCancellationSource;
        /// <summary>
        /// Held true for two seconds after a tournament click, so rapid repeated taps do not start
        /// several play or info flows.
        /// </summary>
        private bool _isPlayTournamentFlowStarted;
        /// <summary>
        /// Last VIP status reported by VipManager, read at load time to mark VIP templates as
        /// activated.
        /// </summary>
        private bool _isVipActivated;
        /// <summary>
        /// Set by a load that found at least one pending-unlock item and cleared only after the
        /// scroll-down animation succeeds, so a failed scroll is retried on the next refresh.
        /// </summary>
        private bool _tournamentPendingUnblock;
        /// <summary>
        /// Position of the first item of the locked or pending block, which is the scroll-down
        /// target.
        /// </summary>
        private int _tournamentPendingUnblockIndex;
        /// <summary>
        /// True between a command's start and finish notifications; it is one flag rather than a
        /// count, so it always reflects the latest notification.
        /// </summary>
        private bool _isAnyCommandInProgress;

        /// <summary>
        /// Every handler added here has a matching removal in UnsubscribeFromEvents, so a new
        /// subscription needs its counterpart there to avoid duplicate calls after the tab is
        /// re-shown.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            UpdateHomeTabRequestedExternally += OnUpdateHomeTabRequestedExternally;
            PotentialDragRequestedExternally += OnPotentialDragRequestedExternally;

            View.OnScrollBegin += OnScrollBegin;
            View.OnScrollEnd += OnScrollEnd;
            View.TrophyFloatingLockedStateClicked += OnTrophyFloatingLockedStateClicked;
            View.TrophyFloatingActiveStateClicked += OnTrophyFloatingActiveStateClicked;
            View.TrophyFloatingInactiveStateClicked += OnTrophyFloatingInactiveStateClicked;
            View.TrophyFloatingTimerEnded += OnTrophyFloatingTimerEnded;

            LazySingleton<CommandManager>.Instance.OnStartExecuteCommand += OnStartExecuteCommand;
            LazySingleton<CommandManager>.Instance.OnFinishExecuteCommand += OnFinishExecuteCommand;

            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent += OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent += OnRewardedOnAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent += OnRewardedAdLoadFailedEvent;
            LazySingleton<ChallengesManager>.Instance.OnChallengesTournamentTemplatePlay += OnChallengesTournamentTemplatePlay;
            VipManager.OnVipStatusActivated += OnVipStatusActivated;
            TournamentsManager.OnTournamentJoined += OnTournamentJoined;
            LazySingleton<TrophyRoyaleManager>.Instance.OnTrophyRoyaleBoosterActivated += OnTrophyRoyaleBoosterActivated;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            UpdateHomeTabRequestedExternally -= OnUpdateHomeTabRequestedExternally;
            PotentialDragRequestedExternally -= OnPotentialDragRequestedExternally;

            View.OnScrollBegin -= OnScrollBegin;
            View.OnScrollEnd -= OnScrollEnd;
            View.TrophyFloatingLockedStateClicked -= OnTrophyFloatingLockedStateClicked;
            View.TrophyFloatingActiveStateClicked -= OnTrophyFloatingActiveStateClicked;
            View.TrophyFloatingInactiveStateClicked -= OnTrophyFloatingInactiveStateClicked;
            View.TrophyFloatingTimerEnded -= OnTrophyFloatingTimerEnded;

            LazySingleton<CommandManager>.Instance.OnStartExecuteCommand -= OnStartExecuteCommand;
            LazySingleton<CommandManager>.Instance.OnFinishExecuteCommand -= OnFinishExecuteCommand;

            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent -= OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent -= OnRewardedOnAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent -= OnRewardedAdLoadFailedEvent;
            LazySingleton<ChallengesManager>.Instance.OnChallengesTournamentTemplatePlay -= OnChallengesTournamentTemplatePlay;
            VipManager.OnVipStatusActivated -= OnVipStatusActivated;
            TournamentsManager.OnTournamentJoined -= OnTournamentJoined;
            LazySingleton<TrophyRoyaleManager>.Instance.OnTrophyRoyaleBoosterActivated -= OnTrophyRoyaleBoosterActivated;
        }

        /// <summary>
        /// Left empty, so a login info update triggers no home-specific work.
        /// </summary>
        protected override void OnInfoUpdatedOnLogin()
        {
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            // Stops any running scroll so the view does not keep animating content while it
            // unloads.
            View.StopScroll();
        }

        private void OnUpdateHomeTabRequestedExternally()
        {
            // Not awaited: the external caller continues at once, and the refresh runs on its own.
            UpdateTabContent().FireAndForget("OnUpdateHomeTabRequestedExternally");
        }

        protected override async Task<HomeViewIntent> LoadTabContent(bool isStartupFlow)
        {
            // Stops the bounce loop before the items it animates are replaced; the loop's finally
            // block clears the source so a later refresh can start a new one.
            _bounceAnimCancellationSource?.Cancel();

            ServerResponseMessage<TournamentTemplatesResponse>
                tournamentTemplatesResponse =
                    await LazySingleton<TournamentsManager>.Instance.GetTournamentsAsync(isStartupFlow);

            // Server errors become a LoadTabException tagged "home"; a response without data gets
            // a generic humanized error instead.
            if (tournamentTemplatesResponse.InternalError.HasValue)
            {
                throw new LoadTabException(tournamentTemplatesResponse.InternalError.Value, "home");
            }

            if (tournamentTemplatesResponse.Response.Data == null)
            {
                throw new LoadTabException(ErrorCodeHelper.GetHumanizedInternalError(-1), "home");
            }

            // Switching accounts discards the lock-tracking maps before any template is checked,
            // so CheckPendingState below starts from a clean state for the new user.
            if (this._userIdForBlockedTracking != LazySingleton<UserManager>.Instance.UserData.UserId)
            {
                this._userIdForBlockedTracking = LazySingleton<UserManager>.Instance.UserData.UserId;
                _blockedTournaments = new Dictionary<string, int>();
                _pendingUnblockTournaments = new Dictionary<string, int>();
            }

            HomeViewIntent homeViewIntent =
                new HomeViewIntent();
            var tournamentModels = new List<TournamentItemViewModel>();
            var bottomList = new List<TournamentItemViewModel>();

            foreach (TournamentTemplate @template in
                     tournamentTemplatesResponse.Response.Data.Templates)
            {
                // The prize currency is taken from the first inner reward of the first reward
                // tier, so every template must have at least one reward with at least one inner
                // reward, or the indexing throws.
                var prizePoolCurrencyType = @template.Rewards[0].InnerRewards[0].RewardType;
                // Sums only the amounts in the prize currency across all tiers: tiers {coins 100,
                // gems 5} and {coins 50} give currency coins and prizePrice 150, with the gems
                // ignored.
                var prizePrice = @template.Rewards.Sum(tournamentTemplateReward => tournamentTemplateReward.InnerRewards
                    .Where(reward => reward.RewardType == prizePoolCurrencyType)
                    .Sum(innerReward => innerReward.Amount));
                // A missing unlock level counts as 0, which a level of 0 or more never falls
                // below, so such templates are never blocked.
                var levelUnlock = @template.LevelUnlock ?? 0;

                var isBlocked = LazySingleton<ProgressionManager>.Instance.UserProgression.Level < levelUnlock;
                // Besides returning the flag, CheckPendingState updates the blocked and pending
                // maps, so it has to run for every template on every load.
                var isPending = CheckPendingState(@template.TemplateId, isBlocked, levelUnlock);
                var isVip = @template.IsVip;
                // VIP-activated needs both the tab's last VIP status and the template's own VIP
                // flag.
                var isVipStatusActivated = _isVipActivated && @template.IsVip;
                // With no stored booster, DateTime.MinValue is passed as the end date.
                var trBoosterEndDate = LazySingleton<Preferences>.Instance.TrophyRoyaleBooster?.EndAt ?? DateTime.MinValue;
                var viewModel = new TournamentItemViewModel(@template,
                    isBlocked, isPending, isVipStatusActivated, levelUnlock, prizePrice, prizePoolCurrencyType, isVip, trBoosterEndDate,
                    this.OnTournamentPlayClicked, this.OnTournamentInfoClicked, OnReplayInfoClicked, OnPendingUnblocked, OnVipUnblocked, OnTrBoosterClicked);

                // Only ever set to true here; it is reset in ShowScrollDownAnimation after the
                // scroll completes.
                if (isPending)
                {
                    _tournamentPendingUnblock = true;
                }

                // Blocked and pending items go to a separate list that is appended after the
                // playable ones.
                if (isBlocked || isPending)
                {
                    bottomList.Add(viewModel);
                }
                else
                {
                    tournamentModels.Add(viewModel);
                }

                if (isVipStatusActivated)
                {
                    _pendingVipUnblockTournaments.Add(@template.TemplateId);
                }
            }

            // OrderBy is stable, so items with equal unlock levels keep server order. Playable [A,
            // B] with bottom [C lvl 7, D lvl 5] gives [A, B, D, C].
            bottomList = bottomList.OrderBy(m => m.LevelToUnlock).ToList();
            tournamentModels.AddRange(bottomList);
            homeViewIntent.TournamentModels = tournamentModels;

            // Equals the playable count: in the example above 4 - 2 = 2, which is the index of D,
            // the first item of the bottom block.
            _tournamentPendingUnblockIndex = tournamentModels.Count - bottomList.Count;

            // Removing before adding keeps exactly one subscription to the progression event
            // however many times the tab loads.
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated -= OnUserProgressionUpdated;
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated += OnUserProgressionUpdated;

            return homeViewIntent;
        }

        /// <summary>
        /// The daily bonus status is refreshed before the base refresh. Every later manager update
        /// is awaited strictly in order, so a slow call delays all the following ones and an
        /// exception stops the rest. The starter pack floating is the one step not awaited.
        /// </summary>
        protected override async Task<bool> UpdateTabContent()
        {
            await LazySingleton<DailyBonusManager>.Instance.UpdateDailyBonusStatus();

            var isViewReloaded = await base.UpdateTabContent();

            await LazySingleton<DepositPackageManager>.Instance.TryToShowHomeTabAfterStoreFlow();
            LazySingleton<DepositPackageManager>.Instance.TryToShowStarterPackFloating().FireAndForget("no name");
            await LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus(false);
            await LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.UpdateData();
            await LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.UpdateData();
            await LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.UpdateData();
            await LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.UpdateData();
            await LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.UpdateData();
            await LazySingleton<QuestsManager>.Instance.UpdateActiveQuestAsync();
            await LazySingleton<QuestsManager>.Instance.CheckProgressionForRewards();
            await LazySingleton<VipManager>.Instance.UpdateProgression(() => IsVisibleOnScreen);
            await LazySingleton<ChallengesManager>.Instance.UpdateDynamicChallenges();
            await LazySingleton<EmailRewardManager>.Instance.CheckSavedReward();
            await LazySingleton<InviteFriendsManager>.Instance.TryToShowCongratsPopup("home");
            await LazySingleton<LevelUpBonusManager>.Instance.UpdateLevelUpBonusStatus();
            // Onboarding states are updated and handled only while the user is not inside a
            // tournament.
            if (!LazySingleton<TournamentsManager>.Instance.IsUserInsideTournament)
            {
                await LazySingleton<UserOnboardingManager>.Instance.UpdateOnboardingStates();
                await LazySingleton<UserOnboardingManager>.Instance.Handle();
            }

            await LazySingleton<StreaksManager>.Instance.UpdateStreaksStatus();

            // The bounce loop restarts only when the view was not rebuilt; StartTimerForBounceAnim
            // also does nothing if a loop is already running.
            if (!isViewReloaded)
            {
                StartTimerForBounceAnim();
            }

            if (_tournamentPendingUnblock)
            {
                ShowScrollDownAnimation();
            }

            return isViewReloaded;
        }

        /// <summary>
        /// Acts only on a level-up that actually updated progression. A blocked template whose
        /// unlock level equals the new level moves to pending and the view is told to start its
        /// unlock (true). One whose unlock level is already below the new level, because several
        /// levels were skipped, is dropped without any animation. Pending entries below the new
        /// level are then finished (false) and removed. Example: blocked {X:5, Y:3} at new level 5
        /// moves X to pending and drops Y silently, while X stays pending because 5 is not below 5.
        /// </summary>
        private void OnUserProgressionUpdated(bool updated, bool levelUp,
            UserProgressionResponse.UserProgression progression, bool isUserProgressionWasCached)
        {
            if (updated && levelUp)
            {
                // Removals are collected first because removing from a Dictionary while
                // enumerating it throws.
                List<string> toRemove = new List<string>();
                foreach (var blockedTournament in this._blockedTournaments)
                {
                    if (blockedTournament.Value == progression.Level)
                    {
                        toRemove.Add(blockedTournament.Key);
                        this._pendingUnblockTournaments[blockedTournament.Key] = blockedTournament.Value;
                        View.NotifyPendingUnlock(blockedTournament.Key, true);
                    }
                    else if (blockedTournament.Value < progression.Level)
                    {
                        toRemove.Add(blockedTournament.Key);
                    }
                }

                foreach (var templateId in toRemove)
                {
                    this._blockedTournaments.Remove(templateId);
                }

                toRemove = new List<string>();
                foreach (var pendingTournament in this._pendingUnblockTournaments)
                {
                    if (pendingTournament.Value < progression.Level)
                    {
                        toRemove.Add(pendingTournament.Key);
                        View.NotifyPendingUnlock(pendingTournament.Key, false);
                    }
                }

                foreach (var templateId in toRemove)
                {
                    this._pendingUnblockTournaments.Remove(templateId);
                }
            }
        }

        private void OnTournamentJoined(Tournament tournament, GameplayUserData gameplayData, BestScore bestScore,
            List<BonusGiftDto> gifts, bool isPlayAgain)
        {
            // Only the template id is passed on, so the view can update the item that was joined.
            View.NotifyTournamentJoined(tournament.Settings.TemplateId);
        }

        private void OnTrophyRoyaleBoosterActivated(DateTime endDate)
        {
            View.NotifyTrophyRoyaleActivated(endDate);
        }

        /// <summary>
        /// Called by a tournament item once its unlock transition is shown; an id already gone only
        /// logs a warning and changes nothing.
        /// </summary>
        private void OnPendingUnblocked(string templateId)
        {
            bool removed = this._pendingUnblockTournaments.Remove(templateId);
            if (!removed)
            {
                Debug.LogWarning("Trying to remove non existing key " + templateId + " for pending unblock");
            }
        }

        private void OnVipUnblocked(string templateId)
        {
            _pendingVipUnblockTournaments.Remove(templateId);
        }

        private void OnTournamentPlayClicked(string tournamentTemplateId)
        {
            OnTournamentClicked(tournamentTemplateId, true);
        }

        private void OnTournamentInfoClicked(string tournamentTemplateId)
        {
            OnTournamentClicked(tournamentTemplateId, false);
        }

        /// <summary>
        /// A two-second flag keeps out re-entry from any click source. Play starts the tournament
        /// at once, with UpdateTabContent as its refresh callback, while info opens the popup. The
        /// guard lifts after a fixed delay whatever the flow is doing by then.
        /// </summary>
        private async void OnTournamentClicked(string tournamentTemplateId, bool isNeedToPlayImmediately)
        {
            if (_isPlayTournamentFlowStarted)
            {
                return;
            }

            this._isPlayTournamentFlowStarted = true;
            if (isNeedToPlayImmediately)
            {
                LazySingleton<TournamentsManager>.Instance.PlayTournament(tournamentTemplateId, true, UpdateTabContent);
            }
            else
            {
                this.ShowPlayTournamentInfo(tournamentTemplateId);
            }

            await Task.Delay(2000);
            this._isPlayTournamentFlowStarted = false;
        }

        /// <summary>
        /// Shows the booster tooltip anchored at the given position and waits for it to close; its
        /// bool result is not used.
        /// </summary>
        private async Task OnTrBoosterClicked(DateTime endDate, Vector3 position)
        {
            await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<TrophyRoyaleBoosterTooltipPopupController, bool>(
                new TrophyRoyaleBoosterTooltipControllerIntent()
                {
                    TimerEndDate = endDate,
                    BoosterIconTransform = position,
                });
        }

        /// <summary>
        /// An unknown template id returns silently. A missing end date falls back to the current
        /// UTC time, and the replay starts only when the popup answers true.
        /// </summary>
        private async void OnReplayInfoClicked(string tournamentTemplateId)
        {
            TournamentTemplate? tournamentTemplate =
                LazySingleton<TournamentsManager>.Instance.GetTemplateById(tournamentTemplateId);
            if (tournamentTemplate == null)
            {
                return;
            }

            bool answer = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<TournamentReplayInfoPopupController,
                bool>(new TournamentReplayInfoPopupControllerIntent()
            {
                TimerEndDate = tournamentTemplate.EndDate ?? DateTime.UtcNow,
                TournamentName = tournamentTemplate.Name,
                IsTimerNeeded = tournamentTemplate.DisplayTimer
            });

            if (answer)
            {
                LazySingleton<TournamentsManager>.Instance.PlayTournament(tournamentTemplate, false, UpdateTabContent,
                    isReplayGame: true);
            }
        }

        /// <summary>
        /// The popup's Play button starts the tournament with the template captured here, passing
        /// UpdateTabContent to refresh the tab afterwards.
        /// </summary>
        private void ShowPlayTournamentInfo(string tournamentTemplateId)
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            TournamentTemplate? tournamentTemplate =
                LazySingleton<TournamentsManager>.Instance.GetTemplateById(tournamentTemplateId);
            if (tournamentTemplate == null)
            {
                return;
            }

            PopupNavManager.Instance.ShowPopup<TournamentPlayInfoPopupController>(
                new TournamentPlayInfoPopupIntent
                {
                    TournamentTemplate = tournamentTemplate,
                    PlayClicked = () =>
                    {
                        LazySingleton<TournamentsManager>.Instance.PlayTournament(tournamentTemplate, false,
                            UpdateTabContent);
                    }
                });
        }

        /// <summary>
        /// Three cases. A blocked template is recorded with its unlock level. A template that was
        /// recorded as blocked but no longer is moves to pending and returns true. Otherwise it is
        /// pending only if it is already in the pending map, for example because
        /// OnUserProgressionUpdated moved it there. Example: a template with unlock 10 is seen at
        /// level 9 and recorded; at level 10 the next load returns true.
        /// </summary>
        private bool CheckPendingState(string templateId, bool isBlocked, int levelToUnlock)
        {
            var isPending = false;
            if (isBlocked)
            {
                this._blockedTournaments[templateId] = levelToUnlock;
            }
            else
            {
                if (this._blockedTournaments.ContainsKey(templateId))
                {
                    this._blockedTournaments.Remove(templateId);
                    this._pendingUnblockTournaments[templateId] = levelToUnlock;
                    isPending = true;
                }

                if (!isPending)
                {
                    isPending = this._pendingUnblockTournaments.ContainsKey(templateId);
                }
            }

            return isPending;
        }

        /// <summary>
        /// The user scrolling stops the bounce animation so items do not bounce under the finger.
        /// </summary>
        private void OnScrollBegin()
        {
            _bounceAnimCancellationSource?.Cancel();
        }

        private void OnScrollEnd()
        {
            // When scrolling ends, the idle bounce timer starts again.
            StartTimerForBounceAnim();
        }

        /// <summary>
        /// Forwards the external request so the view can set up a potential drag.
        /// </summary>
        private void OnPotentialDragRequestedExternally()
        {
            View.OnInitializePotentialDrag();
        }

        /// <summary>
        /// Starts at most one bounce loop at a time. Its token is linked to the app-close token, so
        /// either a scroll, a reload or the app closing ends it. Cancellation is only logged, while
        /// other errors are logged and rethrown, and the finally block always clears the source so
        /// a new loop can start.
        /// </summary>
        private async void StartTimerForBounceAnim()
        {
            if (_bounceAnimCancellationSource != null)
            {
                return;
            }

            _bounceAnimCancellationSource = new CancellationTokenSource();
            CancellationToken cancellationToken = CancellationTokenSource
                .CreateLinkedTokenSource(_bounceAnimCancellationSource.Token, GameServiceManager.Instance.AppCloseCT)
                .Token;

            try
            {
                await ShowBounceTournamentAfterWaiting(cancellationToken);
            }
            catch (OperationCanceledException ex)
            {
                Debug.Log(ex);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                throw;
            }
            finally
            {
                _bounceAnimCancellationSource?.Dispose();
                _bounceAnimCancellationSource = null;
            }
        }

        /// <summary>
        /// Repeats a 5000 ms wait followed by bouncing the visible items until cancelled. The
        /// token-aware delay throws on cancellation, and the final check makes an exit at the loop
        /// condition also end as a cancellation.
        /// </summary>
        private async Task ShowBounceTournamentAfterWaiting(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(DelayBetweenBounceAnimMS, cancellationToken);
                await View.ShowBounceAnimationsForVisibleTournaments(cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private async void ShowScrollDownAnimation()
        {
            try
            {
                // Scrolls to the first locked or pending item, so newly unlockable tournaments
                // come into view.
                await this.View.ScrollContentDown(_tournamentPendingUnblockIndex);
                _tournamentPendingUnblock = false;
            }
            catch (Exception e)
            {
                Debug.LogError("Error while showing scroll down animation " + e.Message);
            }
        }

        /// <summary>
        /// Tapping the locked widget state shows the trophy inactive state for the required level
        /// without waiting for it.
        /// </summary>
        private void OnTrophyFloatingLockedStateClicked(int lockedUntilLevel, DateTime endDate)
        {
            LazySingleton<TrophyRoyaleManager>.Instance.ShowTrophyInactiveState(endDate, lockedUntilLevel,
                false, true).FireAndForget("no name");
        }

        /// <summary>
        /// Plays the click sound and opens the pending popup with the widget's end date and VIP
        /// flag.
        /// </summary>
        private void OnTrophyFloatingActiveStateClicked(DateTime endDate, bool isVip)
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<TrophyRoyaleManager>.Instance.ShowPendingPopupController(endDate, isVip).FireAndForget("no name");
        }

        /// <summary>
        /// The input blocker stays on while the status is fetched and is turned off on every path
        /// before a popup or error shows. On a server error the handler gets a retry callback that
        /// re-runs this whole method. The popup opens only when the response has data, and it takes
        /// its rewards and VIP flag from the server response, not from the widget.
        /// </summary>
        private async void OnTrophyFloatingInactiveStateClicked(DateTime endDate, bool isVip)
        {
            try
            {
                ScreenInputBlocker.Instance.SetActive(true);
                var response = await LazySingleton<TrophyRoyaleManager>.Instance.GetTrophyRoyaleStatus(false);
                if (response.InternalError != null)
                {
                    ScreenInputBlocker.Instance.SetActive(false);
                    ErrorHandler.HandleError(response.InternalError.Value, () =>
                    {
                        OnTrophyFloatingInactiveStateClicked(endDate, isVip);
                    }, null, "home");
                    return;
                }

                ScreenInputBlocker.Instance.SetActive(false);
                if (response.Response.Data != null)
                {
                    MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
                    PopupNavManager.Instance.ShowPopup<TrophyRoyaleInactivePopupController>(
                        new TrophyRoyaleInactiveControllerIntent()
                        {
                            IsLocked = false,
                            TimerEndDate = endDate,
                            Rewards = response.Response.Data.Rewards,
                            IsVip = response.Response.Data.IsVip,
                        });
                }
            }
            catch (Exception e)
            {
                ScreenInputBlocker.Instance.SetActive(false);
                Debug.LogError("Exception on opening trophy royale inactive state " + e.Message);
            }
        }

        private void OnTrophyFloatingTimerEnded(bool isNeedToReveal, bool isVip)
        {
            // A reveal that arrives while a command is running is skipped, not queued.
            if (!_isAnyCommandInProgress)
            {
                LazySingleton<TrophyRoyaleManager>.Instance.TryToReveal(isNeedToReveal, isVip);
            }
        }

        private void OnStartExecuteCommand(CommandType commandType)
        {
            _isAnyCommandInProgress = true;
        }

        private void OnFinishExecuteCommand(CommandType commandType)
        {
            _isAnyCommandInProgress = false;
        }

        /// <summary>
        /// Rewarded-ad callbacks are handed to the tournaments manager together with
        /// UpdateTabContent, so the tab can refresh after the ad outcome.
        /// </summary>
        private void OnRewardedAdFailedToDisplayEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo,
            MaxSdkBase.AdInfo adInfo)
        {
            LazySingleton<TournamentsManager>.Instance.OnRewardedAdFailedToDisplayEvent(adUnitId, errorInfo, adInfo,
                UpdateTabContent);
        }

        private void OnRewardedOnAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward,
            MaxSdkBase.AdInfo adInfo)
        {
            LazySingleton<TournamentsManager>.Instance.OnRewardedOnAdReceivedRewardEvent(adUnitId, reward, adInfo,
                UpdateTabContent);
        }

        private void OnRewardedAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
        {
            LazySingleton<TournamentsManager>.Instance.OnRewardedAdLoadFailedEvent(adUnitId, errorInfo);
        }

        private void OnChallengesTournamentTemplatePlay(string tournamentTemplateId)
        {
            // A play request from challenges opens the info popup rather than playing immediately,
            // under the same double-tap guard.
            OnTournamentClicked(tournamentTemplateId, false);
        }
        
        private void OnVipStatusActivated(bool isVip)
        {
            // Only stored here: already loaded items keep their VIP state until the next
            // LoadTabContent reads this flag.
            _isVipActivated = isVip;
        }
    }
}
