/*
 * Collects a card number, expiry and CVV in a popup. Each field is reformatted while typing and
 * when editing ends, and only values that pass length and pattern checks are kept in private
 * fields. Show resets those fields and logs a view event. The Complete button runs three
 * validators in order; each one shows an alert and marks its field on failure. When all pass, the
 * card data goes to the Cybersource Flex plugin for a transient token, the popup closes, and the
 * intent's TaskCompletionSource receives the token with the remember flag, while closing instead
 * completes it with null.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Views;
using IxbeLor.Plugins.CybersourceFlexApi;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    public partial class CreditCardDetailsPopupController : NavViewController<CreditCardDetailsPopupView, CreditCardDetailsPopupControllerIntent,
        CreditCardDetailsPopupViewIntent>
    {
        /// <summary>
        /// Groups the split card fields built in GetTokenFromCybersource before they are passed to
        /// the token request.
        /// </summary>
        private class CreditCard
        {
            public string Number { get; set; }
            public string ExpirationYear { get; set; }
            public string ExpirationMonth { get; set; }
            public string SecurityCode { get; set; }
            public string Type { get; set; }
        }

        /// <summary>
        /// Digit counts used both to pick the card type by length and to place display separators:
        /// a space goes before every fourth digit, but only up to digit 16.
        /// </summary>
        private const int RegularCardCharCount = 16;
        private const int AmexCardCharCount = 15;
        private const int SpaceAfterCardCharCount = 4;

        /// <summary>
        /// Expiry is stored as four digits in MMYY order; a slash is shown after the second digit,
        /// and months above 12 are rejected as expired.
        /// </summary>
        private const int MaxExpirationCharCount = 4;
        private const int MaxExpirationMonthValue = 12;
        private const int SlashAfterExpirationCharCount = 2;

        /// <summary>
        /// A 3-character CVV is required for Visa and MasterCard and 4 for Amex; OnCardCvvEndEdit
        /// accepts either length and IsCvvValid matches it to the card type.
        /// </summary>
        private const int CvvMaxCharCount = 3;
        private const int CvvAmexMaxCharCount = 4;

        /// <summary>
        /// Accepted values read by CompletePayment; each stays empty (or None) until its end-edit
        /// handler accepts the input, and is cleared again when later input fails.
        /// </summary>
        private string _cardNumber;
        private CreditCardType _cardType;
        private string _expirationDate;
        private string _cvv;
        private bool _rememberCard;

        /// <summary>
        /// Guards CompletePayment against re-entry while the token request is awaited; it is reset
        /// on every exit path so the button works again after a failure.
        /// </summary>
        private bool _isCompletePaymentFlowStarted;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CardNumberEndEdit += OnCardNumberEndEdit;
            View.CardNumberValueChanged += OnCardNumberValueChanged;
            View.CardExpirationEndEdit += OnCardExpirationEndEdit;
            View.CardExpirationValueChanged += OnCardExpirationValueChanged;
            View.CardCvvEndEdit += OnCardCvvEndEdit;
            View.RememberValueChanged += OnCardRememberValueChanged;
            View.CompleteButtonClicked += OnCardCompleteButtonClicked;
            View.CloseClicked += CloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CardNumberEndEdit -= OnCardNumberEndEdit;
            View.CardNumberValueChanged -= OnCardNumberValueChanged;
            View.CardExpirationEndEdit -= OnCardExpirationEndEdit;
            View.CardExpirationValueChanged -= OnCardExpirationValueChanged;
            View.CardCvvEndEdit -= OnCardCvvEndEdit;
            View.RememberValueChanged -= OnCardRememberValueChanged;
            View.CompleteButtonClicked -= OnCardCompleteButtonClicked;
            View.CloseClicked -= CloseClicked;
        }

        /// <summary>
        /// Logs the close event with the same deposit and VIP details as the view event before the
        /// base unload continues.
        /// </summary>
        protected override void OnViewUnloadStarted()
        {
            Analytics.Instance.LogEvent("closed", "pop_up", "store", "credit_card_details",
                Intent.ProductId,
                misc: new StringBuilder().Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip)).ToString());
            base.OnViewUnloadStarted();
        }

        public override void Show(object intent)
        {
            // Cleared first so a popup shown again after an earlier attempt accepts a new Complete
            // click.
            _isCompletePaymentFlowStarted = false;

            // The intent must be set before the analytics call below, which reads ProductId and
            // DepositSessionGuid from it.
            SetControllerIntent(intent);
            
            Analytics.Instance.LogEvent("viewed", "pop_up", "store", "credit_card_details",
                Intent.ProductId,
                misc: new StringBuilder().Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip)).ToString());

            // Card fields start empty on every show and remembering defaults to on; the view is
            // given that default so its toggle matches.
            _rememberCard = true;
            _cardNumber = string.Empty;
            _cardType = CreditCardType.None;
            _expirationDate = string.Empty;
            _cvv = string.Empty;

            ShowView(new CreditCardDetailsPopupViewIntent
            {
                RememberCard = _rememberCard
            });
        }

        /// <summary>
        /// Strips whitespace, regroups the digits in fours for display, and stores the number only
        /// if its length and pattern give a supported type. Sixteen digits typed as one block
        /// become four groups of four; because a space is added only while i &lt; 16, a seventeenth
        /// digit would join the last group. A 15-digit number is kept only as Amex and a 16-digit
        /// one only as Visa or MasterCard; anything else clears the number and type, which
        /// IsCardNumberValid then reports.
        /// </summary>
        private void OnCardNumberEndEdit(string fieldValue)
        {
            var numericCardNumberValue = new string(fieldValue.Where(c => !char.IsWhiteSpace(c)).ToArray());

            var cardNumberWithSpacesLogic = new StringBuilder();
            for (var i = 0; i < numericCardNumberValue.Length; i++)
            {
                if (i > 0 && i < RegularCardCharCount && i % SpaceAfterCardCharCount == 0)
                {
                    cardNumberWithSpacesLogic.Append(" ");
                }

                cardNumberWithSpacesLogic.Append(numericCardNumberValue[i]);
            }

            View.SetCardNumberValue(cardNumberWithSpacesLogic.ToString());

            if (numericCardNumberValue.Length == AmexCardCharCount)
            {
                _cardType = GetCardType(numericCardNumberValue);
                if (_cardType == CreditCardType.Amex)
                {
                    _cardNumber = numericCardNumberValue;
                    View.SetCardTypeIcon(_cardType);
                    return;
                }
            }

            if (numericCardNumberValue.Length == RegularCardCharCount)
            {
                _cardType = GetCardType(numericCardNumberValue);

                if (_cardType == CreditCardType.Visa || _cardType == CreditCardType.MasterCard)
                {
                    _cardNumber = numericCardNumberValue;
                    View.SetCardTypeIcon(_cardType);
                    return;
                }
            }

            _cardNumber = string.Empty;
            _cardType = CreditCardType.None;
        }

        /// <summary>
        /// Allows 16 characters plus one per whitespace character already present, so a number
        /// typed with three group spaces may be 19 long; anything longer is cut from the end.
        /// </summary>
        private void OnCardNumberValueChanged(string fieldValue)
        {
            var spaceCharCount = fieldValue.Count(char.IsWhiteSpace);
            var maxCharWithSpaces = RegularCardCharCount + spaceCharCount;

            if (fieldValue.Length > maxCharWithSpaces)
            {
                fieldValue = fieldValue.Substring(0, maxCharWithSpaces);
            }

            View.SetCardNumberValue(fieldValue);
        }

        /// <summary>
        /// Removes slashes and puts one back after the second digit, so "1228" and "12/28" both
        /// show as "12/28". The digits are stored only when exactly four remain, otherwise the
        /// stored date is cleared; whether they are numeric is left to IsExpirationDateOutdated.
        /// </summary>
        private void OnCardExpirationEndEdit(string fieldValue)
        {
            var numericExpirationValue = new string(fieldValue.Where(c => c != '/').ToArray());

            var expirationWithSlashLogic = new StringBuilder();
            for (var i = 0; i < numericExpirationValue.Length; i++)
            {
                if (i > 0 && i < MaxExpirationCharCount && i % SlashAfterExpirationCharCount == 0)
                {
                    expirationWithSlashLogic.Append("/");
                }

                expirationWithSlashLogic.Append(numericExpirationValue[i]);
            }

            View.SetExpirationValue(expirationWithSlashLogic.ToString());

            if (numericExpirationValue.Length == MaxExpirationCharCount)
            {
                _expirationDate = numericExpirationValue;
            }
            else
            {
                _expirationDate = string.Empty;
            }
        }

        /// <summary>
        /// Same cap as the card field: four characters plus one per slash, so "12/28" fits in five.
        /// </summary>
        private void OnCardExpirationValueChanged(string fieldValue)
        {
            var slashCharCount = fieldValue.Count(c => c == '/');
            var maxCharWithSlashes = MaxExpirationCharCount + slashCharCount;

            if (fieldValue.Length > maxCharWithSlashes)
            {
                fieldValue = fieldValue.Substring(0, maxCharWithSlashes);
            }

            View.SetExpirationValue(fieldValue);
        }

        /// <summary>
        /// Keeps a CVV of three or four characters and clears anything else; which length is right
        /// depends on the card type and is checked in IsCvvValid.
        /// </summary>
        private void OnCardCvvEndEdit(string fieldValue)
        {
            if (fieldValue.Length >= CvvMaxCharCount && fieldValue.Length <= CvvAmexMaxCharCount)
            {
                _cvv = fieldValue;
            }
            else
            {
                _cvv = string.Empty;
            }
        }

        private void OnCardRememberValueChanged(bool toggleValue)
        {
            _rememberCard = toggleValue;
        }

        private void OnCardCompleteButtonClicked()
        {
            CompletePayment();
        }

        /// <summary>
        /// Being async void, the result reaches the caller only through Intent.Tcs; failures
        /// surface as alerts and log entries.
        /// </summary>
        private async void CompletePayment()
        {
            // A click made while an earlier attempt is still awaiting the token is ignored.
            if (_isCompletePaymentFlowStarted)
                return;

            _isCompletePaymentFlowStarted = true;

            // Validators run in order and stop at the first failure, so one alert appears per
            // click; the flag must be cleared on each early return or later clicks would be
            // ignored.
            if (!IsCardNumberValid(_cardNumber))
            {
                _isCompletePaymentFlowStarted = false;
                return;
            }

            if (!IsExpirationDateValid(_expirationDate))
            {
                _isCompletePaymentFlowStarted = false;
                return;
            }

            if (!IsCvvValid(_cvv))
            {
                _isCompletePaymentFlowStarted = false;
                return;
            }

            try
            {
                var (transientToken, transientTokenError) = await GetTokenFromCybersource();
                if (!IsTransientTokenResultValid((transientToken, transientTokenError)))
                {
                    _isCompletePaymentFlowStarted = false;
                    return;
                }

                // The popup closes before the result is published, so the awaiting caller resumes
                // after this popup is gone.
                await CloseAsync();
                Intent.Tcs?.TrySetResult(new CreditCardTransactionData(transientToken, _rememberCard));
            }
            catch (Exception e)
            {
                // The flag is reset so the user can retry, then the message is logged and the same
                // exception rethrown.
                _isCompletePaymentFlowStarted = false;
                Debug.LogError(e.Message);
                throw;
            }

            _isCompletePaymentFlowStarted = false;
        }

        /// <summary>
        /// Splits the stored MMYY string into month and year ("1228" gives "12" and "28"), starts
        /// the plugin's token request with the intent's capture context, and awaits its result
        /// task, which yields a (token, error) pair. It relies on the validators having confirmed a
        /// four-character date, since Substring needs those characters.
        /// </summary>
        private async Task<(string, string)> GetTokenFromCybersource()
        {
            var cardData = new CreditCard
            {
                Number = _cardNumber,
                ExpirationMonth = _expirationDate.Substring(0, 2),
                ExpirationYear = _expirationDate.Substring(2, 2),
                SecurityCode = _cvv
            };

            var cybersourceFlex = new CybersourceFlex();

            cybersourceFlex.TransientTokenRequest(Intent.CaptureContext, cardData.Number, cardData.ExpirationMonth, cardData.ExpirationYear,
                cardData.SecurityCode);
            
            return await cybersourceFlex.TransientTokenResultTask;
        }

        /// <summary>
        /// Checks in order that a number was accepted at end-edit, that a type was detected, and
        /// that Amex is allowed by the intent; each failure highlights the number field and shows
        /// its own alert.
        /// </summary>
        private bool IsCardNumberValid(string cardNumber)
        {
            if (string.IsNullOrEmpty(cardNumber))
            {
                View.SetNumberErrorActive(true);

                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Error",
                    DescriptionText = "Invalid credit card number.",
                    AcceptButtonText = "Continue"
                });

                return false;
            }

            if (_cardType == CreditCardType.None)
            {
                View.SetNumberErrorActive(true);

                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Error",
                    DescriptionText = "Unsupported credit card type.",
                    AcceptButtonText = "Continue"
                });

                return false;
            }

            if (_cardType == CreditCardType.Amex && !Intent.IsAmexAvailable)
            {
                View.SetNumberErrorActive(true);

                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Error",
                    DescriptionText = "American Express is not\naccepted.",
                    AcceptButtonText = "Continue"
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty date (not four characters at end-edit) and a past or unparsable one share the
        /// same alert.
        /// </summary>
        private bool IsExpirationDateValid(string expirationDate)
        {
            if (string.IsNullOrEmpty(expirationDate) || IsExpirationDateOutdated(expirationDate))
            {
                View.SetExpirationErrorActive(true);

                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Error",
                    DescriptionText = "Invalid expiration date.",
                    AcceptButtonText = "Continue"
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, the test requires 4 characters for Amex and 3
        /// for Visa or MasterCard; for any other type only a non-empty CVV is required, though
        /// IsCardNumberValid has already rejected type None.
        /// </summary>
        private bool IsCvvValid(string cvv)
        {
            if (string.IsNullOrEmpty(cvv) ||
                _cardType == CreditCardType.Amex && cvv.Length != CvvAmexMaxCharCount ||
                (_cardType == CreditCardType.Visa || _cardType == CreditCardType.MasterCard) && cvv.Length != CvvMaxCharCount)
            {
                View.SetCvvErrorActive(true);

                PopupNavManager.Instance.ShowPopup<AlertPopupController>(new AlertPopupIntent
                {
                    TitleText = "Error",
                    DescriptionText = "Invalid СVV.",
                    AcceptButtonText = "Continue"
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-empty token counts as success even if an error is also present; otherwise the
        /// error, or the absence of both, is logged and the attempt fails.
        /// </summary>
        private bool IsTransientTokenResultValid((string token, string error) tokenResult)
        {
            if (!string.IsNullOrEmpty(tokenResult.token))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(tokenResult.error))
            {
                Debug.LogError($"[TRANSIENT TOKEN ERROR]Error getting transient token : {tokenResult.error}");
                return false;
            }

            Debug.LogError("No token and error data available");
            return false;
        }

        /// <summary>
        /// Patterns are tried in the order Visa, MasterCard, Amex. Visa is 4 followed by 12 or 15
        /// digits, MasterCard a 51–55 or 2221–2720 prefix plus 12 digits, and Amex 34 or 37 plus 13
        /// digits. Callers pass only 15- or 16-digit strings.
        /// </summary>
        private CreditCardType GetCardType(string cardNumber)
        {
            var visaMatch = Regex.Match(cardNumber, @"^4[0-9]{12}(?:[0-9]{3})?$");
            if (visaMatch.Success)
            {
                return CreditCardType.Visa;
            }

            var masterCardMatch = Regex.Match(cardNumber, "^(?:5[1-5][0-9]{2}|222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720)[0-9]{12}$");
            if (masterCardMatch.Success)
            {
                return CreditCardType.MasterCard;
            }

            var amexMatch = Regex.Match(cardNumber, @"^3[47][0-9]{13}$");
            if (amexMatch.Success)
            {
                return CreditCardType.Amex;
            }

            return CreditCardType.None;
        }

        /// <summary>
        /// Returns true when the date is past, the month exceeds 12, or either part failed to
        /// parse.
        /// </summary>
        private bool IsExpirationDateOutdated(string expirationDate)
        {
            var cYear = 0;
            var cMonth = 0;

            if (int.TryParse(expirationDate.Substring(SlashAfterExpirationCharCount, 2), out cYear))
            {
                var currentYear = DateTime.UtcNow.Year;
                // currentYear / 100 * 100 gives the first year of the current century, and the two
                // stored digits are added to it; a result before the current year is expired.
                cYear = (currentYear / 100 * 100) + cYear;
                if (cYear < currentYear)
                {
                    return true;
                }
            }

            if (int.TryParse(expirationDate.Substring(0, 2), out cMonth))
            {
                if (cMonth > MaxExpirationMonthValue)
                {
                    return true;
                }

                // In the current year a month before the current one is expired, while the current
                // month itself still counts as valid.
                if (cYear == DateTime.UtcNow.Year)
                {
                    if (cMonth < DateTime.UtcNow.Month)
                    {
                        return true;
                    }
                }
            }

            // Zero means a part did not parse, because a parsed year always has the century added;
            // a month of "00" also parses to zero and is rejected here.
            if (cYear == 0 || cMonth == 0)
            {
                Debug.LogError("Expiration date wasn't parsed successfully");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the popup and then completes the intent's source with null, meaning no card data
        /// was produced; a close failure is logged and the null result is still set.
        /// </summary>
        private async void CloseClicked()
        {
            try
            {
                await CloseAsync();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            Intent.Tcs.TrySetResult(null);
        }
    }
}
