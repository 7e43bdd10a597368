/*
 * Runs the withdrawal popup. Show logs a view event with the wallet balances and the XP left to
 * the next level, then refreshes the wallet from the server and opens the view only if that call
 * succeeds. The cash and bonus-cash balances fetched there are kept in fields and used later for
 * validation. Input events from the view update the amount and the two email fields, and each
 * email change re-checks whether submit is enabled. On submit, the amount is checked against zero
 * and the cash balance, a confirmation is asked when bonus cash exists, and the withdrawal goes
 * through PaymentManager. On success, the caller's callback runs and the popup closes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.Payment.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.Payment.Withdraw
{
    public class WithdrawalPopupControllerIntent
    {
        public Action OnRequestSucceeded;
    }

    public class WithdrawalPopupController : NavViewController<WithdrawalPopupView, WithdrawalPopupControllerIntent,
        WithdrawalPopupViewIntent>
    {
        /// <summary>
        /// Total shown to the user, made of cash plus bonus cash; only _cashBalance counts as
        /// withdrawable.
        /// </summary>
        private decimal _currentBalance;
        private decimal _bonusCashBalance;
        private decimal _cashBalance;
        /// <summary>
        /// Raw text of the amount field; _withdrawAmount is parsed from it only on end edit.
        /// </summary>
        private string _withdrawAmountString;
        private int _withdrawAmount;
        private string _email;
        private string _confirmEmail;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.WithdrawAmountValueChanged += OnWithdrawAmountValueChanged;
            View.WithdrawAmountEndEdit += OnWithdrawAmountEndEdit;
            View.EmailValueChanged += OnEmailValueChanged;
            View.EmailEndEdit += OnEmailEndEdit;
            View.ConfirmEmailValueChanged += OnConfirmEmailValueChanged;
            View.ConfirmEmailEndEdit += OnConfirmEmailEndEdit;
            View.WithdrawBalanceInfoClicked += OnWithdrawBalanceInfoClicked;
            View.SubmitClicked += OnSubmitClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.WithdrawAmountValueChanged -= OnWithdrawAmountValueChanged;
            View.WithdrawAmountEndEdit -= OnWithdrawAmountEndEdit;
            View.EmailValueChanged -= OnEmailValueChanged;
            View.EmailEndEdit -= OnEmailEndEdit;
            View.ConfirmEmailValueChanged -= OnConfirmEmailValueChanged;
            View.ConfirmEmailEndEdit -= OnConfirmEmailEndEdit;
            View.WithdrawBalanceInfoClicked -= OnWithdrawBalanceInfoClicked;
            View.SubmitClicked -= OnSubmitClicked;
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            // These fields are reset on every load so values from an earlier opening do not carry
            // over; the balances are instead overwritten in ShowPopup.
            _withdrawAmountString = string.Empty;
            _withdrawAmount = 0;
            _email = string.Empty;
            _confirmEmail = string.Empty;
        }

        protected override void OnViewUnloadStarted()
        {
            Analytics.Instance.LogEvent(Analytics.EventAction.Closed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Profile, AnalyticsSchema.ControlNames.Forfeit_Cash);
            base.OnViewUnloadStarted();
        }

        public override void Show(object intent = null)
        {
            // The balances logged here are the cached wallet values from before the refresh done
            // in ShowPopup.
            Analytics.Instance.LogEvent(Analytics.EventAction.Viewed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Profile, AnalyticsSchema.ControlNames.Withdraw,
                null, null, null,
                $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.Cash)}",
                $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.BonusCash)}",
                $"{UserWalletManager.Instance.GetUserWallet(CurrencyType.VirtualCurrency)}",
                $"{ProgressionManager.Instance.UserProgression.NextLevelXp - ProgressionManager.Instance.UserProgression.CurrentXp}");
            
            try
            {
                SetControllerIntent(intent);
                // FireAndForget lets Show return before the wallet fetch ends, so this try/catch
                // covers only the synchronous part.
                ShowPopup().FireAndForget(nameof(ShowPopup));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }
        }

        private async Task ShowPopup()
        {
            var response = await UserWalletManager.Instance.GetUserWalletAsync(UserManager.Instance.UserData.UserId);
            // If there is no InternalError but Data is null, nothing is shown and nothing is
            // logged.
            if (!response.InternalError.HasValue && response.Response.Data != null)
            {
                _cashBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.Cash, response.Response.Data.Wallets);
                _bonusCashBalance = UserWalletManager.Instance.GetUserWallet(CurrencyType.BonusCash, response.Response.Data.Wallets);
                // For example, cash 20 and bonus 5 give a displayed total of 25 and a withdrawable
                // balance of 20.
                _currentBalance = _cashBalance + _bonusCashBalance;
                
                var viewIntent = new WithdrawalPopupViewIntent()
                {
                    CurrentBalance = _currentBalance,
                    WithdrawBalance = _cashBalance
                };
                ShowView(viewIntent);
            }
            else if(response.InternalError.HasValue)
            {
                Debug.LogError(response.InternalError.Value.Message);
            }
        }

        private bool IsAmountValid()
        {
            // Zero also covers empty or unparsable input, because a failed TryParse in
            // OnWithdrawAmountEndEdit stores 0.
            if (_withdrawAmount == 0)
            {
                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent()
                {
                    TitleText = "Error",
                    DescriptionText = "Withdrawal amount \nmust not be $0",
                    AcceptButtonText = "Continue"
                });
                return false;
            }

            // Only cash is compared. With cash 20 and bonus 5, an amount of 25 is rejected even
            // though the total shown is 25.
            if ((decimal)_withdrawAmount > _cashBalance)
            {
                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent()
                {
                    TitleText = "Error",
                    DescriptionText = "Withdrawal amount too high",
                    AcceptButtonText = "Continue"
                });
                return false;
            }

            return true;
        }

        private void CheckEnableSubmitButton()
        {
            // Submit is enabled only when both emails are non-empty, the first contains "@" and
            // ".", and the two match exactly under case-sensitive Equals; the amount is not part
            // of this check and is validated on submit instead.
            var isInteractable = !string.IsNullOrEmpty(_email);
            isInteractable &= !string.IsNullOrEmpty(_confirmEmail);
            isInteractable &= _email.Contains("@") && _email.Contains(".");
            isInteractable &= _email.Equals(_confirmEmail);
            View.SetSubmitButtonInteractable(isInteractable);
        }

        private void OnWithdrawAmountValueChanged(string newValue)
        {
            _withdrawAmountString = newValue;
        }

        private void OnWithdrawAmountEndEdit(string newValue)
        {
            _withdrawAmountString = newValue;
            // A failed parse leaves result at 0. Submit uses whatever value the last end edit
            // stored.
            int.TryParse(_withdrawAmountString, out var result);
            _withdrawAmount = result;
        }

        private void OnEmailValueChanged(string newValue)
        {
            _email = newValue;
            CheckEnableSubmitButton();
        }

        private void OnEmailEndEdit(string newValue)
        {
        }

        private void OnConfirmEmailValueChanged(string newValue)
        {
            _confirmEmail = newValue;
            CheckEnableSubmitButton();
        }

        private void OnConfirmEmailEndEdit(string newValue)
        {
        }

        private void OnWithdrawBalanceInfoClicked()
        {
            Analytics.Instance.LogEvent(Analytics.EventAction.Viewed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Profile, AnalyticsSchema.ControlNames.Withdrawable_Balance_Information);
            PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent()
            {
                TitleText = "Withdrawable Balance",
                DescriptionText = "Bonus cash can be used to \nparticipate in tournaments, \nbut cannot be withdrawn. \n" +
                                   "Winnings gained by using \nbonus cash can be withdrawn. \n" +
                                   "Upon withdrawal, all bonus \ncash is forfeited.",
                AcceptButtonText = "Continue"
            });
        }

        private void OnSubmitClicked()
        {
            try
            {
                if (!IsAmountValid())
                {
                    return;
                }

                // When any bonus cash exists, the request is sent only from the confirmation's
                // accept button, and the return stops it from also being sent right away.
                if (_bonusCashBalance > decimal.Zero)
                {
                    Analytics.Instance.LogEvent(Analytics.EventAction.Viewed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Profile, AnalyticsSchema.ControlNames.Forfeit_Cash);
                    PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent()
                    {
                        TitleText = "Withdrawal",
                        DescriptionText = "All bonus cash is forfeited upon \nwithdrawal. Are you sure you \nwant to proceed?",
                        AcceptButtonText = "Yes",
                        RejectButtonText = "No",
                        AcceptClicked = SendWithdrawalRequestAsync,
                        EnableRejectButton = true
                    });
                    return;
                }


                SendWithdrawalRequestAsync();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }
        }

        /// <summary>
        /// async void lets this method serve directly as the alert's AcceptClicked action, but an
        /// exception rethrown here reaches the synchronization context, not a caller.
        /// </summary>
        private async void SendWithdrawalRequestAsync()
        {
            try
            {
                var response = await PaymentManager.Instance.WithdrawAsync(_withdrawAmount, _email);
                if (response.InternalError.HasValue)
                {
                    // Error code 4 logs an extra analytics event carrying the minimum-amount
                    // message before the general handling.
                    if (response.InternalError.Value.ErrorCode == 4)
                    {
                        Analytics.Instance.LogEvent(Analytics.EventAction.Viewed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Withdraw, AnalyticsSchema.ControlNames.Error,
                            misc: new StringBuilder("")
                                .Append(Analytics.ToKvpFormat(AnalyticsSchema.EventMetadataKeys.Error_Message, "Minimum Withdrawal Amount Not Reached")).ToString());
                    }

                    // Every error goes to ErrorHandler with the "withdraw" context, and the popup
                    // stays open.
                    ErrorHandler.HandleError(response.InternalError.Value, null, null, "withdraw");
                    return;
                }

                // The order event is logged only when Data is present; the Submitted_Withdrawal
                // event and the success callback run either way.
                if (response.Response.Data != null)
                {
                    Analytics.Instance.LogEvent(Analytics.EventAction.Submitted, AnalyticsSchema.ObjectNames.Withdrawal, AnalyticsSchema.SectionNames.Profile,
                        idString: response.Response.Data.OrderId, realCash: $"{_withdrawAmount}",
                        bonusCash: $"{_bonusCashBalance}", direction: "credit");
                }
                Analytics.Instance.LogEvent(AnalyticsSchema.EventActions.Submitted_Withdrawal);

                // The success callback runs before the popup closes.
                Intent.OnRequestSucceeded?.Invoke();
                Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
