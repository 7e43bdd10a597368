/*
 * Runs the follow-up steps after a leaderboard result closes: refreshing wallet, progression,
 * quests, challenges, VIP, trophy royale and level-up bonus state, then offering popups one after
 * another. Two flags choose the path: whether a reward was claimed and whether this follows a
 * tournament. Onboarding completion and bonus-gift availability are read once at the start, and
 * the branches use those snapshots. Two local functions store trophy royale and level-up bonus
 * data in locals that later popups read. The post-command action is invoked last, after every
 * awaited step finishes.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Managers;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.InviteFriends.Managers;
using IxbeLor.LevelUpBonus.Communication;
using IxbeLor.LevelUpBonus.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.Quests.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using IxbeLor.VIP.Managers;

namespace IxbeLor.Leaderboard.Commands
{
    public class PostLeaderboardCommand : ICommand
    {
        /// <summary>
        /// Value passed to each FireWithScreenBlocker call in this command.
        /// </summary>
        private const int HideScreenTimeOutMils = 1500;

        private readonly bool _isPostTournament;
        private readonly bool _isCashTournament;
        private readonly bool _isRewardClaimed;
        private readonly string _templateId;
        private readonly int? _trophyRoyalePoints;
        private readonly Action _postCommandAction;
        private readonly Func<Task> _rateUsCheckTask;

        private readonly bool _isUserAWinner;

        public CommandType CommandType => CommandType.PostLeaderboard;

        /// <summary>
        /// rateUsCheckTask is invoked without a null check when isRewardClaimed is true, so it must
        /// be non-null in that case; postCommandAction may be null.
        /// </summary>
        public PostLeaderboardCommand(bool isPostTournament, bool isCashTournament, bool isRewardClaimed, bool isUserAWinner, string templateId, int? trophyRoyalePoints, Func<Task> rateUsCheckTask, Action postCommandAction)
        {
            _isPostTournament = isPostTournament;
            _isCashTournament = isCashTournament;
            _isRewardClaimed = isRewardClaimed;
            _templateId = templateId;
            _trophyRoyalePoints = trophyRoyalePoints;
            _postCommandAction = postCommandAction;
            _isUserAWinner = isUserAWinner;
            _rateUsCheckTask = rateUsCheckTask;
        }

        public async Task ExecuteAsync()
        {
            // Filled by the local functions below during the parallel updates and read later by
            // ShowTrophyRoyalStatus and TryToShowLevelUpBonusPopup.
            TrophyRoyaleStatusResponse.CommonData trophyRoyalData = null;
            LevelUpBonusResponse.LevelUpBonusData levelUpBonusData = null;

            async Task ShowTrophyRoyalWinPointsAsync()
            {
                trophyRoyalData = await LazySingleton<TrophyRoyaleManager>.Instance.ShowTrophyRoyalWinPoints(_trophyRoyalePoints).FireWithScreenBlocker(HideScreenTimeOutMils);
            }

            async Task UpdateLevelUpBonusStatusAsync()
            {
                levelUpBonusData = await LazySingleton<LevelUpBonusManager>.Instance.UpdateLevelUpBonusStatus();
            }

            // Read before UpdateUserWallet runs, so the running-low deposit check sees the balance
            // from before this flow; for example 3.50 cash plus 1.25 bonus cash gives 4.75.
            decimal userCash =
                LazySingleton<UserWalletManager>.Instance.GetPrevUserWallet(CurrencyType.Cash) +
                LazySingleton<UserWalletManager>.Instance.GetPrevUserWallet(CurrencyType.BonusCash);
            bool isBonusGiftsAvailable = LazySingleton<BonusGiftManager>.Instance.IsAvailableStoredGifts;
            // Snapshot used by the branches below; IsLevelUpAvailable, by contrast, is read live
            // later.
            bool isOnboardingCompleted = LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted;

            if (_isRewardClaimed)
            {
                // The events source is "results" when this is not a post-tournament flow and
                // "home" when it is; the rate-us check runs only after the wallet and bonus gifts.
                await LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(isNeedCurrencyAnimation: true, sourceForEvents: !_isPostTournament ? "results" : "home").FireWithScreenBlocker(HideScreenTimeOutMils);
                await LazySingleton<BonusGiftManager>.Instance.TryToShowBonusGiftsAsync(fromLocalStoredData: true).FireWithScreenBlocker(HideScreenTimeOutMils);
                await _rateUsCheckTask();
            }
            else if (_isPostTournament)
            {
                // A post-tournament flow with no claimed reward still shows locally stored bonus
                // gifts.
                await LazySingleton<BonusGiftManager>.Instance.TryToShowBonusGiftsAsync(fromLocalStoredData: true).FireWithScreenBlocker(HideScreenTimeOutMils);
            }

            if (_isPostTournament)
            {
                await LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(isNeedCurrencyAnimation: false, sourceForeEvents: "home").FireWithScreenBlocker(HideScreenTimeOutMils);

                await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false).FireWithScreenBlocker(HideScreenTimeOutMils);
                
                await LazySingleton<UserOnboardingManager>.Instance.PostTournamentAsync();
                await LazySingleton<UserOnboardingManager>.Instance.TryToShowBonusCashBox().FireWithScreenBlocker(HideScreenTimeOutMils);

                // Both branches check quest rewards; only an incomplete onboarding then tries the
                // staged quest.
                if (!isOnboardingCompleted)
                {
                    await LazySingleton<QuestsManager>.Instance.CheckProgressionForRewards().FireWithScreenBlocker(HideScreenTimeOutMils);
                    await LazySingleton<UserOnboardingManager>.Instance.TryToShowStagedQuest();
                }
                else
                {
                    await LazySingleton<QuestsManager>.Instance.CheckProgressionForRewards().FireWithScreenBlocker(HideScreenTimeOutMils);
                }
                
                // Second progression refresh and reward check, made after the onboarding and quest
                // steps above.
                await LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(isNeedCurrencyAnimation: false, sourceForeEvents: "home").FireWithScreenBlocker(HideScreenTimeOutMils);

                await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(false).FireWithScreenBlocker(HideScreenTimeOutMils);
                
                // Enabled before the parallel updates, which include UpdateDynamicChallenges.
                LazySingleton<ChallengesManager>.Instance.SetUpdateFloatingUiEnabled(true);
                
                if (isOnboardingCompleted)
                {
                    // These run concurrently; the local functions store their results in
                    // trophyRoyalData and levelUpBonusData.
                    await Task.WhenAll(
                            LazySingleton<VipManager>.Instance.UpdateProgression(null),
                            ShowTrophyRoyalWinPointsAsync(),
                            UpdateLevelUpBonusStatusAsync(),
                            LazySingleton<ChallengesManager>.Instance.UpdateDynamicChallenges());
                }
                else
                {
                    // During onboarding the staged floating icons are updated together with VIP
                    // and trophy royale first, and the level-up bonus and dynamic challenge
                    // updates start only after that batch completes.
                    await Task.WhenAll(LazySingleton<VipManager>.Instance.UpdateProgression(null),
                        ShowTrophyRoyalWinPointsAsync(),
                        LazySingleton<UserOnboardingManager>.Instance.UpdateStagedLevelUpBonusFloatingIcon(),
                        LazySingleton<UserOnboardingManager>.Instance.UpdateStagedChallengeFloatingIcon());

                    await Task.WhenAll(
                        UpdateLevelUpBonusStatusAsync(),
                        LazySingleton<ChallengesManager>.Instance.UpdateDynamicChallenges());
                }
            }

            // Runs for either flag; when onboarding is incomplete the staged challenge is offered
            // before the dynamic challenge for _templateId.
            if (_isPostTournament || _isRewardClaimed)
            {
                if (!isOnboardingCompleted)
                {
                    await LazySingleton<UserOnboardingManager>.Instance.TryToShowStagedChallenge().FireWithScreenBlocker(HideScreenTimeOutMils);
                }
                
                await LazySingleton<ChallengesManager>.Instance.TryToShowPostTournamentDynamicChallenge(_templateId).FireWithScreenBlocker(HideScreenTimeOutMils);
            }

            if (_isPostTournament)
            {
                if (!isOnboardingCompleted)
                {
                    // Onboarding users get the staged level-up bonus; otherwise the regular popup
                    // is offered only when IsLevelUpAvailable is false, using the data fetched
                    // earlier.
                    await LazySingleton<UserOnboardingManager>.Instance.TryToShowLevelUpBonus();
                }
                else if (!LazySingleton<UserOnboardingManager>.Instance.IsLevelUpAvailable)
                {
                    await LazySingleton<LevelUpBonusManager>.Instance.TryToShowLevelUpBonusPopup(data: levelUpBonusData).FireWithScreenBlocker(HideScreenTimeOutMils);
                }
                
                await LazySingleton<VipManager>.Instance.TryToShowVipActivatingAsync();
                
                //we want to show tr status display after we close tr completed screen
                await LazySingleton<TrophyRoyaleManager>.Instance.ShowTrophyRoyalStatus(trophyRoyalData);
                // Booster is offered only after the status display has been awaited.
                await LazySingleton<TrophyRoyaleManager>.Instance.TryToShowTrophyRoyaleBooster().FireWithScreenBlocker(HideScreenTimeOutMils);

                await LazySingleton<DepositPackageManager>.Instance.TryToShowScreenTakeoverOffer().FireWithScreenBlocker(HideScreenTimeOutMils);
                // Uses the pre-flow userCash and bonus-gift snapshot, not values updated by the
                // steps above.
                await LazySingleton<DepositPackageManager>.Instance.TryToShowRunningLowDeposit(_isCashTournament, isBonusGiftsAvailable, userCash).FireWithScreenBlocker(HideScreenTimeOutMils);
                await LazySingleton<InviteFriendsManager>.Instance.TryToShowCongratsPopup("home").FireWithScreenBlocker(HideScreenTimeOutMils);
            }

            // Stays false unless this is a post-tournament, non-cash tournament and the winner tip
            // reports a deposit.
            bool isUserMakesWinnerTipDeposit = false;

            if (_isPostTournament && !_isCashTournament)
            {
                isUserMakesWinnerTipDeposit = await LazySingleton<DepositPackageManager>.Instance.TryToShowWinnerTip().FireWithScreenBlocker(HideScreenTimeOutMils);
            }

            if (_isPostTournament)
            {
                // Third progression reward check, after the popups above.
                await LazySingleton<ProgressionManager>.Instance.CheckProgressionRewards(isStartupFlow: false).FireWithScreenBlocker(HideScreenTimeOutMils);

                // Trophy royale status is refreshed only when no reward was claimed and no winner
                // tip deposit was made.
                if (!_isRewardClaimed && !isUserMakesWinnerTipDeposit)
                {
                    await LazySingleton<TrophyRoyaleManager>.Instance.UpdateTrophyRoyaleStatus(isRelaunch: false).FireWithScreenBlocker(HideScreenTimeOutMils);
                }
            }

            if (_isPostTournament)
            {
                // Null-conditional, so nothing happens when no handler is registered.
                HomeTabController.UpdateHomeTabRequestedExternally?.Invoke();

                await LazySingleton<TournamentsManager>.Instance.UpdateUnclaimedTournamentsResults();

                // Called after the unclaimed results update has been awaited.
                LazySingleton<TournamentsManager>.Instance.FinishTournamentFlow();
            }

            _postCommandAction?.Invoke();
        }
    }
}
