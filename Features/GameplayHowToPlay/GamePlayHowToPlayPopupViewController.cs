/*
 * Opens the how-to-play popup with the popup-open sound. When its view raises CloseClicked, from
 * either the close button or the final Play now press, it completes with true and closes.
 */
using IxbeLor.Core.Sound;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;

namespace Features.GameplayHowToPlay
{
	public class GamePlayHowToPlayPopupViewController : NavViewControllerWithResult<
		GamePlayHowToPlayPopupView,
		EmptyIntent,
		bool
	>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.CloseClicked += OnCloseClicked;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			View.CloseClicked -= OnCloseClicked;
		}
		
		protected override void OnViewLoadStarted()
		{
			base.OnViewLoadStarted();
			
			MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
		}

		private void OnCloseClicked()
		{
			Complete(true);
			Close();
		}
	}
}
