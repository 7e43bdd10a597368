/*
 * Shows the single bonus explanation label for the invite info popup and turns its close and
 * continue buttons into ClosedClicked and ContinueClicked. The text comes from the intent in
 * Initialize and is cleared in ResetState.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.InviteFriends.Views
{
    public class InviteFriendsInfoPopupViewIntent
    {
        public string BonusInfoText;
    }
    
    public class InviteFriendsInfoPopupView : NavView<InviteFriendsInfoPopupViewIntent>
    {
        //Buttons
        [Header("Buttons")]
        [SerializeField]
        private Button closeButton;
        
        [SerializeField]
        private Button continueButton;
        
        //Texts
        [Header("Text")]
        [SerializeField]
        private TextMeshProUGUI bonusInfo;
        
        /// <summary>
        /// Both events start as empty delegates, so the button handlers can raise them even when
        /// nothing is subscribed.
        /// </summary>
        public event Action ClosedClicked = delegate { };
        public event Action ContinueClicked = delegate { };

        /// <summary>
        /// Listeners added here are removed in UnsubscribeFromUiEvents; the two lists must stay
        /// paired.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            this.closeButton.onClick.AddListener(OnCloseClicked);
            this.continueButton.onClick.AddListener(OnContinueClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            this.closeButton.onClick.RemoveListener(OnCloseClicked);
            this.continueButton.onClick.RemoveListener(OnContinueClicked);
        }

        public override void Initialize()
        {
            base.Initialize();

            // BonusInfoText is built by the info popup controller and may contain a newline.
            this.bonusInfo.text = Intent.BonusInfoText;
        }
        
        public override void ResetState()
        {
            base.ResetState();

            // Blanked so a reused popup shows no stale bonus text before the next Initialize.
            this.bonusInfo.text = "";
        }

        private void OnContinueClicked()
        {
            ContinueClicked();
        }

        private void OnCloseClicked()
        {
            ClosedClicked();
        }
    }
}
