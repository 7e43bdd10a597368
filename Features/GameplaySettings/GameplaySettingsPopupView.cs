/*
 * Settings popup view that turns button presses and toggle-slider changes into events for its
 * controller, keeping no state of its own. Initialize seeds the sound, music and haptic sliders
 * from the view intent, and later slider changes are forwarded as raw float values; the controller
 * decides what counts as on. Listeners are added in SubscribeToUiEvents and removed in
 * UnsubscribeFromUiEvents, so the two lists must be kept in step.
 */
using System;
using Core.UI;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Features.GameplaySettings
{
	public class GameplaySettingsPopupView : NavView<GameplaySettingsViewIntent>
	{
		/// <summary>
		/// Every event starts with an empty delegate, so the handlers below can raise them without
		/// a null check.
		/// </summary>
		public event Action HowToPlayClicked = delegate { };
		public event Action EndNowClicked = delegate { };
		public event Action PlayOnClicked = delegate { };
		public event Action CloseClicked = delegate { };
		/// <summary>
		/// Slider events pass the slider's value, which Initialize sets to 1 for enabled and 0 for
		/// disabled.
		/// </summary>
		public event Action<float> SoundToggleClick = delegate { };
		public event Action<float> MusicToggleClick = delegate { };
		public event Action<float> HapticToggleClick = delegate { };

		[SerializeField] private ToggleSlider soundSlider;
		[SerializeField] private ToggleSlider musicSlider;
		[SerializeField] private ToggleSlider hapticSlider;

		[Space]
		[SerializeField] private Button howToPlayButton;
		[SerializeField] private Button endNowButton;
		[SerializeField] private Button playOnButton;
		[SerializeField] private Button closeButton;

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();
			
			howToPlayButton.onClick.AddListener(OnHowToPlayClicked);
			endNowButton.onClick.AddListener(OnEndNowClicked);
			playOnButton.onClick.AddListener(OnPlayOnClicked);
			closeButton.onClick.AddListener(OnCloseClicked);
			
			soundSlider.ValueChanged += OnSoundSliderValueChanged;
			musicSlider.ValueChanged += OnMusicSliderValueChanged;
			hapticSlider.ValueChanged += OnHapticSliderValueChanged;
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();
			
			howToPlayButton.onClick.RemoveListener(OnHowToPlayClicked);
			endNowButton.onClick.RemoveListener(OnEndNowClicked);
			playOnButton.onClick.RemoveListener(OnPlayOnClicked);
			closeButton.onClick.RemoveListener(OnCloseClicked);
			
			soundSlider.ValueChanged -= OnSoundSliderValueChanged;
			musicSlider.ValueChanged -= OnMusicSliderValueChanged;
			hapticSlider.ValueChanged -= OnHapticSliderValueChanged;
		}

		public override void Initialize()
		{
			base.Initialize();
			
			// Seeds each slider as 1 or 0 from the intent's flag; for example, MusicVolumeEnabled
			// false gives 0.
			soundSlider.SetValueWithoutNotify(Intent.SoundVolumeEnabled ? 1f : 0f);
			musicSlider.SetValueWithoutNotify(Intent.MusicVolumeEnabled ? 1f : 0f);
			hapticSlider.SetValueWithoutNotify(Intent.HapticEnabled ? 1f : 0f);
		}
		
		private void OnHowToPlayClicked()
		{
			HowToPlayClicked();
		}
		
		private void OnEndNowClicked()
		{
			EndNowClicked();
		}
		
		private void OnPlayOnClicked()
		{
			PlayOnClicked();
		}
		
		private void OnCloseClicked()
		{
			CloseClicked();
		}
		
		private void OnMusicSliderValueChanged(float sliderValue)
		{
			MusicToggleClick(sliderValue);
		}

		private void OnSoundSliderValueChanged(float sliderValue)
		{
			SoundToggleClick(sliderValue);
		}

		private void OnHapticSliderValueChanged(float sliderValue)
		{
			HapticToggleClick(sliderValue);
		}
	}
}
