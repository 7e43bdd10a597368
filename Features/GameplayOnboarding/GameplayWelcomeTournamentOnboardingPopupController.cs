/*
 * Handles the welcome tournament popup's play press. It opens the gameplay screen for a tournament
 * with id "WelcomeTournament" as a new game in welcome-tournament onboarding mode, with no user
 * data or best score. It then deducts the virtual-currency entry fee through
 * SolitaireOnboardingManager and closes the popup two seconds later.
 */
using System.Threading.Tasks;
using Core.Navigation.Managers;
using Features.Gameplay;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.UserWallet.Data;
using Managers;
using UnityEngine;

namespace Features.GameplayOnboarding
{
	public class GameplayWelcomeTournamentOnboardingPopupController : NavViewController<
		GameplayWelcomeTournamentOnboardingPopupView,
		EmptyIntent>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.PlayClicked += OnPlayClicked;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();

			View.PlayClicked -= OnPlayClicked;
		}

		/// <summary>
		/// Stays set for the whole press, including the two-second wait, so repeated taps before
		/// the popup closes are ignored.
		/// </summary>
		private bool _isPlayInProgress;

		private async void OnPlayClicked()
		{
			if (_isPlayInProgress)
			{
				return;
			}

			_isPlayInProgress = true;
			LazySingleton<LoadingHUDManager>.Instance.Show();
			GameplayScreenNavManager.Instance
				.ShowScreen<SolitaireGameplayScreenController>(new SolitaireGameplayScreenControllerIntent()
				{
					Tournament = new Tournament()
					{
						TournamentId = "WelcomeTournament"
					},
					GameplayUserData = null,
					BestScore = null,
					IsNewGame = true,
					GameplayOnboardingStatus = GameplayOnboardingStatus.WelcomeTournament
				});

			// The fee constant is negated so the wallet update subtracts it.
			LazySingleton<SolitaireOnboardingManager>.Instance.UpdateUserWallet(CurrencyType.VirtualCurrency, -SolitaireOnboardingManager.VirtualCurrencyEntryFeeForWelcomeTournament);
			LazySingleton<LoadingHUDManager>.Instance.Hide();
			
			await Task.Delay(2000);
			
			Close();
			_isPlayInProgress = false;
		}
	}
}
