/*
 * Input view for the promo code screen: it uppercases characters as they are typed, hands the
 * field text to SubmitClicked on submit, raises CloseClicked from the close button and clears the
 * field in ResetState.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IxbeLor.InviteFriends.Views
{
    public class EnteringPromoCodeView : NavView<Controllers.EnteringPromoCodeControllerIntent>
    {
        [SerializeField]
        private TMP_InputField promoCodeInputField;

        [SerializeField]
        private Button submitButton;

        [SerializeField]
        private Button closeButton;

        /// <summary>
        /// Both events start with an empty delegate, so the private handlers can raise them without
        /// a null check even when the controller has not subscribed.
        /// </summary>
        public event Action< string> SubmitClicked = delegate { };
        public event Action CloseClicked = delegate { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            this.promoCodeInputField.onValidateInput += this.OnPromoCodeValidateInput;
            this.submitButton.onClick.AddListener(OnSubmitClicked);
            this.closeButton.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            this.promoCodeInputField.onValidateInput -= this.OnPromoCodeValidateInput;
            this.submitButton.onClick.RemoveListener(OnSubmitClicked);
            this.closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        public override void ResetState()
        {
            this.promoCodeInputField.text = string.Empty;
        }

        /// <summary>
        /// Each typed character is replaced with its uppercase form, so typing "a" inserts "A"; the
        /// current text and caret index are not used.
        /// </summary>
        private char OnPromoCodeValidateInput(string text, int charindex, char addedchar)
        {
            return char.ToUpper(addedchar);
        }

        private void OnSubmitClicked()
        {
            // The text goes out as it is, with no trimming, so spaces reach the controller's empty
            // check unchanged.
            SubmitClicked(this.promoCodeInputField.text);
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }
    }
}
