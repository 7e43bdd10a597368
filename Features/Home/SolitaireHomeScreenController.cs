/*
 * Adapts the home screen's startup to the player's onboarding stage, which is read asynchronously
 * from the onboarding manager. The base launch sequence runs only when onboarding is Completed or
 * Undefined. Initial data loading branches on the same stage. The tutorial stage refreshes user
 * info, then wallet and progression together. The welcome stage sets the virtual-currency wallet
 * to the tutorial prize before refreshing user info and progression. The other two stages defer to
 * the base loader.
 */
using System.Threading.Tasks;
using Core.Navigation.Managers;
using Features.Gameplay;
using IxbeLor.Core.Common;
using IxbeLor.HomeScreen.Controllers;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using Managers;

namespace Features.Home
{
    public class SolitaireHomeScreenController : HomeScreenController
    {
        protected override async Task StartAppLaunchSequence()
        {
            var status = await LazySingleton<SolitaireOnboardingManager>.Instance.GetGameplayOnboardingStatus();
            
            // For any other stage the launch sequence is skipped entirely.
            if (status == GameplayOnboardingStatus.Completed || status == GameplayOnboardingStatus.Undefined)
            {
                await base.StartAppLaunchSequence();
            }
        }

        protected override async Task PrepareInitialData()
        {
            var status = await LazySingleton<SolitaireOnboardingManager>.Instance.GetGameplayOnboardingStatus();

            switch (status)
            {
                case GameplayOnboardingStatus.TutorialTournament:
                    await LazySingleton<UserManager>.Instance.UpdateUserInfo("home");
                    // Wallet and progression updates run in parallel, but only after the user info
                    // update has finished.
                    await Task.WhenAll(
                        LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "home"),
                        LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "home"));
                    RestoreTopBarValues();
                    break;
                case GameplayOnboardingStatus.WelcomeTournament:
                    var tutorialPrizeValue = LazySingleton<SolitaireOnboardingManager>.Instance.GetRewardForTutorialTournament().Amount;
                    var currentWalletValue = LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency);
                    // The difference is passed as a delta: with a prize of 100 and a wallet of 30,
                    // the call receives 70, the amount that would bring the wallet to 100.
                    if (tutorialPrizeValue != currentWalletValue)
                    {
                        LazySingleton<SolitaireOnboardingManager>.Instance.UpdateUserWallet(CurrencyType.VirtualCurrency, tutorialPrizeValue - currentWalletValue);
                    }
                    RestoreTopBarValues();
                    
                    await LazySingleton<UserManager>.Instance.UpdateUserInfo("home");
                    await LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "home");
                    break;
                case GameplayOnboardingStatus.Undefined:
                case GameplayOnboardingStatus.Completed:
                    await base.PrepareInitialData();
                    break;
            }
        }

        protected override bool IsGameplayVisibleOnScreen()
        {
            return GameplayScreenNavManager.Instance.IsVisibleOnScreen<SolitaireGameplayScreenController>();
        }
    }
}
