/*
 * Invite friends popup view: it shows a bonus line, the user's invite code and an info
 * description, and forwards four button clicks as events. Initialize fills the labels and uses
 * IsAvailableBonus to show or hide both the bonus container and the description, while
 * IsInfoButtonActive controls the info button. ResetState clears all three texts and hides all
 * three objects. The copy button swaps the code label for a short message, then restores the code
 * from the intent.
 */
using System;
using MoreMountains.NiceVibrations;
using System.Collections;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.InviteFriends.Views
{
    /// <summary>
    /// Represents the data model for an invite friends popup view.
    /// </summary>
    public class InviteFriendsPopupViewIntent
    {
        /// <summary>
        /// Plain strings copied straight into the three labels in Initialize.
        /// </summary>
        public string BonusText;
        public string InviteCodeText;
        public string InfoDescriptionText;
        
        /// <summary>
        /// IsAvailableBonus drives two objects at once, the bonus container and the description
        /// label; IsInfoButtonActive drives only the info button.
        /// </summary>
        public bool IsAvailableBonus;
        public bool IsInfoButtonActive;
    }
    
    /// <summary>
    /// Represents a view for inviting friends.
    /// </summary>
    public class InviteFriendsPopupView : NavView<InviteFriendsPopupViewIntent>
    {
        //Buttons
        [Header("Buttons")]
        [SerializeField]
        private Button closeButton;
        
        [SerializeField]
        private Button copyCodeButton;
        
        [SerializeField]
        private Button inviteButton;
        
        [SerializeField]
        private Button infoButton;
        
        //Texts
        [Header("Text")]
        [SerializeField]
        private TextMeshProUGUI bonusText;
        
        [SerializeField]
        private TextMeshProUGUI inviteCodeText;
        
        [SerializeField]
        private TextMeshProUGUI infoDescriptionText;
        
        //Objects
        [Header("Bonus Container")]
        [SerializeField]
        private GameObject bonusContainer;
        
        // Events
        public event Action ClosedClicked = delegate { };
        /// <summary>
        /// Each event starts as an empty delegate, so raising it with no subscriber does nothing.
        /// </summary>
        public event Action CopyCodeClicked = delegate { };
        public event Action InviteClicked = delegate { };
        public event Action InfoClicked = delegate { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            this.closeButton.onClick.AddListener(OnCloseClicked);
            this.copyCodeButton.onClick.AddListener(OnCopyCodeClicked);
            this.inviteButton.onClick.AddListener(OnInviteClicked);
            this.infoButton.onClick.AddListener(OnInfoClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            this.closeButton.onClick.RemoveListener(OnCloseClicked);
            this.copyCodeButton.onClick.RemoveListener(OnCopyCodeClicked);
            this.inviteButton.onClick.RemoveListener(OnInviteClicked);
            this.infoButton.onClick.RemoveListener(OnInfoClicked);
        }

        /// <summary>
        /// Returns to the hidden state, so any element the next intent does not turn on stays off.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            
            var empty = "";
            this.bonusText.text = empty;
            this.inviteCodeText.text = empty;
            this.infoDescriptionText.text = empty;
            this.infoButton.gameObject.SetActive(false);
            this.bonusContainer.SetActive(false);
            this.infoDescriptionText.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            this.bonusText.text = Intent.BonusText;
            this.inviteCodeText.text = Intent.InviteCodeText;
            this.infoDescriptionText.text = Intent.InfoDescriptionText;
            
            // When IsAvailableBonus is false, the description text is still assigned but stays
            // hidden.
            this.infoDescriptionText.gameObject.SetActive(Intent.IsAvailableBonus);
            this.bonusContainer.gameObject.SetActive(Intent.IsAvailableBonus);
            this.infoButton.gameObject.SetActive(Intent.IsInfoButtonActive);
        }

        private void OnInfoClicked()
        {
            InfoClicked();
        }

        private void OnInviteClicked()
        {
            InviteClicked();
        }

        /// <summary>
        /// The message coroutine starts before CopyCodeClicked is raised; a second press within two
        /// seconds starts another coroutine, and each one restores the code after its own delay.
        /// </summary>
        private void OnCopyCodeClicked()
        {
            StartCoroutine(ShowMessage("Code Copied", 2));
            CopyCodeClicked();
        }

        private void OnCloseClicked()
        {
            ClosedClicked();
        }

        /// <summary>
        /// For example, "Code Copied" replaces the code, and after 2 seconds of Unity's scaled time
        /// the label goes back to Intent.InviteCodeText.
        /// </summary>
        private IEnumerator ShowMessage(string message, float delay)
        {
            this.inviteCodeText.text = message;
            yield return new WaitForSeconds(delay);
            // If the view is no longer active and enabled, the label is left alone, and ResetState
            // and Initialize set it on the next showing.
            if ( isActiveAndEnabled )
                this.inviteCodeText.text = Intent.InviteCodeText;
        }
    }
}
