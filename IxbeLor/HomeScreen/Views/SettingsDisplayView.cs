/*
 * Shows the settings screen, with buttons for FAQ, privacy policy, sign-in, sign-out and account
 * deletion, plus toggle sliders for sound, music and haptics. Initialize sets which buttons are
 * visible and where the sliders sit from the intent, without notifying, and each user action is
 * relayed outward as an event. The close button calls the base Close directly. The slider events
 * carry the raw float value, and the listener decides what it means.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine.Serialization;
using UnityEngine.UI;
using IxbeLor.Core.UI;
using UnityEngine;

namespace IxbeLor.HomeScreen.Views
{
    /// <summary>
    /// A snapshot of the current settings and sign-in state that Initialize uses to fill the
    /// screen.
    /// </summary>
    public class SettingDisplayViewIntent
    {
        public bool SoundVolumeEnabled;
        public bool MusicVolumeEnabled;
        public bool HapticEnabled;
        public bool IsRegistered;
    }

    public class SettingsDisplayView : NavView<SettingDisplayViewIntent>
    {
        public event Action FaqClick = delegate { };
        public event Action PrivacyPolicyClick = delegate { };
        public event Action SignInClick = delegate { };
        public event Action SignOutClick = delegate { };
        /// <summary>
        /// These events pass the ToggleSlider's float, which Initialize sets to 1 for on and 0 for
        /// off.
        /// </summary>
        public event Action<float> SoundToggleClick = delegate { };
        public event Action<float> MusicToggleClick = delegate { };
        public event Action<float> HapticToggleClick = delegate { };
        public event Action DeleteAccountClicked = delegate { };

        [SerializeField] private Button faqButton;
        [SerializeField] private Button signInButton;
        [SerializeField] private Button signOutButton;
        [SerializeField] private Button privacyButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button deleteAccountButton;

        [SerializeField] private ToggleSlider soundSlider;
        [SerializeField] private ToggleSlider musicSlider;
        [SerializeField] private ToggleSlider hapticSlider;
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            faqButton.onClick.AddListener(OnFAQClick);
            signInButton.onClick.AddListener(OnSignInClick);
            signOutButton.onClick.AddListener(OnSignOutClick);
            privacyButton.onClick.AddListener(OnPrivacyPolicyClick);
            // Close goes straight to the base view, so listeners get no close event.
            closeButton.onClick.AddListener(Close);
            soundSlider.ValueChanged += OnSoundSliderValueChanged;
            musicSlider.ValueChanged += OnMusicSliderValueChanged;
            hapticSlider.ValueChanged += OnHapticSliderValueChanged;
            deleteAccountButton.onClick.AddListener(DeleteAccountClick);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            faqButton.onClick.RemoveListener(OnFAQClick);
            signInButton.onClick.RemoveListener(OnSignInClick);
            signOutButton.onClick.RemoveListener(OnSignOutClick);
            privacyButton.onClick.RemoveListener(OnPrivacyPolicyClick);
            closeButton.onClick.RemoveListener(Close);
            soundSlider.ValueChanged -= OnSoundSliderValueChanged;
            musicSlider.ValueChanged -= OnMusicSliderValueChanged;
            hapticSlider.ValueChanged -= OnHapticSliderValueChanged;
            deleteAccountButton.onClick.RemoveListener(DeleteAccountClick);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Exactly one of sign-in and sign-out is visible: a registered user sees sign-out and
            // an unregistered user sees sign-in.
            signInButton.gameObject.SetActive(!Intent.IsRegistered);
            signOutButton.gameObject.SetActive(Intent.IsRegistered);

            // SetValueWithoutNotify keeps the restored state from raising the toggle events, which
            // would otherwise echo stored values back to listeners as if the user had toggled
            // them. For example, SoundVolumeEnabled true sets the slider to 1 silently.
            soundSlider.SetValueWithoutNotify(Intent.SoundVolumeEnabled ? 1 : 0);
            musicSlider.SetValueWithoutNotify(Intent.MusicVolumeEnabled ? 1 : 0);
            hapticSlider.SetValueWithoutNotify(Intent.HapticEnabled ? 1 : 0);
            // Account deletion is offered only to registered users, the same condition as the
            // sign-out button.
            deleteAccountButton.gameObject.SetActive(Intent.IsRegistered);
        }

        private void DeleteAccountClick()
        {
            DeleteAccountClicked.Invoke();
        }

        private void OnFAQClick()
        {
            FaqClick.Invoke();
        }

        private void OnPrivacyPolicyClick()
        {
            PrivacyPolicyClick.Invoke();
        }

        private void OnSignInClick()
        {
            SignInClick.Invoke();
        }

        private void OnSignOutClick()
        {
            SignOutClick.Invoke();
        }

        /// <summary>
        /// Forwards the value unchanged; nothing here rounds it to 0 or 1.
        /// </summary>
        private void OnMusicSliderValueChanged(float sliderValue)
        {
            MusicToggleClick.Invoke(sliderValue);
        }
        
        private void OnSoundSliderValueChanged(float sliderValue)
        {
            SoundToggleClick.Invoke(sliderValue);
        }

        private void OnHapticSliderValueChanged(float sliderValue)
        {
            HapticToggleClick.Invoke(sliderValue);
        }
    }
}
