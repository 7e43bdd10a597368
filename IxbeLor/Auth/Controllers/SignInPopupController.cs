/*
 * Runs a phone-number sign-in popup. Show fills parallel country lists and preselects the US
 * entry, and view events feed handlers that format the typed number and track the chosen country.
 * Send code checks that the number is a valid E.164 string for the selected region, then asks the
 * auth manager to send a code. Once the code field holds six characters, phone and code are
 * exchanged for a token, and GetUserInfo loads the user. On success the popup closes and the
 * intent's OnLogin runs.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Auth.Data;
using IxbeLor.Auth.Managers;
using IxbeLor.Auth.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.User.Managers;
using PhoneNumbers;
using UnityEngine;

namespace IxbeLor.Auth.Controllers
{
    /// <summary>
    /// Set by the caller. OnLogin runs after a successful sign-in and close, and
    /// SourceScreenForEvents is passed to the analytics events.
    /// </summary>
    public class SignInPopupControllerIntent
    {
        public Action OnLogin;
        public string SourceScreenForEvents;
    }

    public class SignInPopupController : NavViewController<SignInPopupView, SignInPopupControllerIntent,
        SignInPopupViewIntent>
    {
        /// <summary>
        /// Parallel lists: index i in each names the same country, and _countryDroDownValue reads
        /// from all three.
        /// </summary>
        private List<string> _countryNames;
        private List<string> _countryPhoneCodes;
        private List<string> _countryCodes;
        /// <summary>
        /// Holds the number from the send-code event after stripping spaces and dashes. It is
        /// reused for the token exchange and cleared when sending fails.
        /// </summary>
        private string _phoneNumber;
        private int _countryDroDownValue;
        private string _codeInputFieldText;

        /// <summary>
        /// Each event added here is removed in UnsubscribeFromEvents, so the two lists must change
        /// together.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.SendCodeButtonClicked += OnSendCodeButtonClicked;
            View.CountryValueChanged += OnCountryValueChanged;
            View.CodeChanged += OnCodeChanged;
            View.PhoneNumberChanged += OnPhoneNumberChanged;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.SendCodeButtonClicked -= OnSendCodeButtonClicked;
            View.CountryValueChanged -= OnCountryValueChanged;
            View.CodeChanged -= OnCodeChanged;
            View.PhoneNumberChanged -= OnPhoneNumberChanged;
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            View.StopAllCoroutines();
        }

        /// <summary>
        /// The intent is set first because the analytics call reads it. The lists are recreated
        /// because ConfigureViewIntent appends to them.
        /// </summary>
        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            MonoSingleton<Analytics>.Instance.LogEvent(
                "viewed",
                "pop_up",
                Intent.SourceScreenForEvents,
                "sign_in");

            _phoneNumber = string.Empty;
            // The country index is reset to 0 here. It changes only through OnCountryValueChanged.
            _countryDroDownValue = 0;
            _codeInputFieldText = string.Empty;
            _countryNames = new List<string>();
            _countryPhoneCodes = new List<string>();
            _countryCodes = new List<string>();

            ShowView(ConfigureViewIntent());
        }

        private SignInPopupViewIntent ConfigureViewIntent()
        {
            foreach (var country in GameServiceManager.Instance.Countries)
            {
                _countryNames.Add(country.Name);
                _countryPhoneCodes.Add(country.PhoneCode);
                _countryCodes.Add(country.Code);
            }

            // Falls back to position 0 when no "US" code is present.
            var initialCountryDropDownPosition = 0;
            for (var i = 0; i < _countryCodes.Count; i++)
            {
                if (_countryCodes[i] == "US")
                {
                    initialCountryDropDownPosition = i;
                    break;
                }
            }

            return new SignInPopupViewIntent()
            {
                CountryNames = _countryNames,
                CountryPhoneCodes = _countryPhoneCodes,
                CountryCodes = _countryCodes,
                InitialCountryDropDownPosition = initialCountryDropDownPosition
            };
        }

        /// <summary>
        /// Formats the typed number the same way as the registration popup, but takes the country
        /// index from the event argument. The formatter is fed the calling code, then the digits of
        /// the input, and the prefix plus one leading non-digit are dropped before the view is
        /// updated.
        /// </summary>
        private void OnPhoneNumberChanged(int dropdownValue, string phoneNumber, string phoneCode)
        {
            var phoneUtil = PhoneNumberUtil.GetInstance();
            // Create an AsYouTypeFormatter for the region where the phone number is from, e.g. "US"
            var formatter = phoneUtil.GetAsYouTypeFormatter(_countryCodes[dropdownValue]);

            for (var i = 0; i < phoneCode.Length; i++)
            {
                formatter.InputDigit(phoneCode[i]);
            }

            var formattedNumber = "";
            for (var i = 0; i < phoneNumber.Length; i++)
            {
                if (char.IsDigit(phoneNumber[i]))
                {
                    formattedNumber = formatter.InputDigit(phoneNumber[i]);
                }
            }

            if (formattedNumber.Length > phoneCode.Length)
            {
                formattedNumber = formattedNumber.Substring(phoneCode.Length);
                
                if (!char.IsDigit(formattedNumber[0]))
                {
                    formattedNumber = formattedNumber.Substring(1);
                }
                
                View.SetPhoneNumberFormatted(formattedNumber);
            }
        }

        /// <summary>
        /// Stores the index and sets the validator asset's PhoneNumberReference from the selected
        /// country's code and phone code.
        /// </summary>
        private void OnCountryValueChanged(int dropDownValue)
        {
            _countryDroDownValue = dropDownValue;
            var validator = Resources.Load<TMP_PhoneNumberValidator>("TMP_PhoneNumberValidator");
            validator.PhoneNumberReference = PhoneNumberUtil.GetInstance()
                .GetPhoneNumberReference(_countryCodes[dropDownValue], _countryPhoneCodes[dropDownValue]);
        }

        /// <summary>
        /// Caches the raw number from the view, then runs the async send flow.
        /// </summary>
        private void OnSendCodeButtonClicked(string phoneNumber)
        {
            _phoneNumber = phoneNumber;
            OnSendCodeButtonClicked();
        }

        /// <summary>
        /// Validates the number first: spaces and dashes are removed, and the result must be valid
        /// for the region and equal its E.164 form. Otherwise the invalid-number popup is shown and
        /// nothing is sent.
        /// </summary>
        private async void OnSendCodeButtonClicked()
        {
            try
            {
                _phoneNumber = _phoneNumber.Replace(" ", string.Empty);
                _phoneNumber = _phoneNumber.Replace("-", string.Empty);
                
                var phoneNumberObj = PhoneNumberUtil.GetInstance().Parse(_phoneNumber, _countryCodes[_countryDroDownValue]);
                var expectedPhoneNumber = PhoneNumberUtil.GetInstance().Format(phoneNumberObj, PhoneNumberFormat.E164);

                if (!PhoneNumberUtil.GetInstance().IsValidNumber(phoneNumberObj) || !expectedPhoneNumber.Equals(_phoneNumber))
                {
                    throw new NumberParseException(ErrorType.INVALID_COUNTRY_CODE, "");
                }
            }
            catch (NumberParseException e)
            {
                Debug.Log("Ignored exception : " + e.Message);

                PopupNavManager.Instance.ShowInfoPopup(
                    "Error", "Invalid phone number.",
                    "Continue",
                    () => 
                    {
                    }
                );

                return;
            }

            LazySingleton<LoadingHUDManager>.Instance.Show();

            try
            {
                // The HUD is hidden after this await returns or in the catch below.
                var result = await LazySingleton<AuthManager>.Instance.SendPhoneNumberAsync(_phoneNumber);

                LazySingleton<LoadingHUDManager>.Instance.Hide();

                if (result.InternalError != null)
                {
                    // On an error the phone is cleared and the code input disabled. No retry
                    // callback is passed, so the user has to enter the number again.
                    _phoneNumber = "";
                    View.ResetPhoneInputField();
                    View.DisableCodeInputField();

                    ErrorHandler.HandleError(result.InternalError.Value, null, null, "sign_in");
                    
                    return;
                }

                // Tells the view the code was sent.
                View.OnPhoneNumberSend();
            }
            catch (Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }

        private void OnCodeChanged(string codeInputFieldText)
        {
            _codeInputFieldText = codeInputFieldText;

            OnCodeChanged();
        }

        /// <summary>
        /// Does nothing until the code is exactly six characters long, then exchanges phone and
        /// code for a token. Errors reset the code field and offer a retry that runs this method
        /// again.
        /// </summary>
        private async void OnCodeChanged()
        {
            try
            {
                if (_codeInputFieldText.Length == 6)
                {
                    View.OnCodeChangeValidValue();
                    LazySingleton<LoadingHUDManager>.Instance.Show();

                    var result = await LazySingleton<AuthManager>.Instance.ConnectTokenAsync(
                        true,
                        GrantType.PhoneNumberToken,
                        _phoneNumber,
                        _codeInputFieldText);

                    LazySingleton<LoadingHUDManager>.Instance.Hide();

                    if (result.InternalError != null)
                    {
                        View.ResetCodeInputFieldText();
                        ErrorHandler.HandleError(result.InternalError.Value, () =>
                        {
                            OnCodeChanged();
                        }, null, "sign_in");
                        return;
                    }

                    // GetUserInfo is started without await. Its own try and catch handle any
                    // failure.
                    GetUserInfo();
                }
            }
            catch (Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Loads the user with the same flag the registration flow uses. Success requires non-null
        /// response data, and both an internal error and missing data offer a retry that calls this
        /// method again.
        /// </summary>
        private async void GetUserInfo()
        {
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();

                var result = await LazySingleton<UserManager>.Instance.GetUserInfoAsync(true);

                LazySingleton<LoadingHUDManager>.Instance.Hide();

                if (result.InternalError != null)
                {
                    ErrorHandler.HandleError(result.InternalError.Value, () =>
                    {
                        GetUserInfo();
                    }, null, "sign_in");

                    return;
                }

                if (result.Response.Data != null)
                {
                    MonoSingleton<Analytics>.Instance.LogEvent(
                        "signed_in",
                        "app",
                        Intent.SourceScreenForEvents);

                    // The popup closes before OnLogin runs. The registration popup's callback
                    // relies on this when it closes itself and forwards the sign-in.
                    Close();
                    Intent.OnLogin?.Invoke();
                }

                else
                {
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), () =>
                    {
                        GetUserInfo();
                    }, null, "sign_in");
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged after hiding the HUD.
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }
    }
}
