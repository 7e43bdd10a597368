/*
 * Displays three ready-made text lines for the invite reward popup and raises ContinueClicked from
 * its single button. Initialize copies the intent's strings into the labels, and ResetState blanks
 * them again.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.InviteFriends.Views
{
    /// <summary>
    /// All three strings are fully formatted by the congrats controller; the view shows them
    /// without changes.
    /// </summary>
    public class InviteFriendsCongratsPopupViewIntent
    {
        public string topText;
        public string middleText;
        public string amountText;
    }
    
    public class InviteFriendsCongratsPopupView : NavView<InviteFriendsCongratsPopupViewIntent>
    {
        [Header("Text")]
        [SerializeField]
        private TextMeshProUGUI topText;
        
        [SerializeField]
        private TextMeshProUGUI middleText;
        
        [SerializeField]
        private TextMeshProUGUI amountText;

        [Header("Buttons")]
        [SerializeField]
        private Button continueButton;
        
        // Events
        public event Action ContinueClicked = delegate { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            this.continueButton.onClick.AddListener(OnContinueClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            this.continueButton.onClick.RemoveListener(OnContinueClicked);
        }

        /// <summary>
        /// The intent has to be set before this runs, since its three fields are read directly.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            this.topText.text = Intent.topText;
            this.middleText.text = Intent.middleText;
            this.amountText.text = Intent.amountText;
        }

        /// <summary>
        /// Blanks the labels so a reused view does not briefly show the previous reward text before
        /// Initialize fills them again.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            
            var empty = "";
            this.topText.text = empty;
            this.middleText.text = empty;
            this.amountText.text = empty;
        }

        private void OnContinueClicked()
        {
            ContinueClicked();
        }
    }
}
