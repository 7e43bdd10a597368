/*
 * Controller for the in-game settings popup. It completes with true only when End now is pressed,
 * and with false for close, play on, or after how-to-play. Show builds the view intent from the
 * current SoundManager and HapticManager values, and each slider event writes its setting back at
 * once, so changes apply while the popup is open rather than on close.
 */
using Core.Navigation.Managers;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;

namespace Features.GameplaySettings
{
	public class GameplaySettingsPopupViewController : NavViewControllerWithResult<GameplaySettingsPopupView,
		EmptyIntent, GameplaySettingsViewIntent, bool>
	{
		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			View.HowToPlayClicked += HowToPlayClicked;
			View.EndNowClicked += EndNowClicked;
			View.PlayOnClicked += PlayOnClicked;
			View.CloseClicked += CloseClicked;
			View.SoundToggleClick += SoundToggleClick;
			View.MusicToggleClick += MusicToggleClick;
			View.HapticToggleClick += HapticToggleClick;
		}

		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			
			View.HowToPlayClicked -= HowToPlayClicked;
			View.EndNowClicked -= EndNowClicked;
			View.PlayOnClicked -= PlayOnClicked;
			View.CloseClicked -= CloseClicked;
			View.SoundToggleClick -= SoundToggleClick;
			View.MusicToggleClick -= MusicToggleClick;
			View.HapticToggleClick -= HapticToggleClick;
		}

		protected override void OnViewLoadStarted()
		{
			base.OnViewLoadStarted();
			
			MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
		}

		/// <summary>
		/// Skips base.Show: the controller keeps the incoming empty intent, while the view gets a
		/// separate intent, matching the two intent type arguments.
		/// </summary>
		public override void Show(object emptyIntent)
		{
			SetControllerIntent(emptyIntent);
			
			ShowView(new GameplaySettingsViewIntent()
			{
				SoundVolumeEnabled = MonoSingleton<SoundManager>.Instance.SfxVolumeEnabled,
				MusicVolumeEnabled = MonoSingleton<SoundManager>.Instance.MusicVolumeEnabled,
				HapticEnabled = LazySingleton<HapticManager>.Instance.HapticEnabled
			});
			
			MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", 
				"game", "gameplay_settings");
		}

		private void CloseClicked()
		{
			Complete(false);
			Close();
		}

		private void PlayOnClicked()
		{
			Complete(false);
			Close();
		}

		private void EndNowClicked()
		{
			Complete(true);
			Close();
		}

		private async void HowToPlayClicked()
		{
			// Settings closes only after the how-to-play popup returns its result; that result is
			// ignored and settings completes with false.
			await GameplayPopupNavManager.Instance.ShowPopupAndWaitResultAsync<
				Features.GameplayHowToPlay.GamePlayHowToPlayPopupViewController, bool>();
			Complete(false);
			Close();
		}
		private void HapticToggleClick(float sliderValue)
		{
			// Any positive slider value enables the setting and 0 disables it; for example, 1
			// gives true.
			LazySingleton<HapticManager>.Instance.HapticEnabled = sliderValue > 0 ? true : false;
		}

		private void MusicToggleClick(float sliderValue)
		{
			MonoSingleton<SoundManager>.Instance.MusicVolumeEnabled = sliderValue > 0 ? true : false;
		}

		private void SoundToggleClick(float sliderValue)
		{
			MonoSingleton<SoundManager>.Instance.SfxVolumeEnabled = sliderValue > 0 ? true : false;
		}
	}
}
