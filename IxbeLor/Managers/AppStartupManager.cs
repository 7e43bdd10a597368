/*
 * Coordinates startup. LoadData preloads onboarding, tournament lobby data and popup ordering,
 * then preloads data for the first launch popups, waiting at most ten seconds.
 * ShowAppLaunchSequence runs the ordered launch popups and then the post-event popups, calling
 * LoadData again when the tournament status check asks for it. _isFirstLoadData is true only for
 * the first LoadData after construction or Clear.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.BonusGift.Managers;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.DeepLinks.Managers;
using IxbeLor.Features.App;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.RemoteSettings.OutOfCashPopupOrdering;
using IxbeLor.Stamps.Managers;
using IxbeLor.Streaks.Managers;
using IxbeLor.Tournaments.Managers;
using IxbeLor.User.Managers;
using IxbeLor.TrophyRoyale.Managers;
using UnityEngine;

namespace IxbeLor.Managers
{
    public class AppStartupManager : LazySingleton<AppStartupManager>
    {
        /// <summary>
        /// Passed to TournamentsManager on each LoadData and cleared right after, so only the first
        /// load after creation or Clear sees true.
        /// </summary>
        private bool _isFirstLoadData = true;

        /// <summary>
        /// False while a sequence runs; the finally block sets it to true even when the sequence
        /// fails.
        /// </summary>
        public bool IsShowAppLaunchSequenceFinished;
        
        public const int DelayBetweenDepositPackagesMils = 100;
        public const int DelayBetweenChallengesMils = 100;
        /// <summary>
        /// Upper bound on the wait for PreloadDataManager; after it passes, loading goes on without
        /// waiting any longer.
        /// </summary>
        private const int PreloadTimeOutMils = 10 * 1000;
        private const int HideScreenTimeOutMils = 3 * 1000;
        private const int PreloadAppLaunchPopupCount = 2;
        
        /// <summary>
        /// The two ordering preloads run one after the other, not in parallel.
        /// </summary>
        private async Task AppLaunchPopupsOrderingTask()
        {
            await AppLaunchPopupOrderingManager.Instance.Preload();
            await OutOfCashPopupOrderingManager.Instance.Preload();
        }

        public async Task LoadData([CanBeNull] string userId)
        {
            await UserOnboardingManager.Instance.Preload();

            // The challenge unlock starts here but is awaited only at the end, so it runs
            // alongside the tournament and ordering preloads.
            var unlockNewSession = new Task[]
            {
                ChallengesManager.Instance.UnlockSecondStageChallenge(), 
            };

            TournamentsManager.Instance.SetFirstPreloadData(_isFirstLoadData);
            _isFirstLoadData = false; // needs for challenge popups, so we can prevent some actions on first data preload

            var allMainManagersInit = new Task[]
            {
                TournamentsManager.Instance.Preload(), // Lobby data
                AppLaunchPopupsOrderingTask()
            };

            var unlockNewSessionTask = Task.WhenAll(unlockNewSession);

            await Task.WhenAll(allMainManagersInit);
            
            // Uses the ordering just preloaded to pick up to two popup types whose data is loaded
            // ahead of time.
            var preloadAppLaunchPopupTypes =
                AppLaunchPopupOrderingManager.Instance.TakeOrderedAppLaunchPopupTypes(PreloadAppLaunchPopupCount)
                    .ToArray();
            
            PreloadDataManager.Instance.SetInitialAppLaunchPopupTypes(preloadAppLaunchPopupTypes);

            // WhenAny completes at whichever finishes first, the preload or the 10 s delay.
            // Because WhenAny's own task completes successfully, a preload that throws does not
            // fail LoadData here.
            var preloadingTask =
                Task.WhenAny(
                    Task.Delay(PreloadTimeOutMils),
                    Task.WhenAll(PreloadDataManager.Instance.Preload()));

            await Task.WhenAll(unlockNewSessionTask, preloadingTask);

            // Tournament assets load in the background and are not awaited.
            TournamentsManager.Instance.LoadTournamentAssets().FireAndForget();
        }
        
        /// <summary>
        /// Show Active AppLaunchPopup registered in AppLaunchPopupOrderingManager 
        /// </summary>
        /// <param name="excludeTypes">exclude AppLaunchPopupType from a sequence</param>
        public async Task ShowAppLaunchSequence(CancellationToken token, AppLaunchPopupType[] excludeTypes = null)
        {
            try
            {
                IsShowAppLaunchSequenceFinished = false;
                
                // The order is built before the status checks and preloads, leaving out the types
                // given in excludeTypes.
                AppLaunchPopupOrderingManager.Instance.CreatePopupOrder(excludeTypes);

                // Stamp and daily bonus updates start right away and are awaited only just before
                // the popup sequence.
                var independentTasks = new[]
                {
                    StampsManager.Instance.UpdateActiveUserStamps(),
                    DailyBonusManager.Instance.UpdateDailyBonusStatus()
                };

                // The tournament status check runs with the 3 s screen-blocker timeout. A true
                // result triggers a full LoadData with a null userId, so the lobby order reflects
                // the current tournaments.
                bool needUpdateTournaments = await TournamentsManager.Instance.CheckTournamentStatus()
                    .FireWithScreenBlocker(HideScreenTimeOutMils);

                if (needUpdateTournaments)
                {
                    LoadingHUDManager.Instance.Show();

                    try
                    {
                        // we need active tournaments for right lobby order for show this popups
                        await LoadData(null);
                    }
                    finally
                    {
                        // Hiding the HUD in finally stops it from staying up if LoadData throws.
                        LoadingHUDManager.Instance.Hide(); 
                    }
                }

                UserOnboardingManager.Instance.UpdateBonusCashBoxFloatingIcon().FireAndForget();

                // The saved email reward is checked before the popup sequence begins.
                await EmailRewardManager.Instance.CheckSavedReward();

                await Task.WhenAll(independentTasks);

                // The token is passed only to the popup sequence; the post-event steps below do
                // not receive it.
                await AppLaunchPopupOrderingManager.Instance.StartPopupSequence(token, HideScreenTimeOutMils);

                // show post event popups
                await BonusGiftManager.Instance.TryToShowBonusGiftsAsync();
                await TrophyRoyaleManager.Instance.TryToShowTrophyRoyaleBoosterOnStartup();

                await StreaksManager.Instance.TryToShowStreaksCollectPopup();
                await StampsManager.Instance.TryToShowRevealStampsPopup(null, StampsManager.Instance.ActiveStampsData);

                await DepositPackageManager.Instance.DepositWheelHelper.TryToShowUnclaimedDepositWheelOffer();

                if (HomeTabController.UpdateHomeTabRequestedExternally != null)
                    HomeTabController.UpdateHomeTabRequestedExternally.Invoke();
            }
            catch (System.Exception e)
            {
                // Any exception from the steps is logged and swallowed, so a caller awaiting this
                // task never sees it fail.
                Debug.LogError(e);
            }
            finally
            {
                IsShowAppLaunchSequenceFinished = true;

                // Input blocking is switched off at the end whatever the outcome, including
                // cancellation or an exception.
                IxbeLor.Core.Navigation.ScreenInputBlocker.Instance.SetActive(false);
            }
        }

        public void Clear()
        {
            // Makes the next LoadData count as a first load again.
            _isFirstLoadData = true;
        }
    }
}
