/*
 * Turns the hamburger popup's button clicks into events: the settings and help buttons raise
 * parameterless events for subscribers, while a tap on the dimming background calls the base
 * view's Close directly. SubscribeToUiEvents adds the listeners and UnsubscribeFromUiEvents
 * removes them with the same method references, so the two must stay paired.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine.UI;
using UnityEngine;

namespace IxbeLor.HomeScreen.Views
{
    public class HamburgerMenuPopupView : NavView<EmptyIntent>
    {
        /// <summary>
        /// Starting as an empty delegate lets Invoke run when nothing has subscribed.
        /// </summary>
        public event Action SettingsButtonClicked = delegate { };
        public event Action HelpButtonClicked = delegate { };
        
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button dimmingBackgroundButton;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            settingsButton.onClick.AddListener(OnSettingsButtonClicked);
            helpButton.onClick.AddListener(OnHelpButtonClicked);
            dimmingBackgroundButton.onClick.AddListener(Close);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            settingsButton.onClick.RemoveListener(OnSettingsButtonClicked);
            helpButton.onClick.RemoveListener(OnHelpButtonClicked);
            dimmingBackgroundButton.onClick.RemoveListener(Close);
        }
        
        private void OnSettingsButtonClicked()
        {
            SettingsButtonClicked.Invoke();
        }

        private void OnHelpButtonClicked()
        {
            HelpButtonClicked.Invoke();
        }
    }
}
