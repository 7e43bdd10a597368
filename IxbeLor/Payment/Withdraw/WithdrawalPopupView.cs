/*
 * View for the withdrawal form, made of two balance labels, three input fields, an info button, a
 * submit button and a close button. It does no validation itself. Value-changed and end-edit from
 * each field, plus the info and submit clicks, are re-raised as C# events the controller
 * subscribes to, while the close button calls Close directly. ResetState clears the fields without
 * raising change events and disables submit, leaving the controller to enable it through
 * SetSubmitButtonInteractable. Initialize fills the labels from the intent.
 */
using System;
using IxbeLor.Configuration;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxbeLor.Payment.Withdraw
{
    public class WithdrawalPopupViewIntent
    {
        public decimal CurrentBalance;
        public decimal WithdrawBalance;
    }

    public class WithdrawalPopupView : NavView<WithdrawalPopupViewIntent>
    {
        [SerializeField] private TextMeshProUGUI balanceText;
        [SerializeField] private TextMeshProUGUI withdrawBalanceText;
        [SerializeField] private TMP_InputField withdrawAmountInputField;
        [SerializeField] private TMP_InputField emailInputField;
        [SerializeField] private TMP_InputField confirmEmailInputField;
        [SerializeField] private Button withdrawBalanceInfoButton;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Each event starts with an empty delegate, so the Invoke calls below never meet null.
        /// </summary>
        public event Action<string> WithdrawAmountValueChanged = _ => { };
        public event Action<string> WithdrawAmountEndEdit = _ => { };
        public event Action<string> EmailValueChanged = _ => { };
        public event Action<string> EmailEndEdit = _ => { };
        public event Action<string> ConfirmEmailValueChanged = _ => { };
        public event Action<string> ConfirmEmailEndEdit = _ => { };
        public event Action WithdrawBalanceInfoClicked = () => { };
        public event Action SubmitClicked = () => { };

        /// <summary>
        /// Every listener added here is removed in UnsubscribeFromUiEvents; one added here but not
        /// removed there would stack up across openings.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            withdrawAmountInputField.onValueChanged.AddListener(OnWithdrawAmountValueChanged);
            withdrawAmountInputField.onEndEdit.AddListener(OnWithdrawAmountEndEdit);
            emailInputField.onValueChanged.AddListener(OnEmailValueChanged);
            emailInputField.onEndEdit.AddListener(OnEmailEndEdit);
            confirmEmailInputField.onValueChanged.AddListener(OnConfirmEmailValueChanged);
            confirmEmailInputField.onEndEdit.AddListener(OnConfirmEmailEndEdit);
            withdrawBalanceInfoButton.onClick.AddListener(OnWithdrawBalanceInfoClicked);
            submitButton.onClick.AddListener(OnSubmitClicked);
            // Close is wired directly, with no controller event; the controller only sees it
            // through its unload hook.
            closeButton.onClick.AddListener(Close);
        }

        public override void ResetState()
        {
            base.ResetState();
            
            // SetTextWithoutNotify fires no onValueChanged, so the controller's fields are not
            // touched by this reset; the controller clears its own copies in OnViewLoadStarted.
            withdrawAmountInputField.SetTextWithoutNotify(string.Empty);
            emailInputField.SetTextWithoutNotify(string.Empty);
            confirmEmailInputField.SetTextWithoutNotify(string.Empty);
            // Submit starts disabled and stays so until the controller's email check enables it.
            submitButton.interactable = false;
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // Both labels use Cash formatting, even the total that includes bonus cash.
            balanceText.text = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.CurrentBalance);
            withdrawBalanceText.text = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.WithdrawBalance);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            withdrawAmountInputField.onValueChanged.RemoveListener(OnWithdrawAmountValueChanged);
            withdrawAmountInputField.onEndEdit.RemoveListener(OnWithdrawAmountEndEdit);
            emailInputField.onValueChanged.RemoveListener(OnEmailValueChanged);
            emailInputField.onEndEdit.RemoveListener(OnEmailEndEdit);
            confirmEmailInputField.onValueChanged.RemoveListener(OnConfirmEmailValueChanged);
            confirmEmailInputField.onEndEdit.RemoveListener(OnConfirmEmailEndEdit);
            withdrawBalanceInfoButton.onClick.RemoveListener(OnWithdrawBalanceInfoClicked);
            submitButton.onClick.RemoveListener(OnSubmitClicked);
            closeButton.onClick.RemoveListener(Close);
        }

        /// <summary>
        /// This is the only way the controller changes the submit button's state after a reset.
        /// </summary>
        public void SetSubmitButtonInteractable(bool setInteractable)
        {
            submitButton.interactable = setInteractable;
        }

        private void OnWithdrawAmountValueChanged(string amountValue)
        {
            WithdrawAmountValueChanged.Invoke(amountValue);
        }

        private void OnWithdrawAmountEndEdit(string amountValue)
        {
            WithdrawAmountEndEdit.Invoke(amountValue);
        }

        private void OnEmailValueChanged(string emailValue)
        {
            EmailValueChanged.Invoke(emailValue);
        }

        private void OnEmailEndEdit(string emailValue)
        {
            EmailEndEdit.Invoke(emailValue);
        }

        private void OnConfirmEmailValueChanged(string emailValue)
        {
            ConfirmEmailValueChanged.Invoke(emailValue);
        }

        private void OnConfirmEmailEndEdit(string emailValue)
        {
            ConfirmEmailEndEdit.Invoke(emailValue);
        }

        private void OnWithdrawBalanceInfoClicked()
        {
            WithdrawBalanceInfoClicked.Invoke();
        }

        private void OnSubmitClicked()
        {
            SubmitClicked.Invoke();
        }
    }
}
