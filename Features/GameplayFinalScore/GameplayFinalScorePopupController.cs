/*
 * Drives the final score popup: it plays the popup-open sound when the view starts loading, starts
 * the view's score animations once loading finishes, and logs a view event on show. Pressing
 * continue closes the popup and completes it with true, the only result this controller produces.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;

namespace Features.GameplayFinalScore
{
	public class GameplayFinalScorePopupController : NavViewControllerWithResult<
		GameplayFinalScorePopupView,
		GameplayFinalScoreIntent,
		bool
	>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.ContinueClick += OnContinueClick;
			
			View.ViewLoadFinished += View.ShowScoreAnimations;
		}

		protected override void OnViewLoadStarted()
		{
			base.OnViewLoadStarted();
			
			MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
		}

		public override void Show(object intent)
		{
			base.Show(intent);

			// The logged misc text sums score and time bonus, so 1200 and 300 give "final_score =
			// 1500"; the best-score figures are not logged.
			MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", 
				"home", "tournament_score_sheet",
				misc: $"final_score = {Intent.ScoreAmount + 
				                                      Intent.TimeBonusAmount}");
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();

			View.ContinueClick -= OnContinueClick;
			
			View.ViewLoadFinished -= View.ShowScoreAnimations;
		}

		private void OnContinueClick()
		{
			Close();
			Complete(true);
		}
	}
}
