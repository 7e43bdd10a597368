/*
 * Shows a booster offer popup. Initialize writes the intent's Duration into two labels, and the
 * activate button is forwarded as the ActivateClicked event. An owner can show or hide a
 * full-screen input blocker through SetInputBlockerState.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleBoosterPopupViewIntent
    {
        /// <summary>
        /// Printed with an "m" suffix in one label and as minutes in the info sentence.
        /// </summary>
        public int Duration;
    }

    public class TrophyRoyaleBoosterPopupView : NavView<TrophyRoyaleBoosterPopupViewIntent>
    {
        /// <summary>
        /// Starts with an empty handler so OnActivateClicked can invoke it even with no
        /// subscribers.
        /// </summary>
        public event Action ActivateClicked = () => { };

        [SerializeField]
        private TextMeshProUGUI durationText;

        [SerializeField]
        private TextMeshProUGUI infoText;

        [SerializeField]
        private Button activateButton;
        
        [SerializeField]
        private GameObject inputBlocker;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            activateButton.onClick.AddListener(OnActivateClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            activateButton.onClick.RemoveListener(OnActivateClicked);
        }

        /// <summary>
        /// This is a Unity editor callback that runs when the component is added or reset in the
        /// Inspector, not each time the popup opens.
        /// </summary>
        private void Reset()
        {
            inputBlocker.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            // A Duration of 15 gives "15m" here, and "2X your trophy wins for" followed by a line
            // break and "15 minutes!" below.
            durationText.text = Intent.Duration + "m";
            infoText.text = $"2X your trophy wins for\n {Intent.Duration} minutes!";
        }

        public void SetInputBlockerState(bool state)
        {
            inputBlocker.SetActive(state);
        }
        
        private void OnActivateClicked()
        {
            ActivateClicked();
        }
    }
}
