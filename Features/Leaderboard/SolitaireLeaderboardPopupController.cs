/*
 * Specializes the leaderboard popup for the two onboarding tournaments, identified by the IDs
 * TutorialTournament and WelcomeTournament. For those IDs, winners come from the onboarding
 * manager instead of the base fetch. The rate-us prompt and the viewed-results analytics event are
 * skipped for them, and collecting does not run the base collect logic. Every collect may first
 * show a starter-pack deposit flow when a remote config flag allows it. It then closes the popup
 * and fires the intent's OnCollect, and showing the popup also sets up its prize pool panel.
 */
using System.Threading.Tasks;
using Firebase.RemoteConfig;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.UserWallet.Data;
using Managers;

namespace Features.Leaderboard
{
    public class SolitaireLeaderboardPopupController : LeaderboardPopupController
    {
        protected override Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTournamentWinnersAsync()
        {
            switch (Intent.TournamentId)
            {
                case "TutorialTournament":
                    return LazySingleton<SolitaireOnboardingManager>.Instance.GetTutorialTournamentWinnersAsync();
                case "WelcomeTournament":
                    return LazySingleton<SolitaireOnboardingManager>.Instance.GetWelcomeTournamentWinnersAsync();
            }
            
            return base.GetTournamentWinnersAsync();
        }

        public override void Show(object intent)
        {
            base.Show(intent);
            
            SetupPrizePool();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by its caller; the popup closes only after the
        /// starter pack step finishes.
        /// </summary>
        protected override async void OnCollectClicked()
        {
            await TryToShowStarterPack();
            
            Close();
            
            // OnCollect fires for every tournament, and it fires before the base collect runs for
            // non-onboarding ones.
            Intent.OnCollect?.Invoke();
            switch (Intent.TournamentId)
            {
                case "TutorialTournament":
                case "WelcomeTournament":
                    break;
                default:
                    base.OnCollectClicked();
                    break;
            }
        }

        private async Task TryToShowStarterPack()
        {
            var firebaseRemoteConfig = FirebaseRemoteConfig.DefaultInstance;
            // The flag is read from Firebase Remote Config's active values; the deposit flow is
            // requested only when it reads true.
            var starterPackEnableValue = firebaseRemoteConfig.GetValue("Onboarding_Starter_Pack");
            var isStarterPackEnabled = starterPackEnableValue.BooleanValue;

            if (isStarterPackEnabled)
            {
                await LazySingleton<DepositPackageManager>.Instance.TryToShowStarterPackDepositFlow(false, null, null);
            }
        }

        protected override async Task TryToShowRateUsPopup()
        {
            switch (Intent.TournamentId)
            {
                case "TutorialTournament":
                case "WelcomeTournament":
                    break;
                default:
                    await base.TryToShowRateUsPopup();
                    break;
            }

        }

        private void SetupPrizePool()
        {
            var view = View as SolitaireLeaderboardPopupView;
            switch (Intent.TournamentId)
            {
                case "TutorialTournament":
                    var rewardForTutorialTournament = LazySingleton<SolitaireOnboardingManager>.Instance.GetRewardForTutorialTournament().Amount;
                    // The pool shown is the tutorial reward plus half of it plus a quarter of it:
                    // a reward of 100 gives 100 + 50 + 25 = 175.
                    var rewardForWelcomeTournament = rewardForTutorialTournament / 2;
                    var fullReward = rewardForTutorialTournament + rewardForWelcomeTournament + rewardForWelcomeTournament / 2;
                    view.SetPrizePool(CurrencyType.VirtualCurrency.GetHumanizedBalanceAmountText(fullReward));
                    view.SetActivePrizePool(true);
                    break;
                // For the welcome tournament the panel's visibility is left as it already is.
                case "WelcomeTournament":
                    break;
                default:
                    view.SetActivePrizePool(false);
                    break;
            }
        }

        protected override void TrackViewedTournamentResultsEvent(string screenSourceForEvents, LeaderboardWinnersResponse.CommonData data)
        {
            switch (Intent.TournamentId)
            {
                case "TutorialTournament":
                case "WelcomeTournament":
                    return;
                default:
                    base.TrackViewedTournamentResultsEvent(screenSourceForEvents, data);
                    break;
            }
            
        }
    }
}
