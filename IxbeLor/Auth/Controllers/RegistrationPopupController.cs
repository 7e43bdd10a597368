/*
 * Drives a registration popup. Show resets the form state, fills the country, year and day lists
 * from the game's country list and today's date, and hands them to the view as its intent. View
 * events feed handlers that cache field text and dropdown indexes, and the year and month handlers
 * rebuild the day list to match the chosen month's length. Send code checks the cached fields, the
 * phone number, a five-character zip at the US position and the minimum age, then calls the
 * registration manager. A six-character code is then exchanged for a token, user info is loaded,
 * completion is logged and the popup closes.
 */
using IxbeLor.Auth.Data;
using IxbeLor.Auth.Managers;
using IxbeLor.Auth.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using static IxbeLor.Core.Utils.Country;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.User.Communication;
using IxbeLor.User.Managers;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace IxbeLor.Auth.Controllers
{
    public class RegistrationPopupController : NavViewController<RegistrationPopupView, RegistrationPopupControllerIntent,
        RegistrationPopupViewIntent>
    {
        /// <summary>
        /// A birthday later than the current moment minus this many years is rejected in the
        /// send-code flow.
        /// </summary>
        private const int MinAge = 18;

        /// <summary>
        /// The three country lists are parallel: index i in each refers to the same country, and
        /// the country dropdown index is used to read all of them.
        /// </summary>
        private List<string> _countryNames;
        private List<string> _countryPhoneCodes;
        private List<string> _countryCodes;
        /// <summary>
        /// Holds years from the current one down to 1922, newest first, so year dropdown index 0 is
        /// the current year.
        /// </summary>
        private List<int> _years;
        /// <summary>
        /// Holds day numbers 1..N for the chosen month and year. The year and month handlers clear
        /// and refill this same list instance and pass it to the view.
        /// </summary>
        private List<int> _days;
        /// <summary>
        /// Dropdown index i stands for month i + 1, which is how the handlers and the birth date
        /// construction convert it.
        /// </summary>
        private readonly List<string> _months = new List<string>
        {
            "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12"
        };

        /// <summary>
        /// Holds the user data returned by a successful registration response.
        /// </summary>
        private UserCommonData _user;
        /// <summary>
        /// Holds the phone number from the send-code event. Spaces and dashes are stripped before
        /// validation, and the same value is later used for the token exchange. It is cleared when
        /// registration fails.
        /// </summary>
        private string _phoneNumberFinal;
        private string _codeInputFieldText;
        /// <summary>
        /// Index into the parallel country lists, set by OnCountryValueChanged. It is not reset in
        /// Show.
        /// </summary>
        private int _countryDroDownValue;
        /// <summary>
        /// A value of -1 means the user has not picked that part of the birthday yet. Show sets all
        /// three to -1.
        /// </summary>
        private int _yearDropDownValue;
        private int _monthDropDownValue;
        private int _dayDropDownValue;
        /// <summary>
        /// These counts include the '--' entry, so Options - 1 is the '--' index. For example, 31
        /// days give 32 options with '--' at index 31.
        /// </summary>
        private int _yearDropDownOptions;
        private int _monthDropDownOptions;
        private int _dayDropDownOptions;
        private string _name;
        private string _lastName;
        private string _email;
        private string _zipCode;
        private string _phone;
        /// <summary>
        /// Index of "US" in the country lists. It is both the initial dropdown selection and the
        /// condition for requiring a five-character zip code.
        /// </summary>
        private int _initialCountryDropDownPosition;

        /// <summary>
        /// Each view event wired here is removed in UnsubscribeFromEvents, so the two lists must
        /// stay in step when events are added or removed.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.CountryValueChanged += OnCountryValueChanged;
            View.YearValueChanged += OnYearValueChanged;
            View.MonthValueChanged += OnMonthValueChanged;
            View.DayValueChanged += OnDayValueChanged;
            View.NameEndEdit += OnNameEndEdit;
            View.LastNameEndEdit += OnLastNameEndEdit;
            View.EmailEndEdit += OnEmailEndEdit;
            View.ZipCodeEndEdit += OnZipCodeEndEdit;
            View.SendCodeButtonClicked += OnSendCodeButtonClicked;
            View.CodeChanged += OnCodeChanged;
            View.LoginClicked += OnLoginClicked;
            View.PhoneNumberChanged += OnPhoneNumberChanged;
            View.OnCloseClicked += OnCloseClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.CountryValueChanged -= OnCountryValueChanged;
            View.YearValueChanged -= OnYearValueChanged;
            View.MonthValueChanged -= OnMonthValueChanged;
            View.DayValueChanged -= OnDayValueChanged;
            View.NameEndEdit -= OnNameEndEdit;
            View.LastNameEndEdit -= OnLastNameEndEdit;
            View.EmailEndEdit -= OnEmailEndEdit;
            View.ZipCodeEndEdit -= OnZipCodeEndEdit;
            View.SendCodeButtonClicked -= OnSendCodeButtonClicked;
            View.CodeChanged -= OnCodeChanged;
            View.LoginClicked -= OnLoginClicked;
            View.PhoneNumberChanged -= OnPhoneNumberChanged;
            View.OnCloseClicked -= OnCloseClicked;
        }

        /// <summary>
        /// Stops coroutines running on the view once its unload begins.
        /// </summary>
        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            View.StopAllCoroutines();
        }

        /// <summary>
        /// The intent has to be set first because the analytics call and ConfigureViewIntent both
        /// read Intent.
        /// </summary>
        public override void Show(object intent)
        {
            SetControllerIntent(intent);

            MonoSingleton<Analytics>.Instance.LogEvent(
                "viewed",
                "pop_up",
                Intent.SourceForEvents,
                "registration");

            // Marks year, month and day as not chosen, which IsInputDataValid reports as a
            // birthday error until the user picks them.
            _yearDropDownValue = -1;
            _monthDropDownValue = -1;
            _dayDropDownValue = -1;
            _phoneNumberFinal = string.Empty;
            _codeInputFieldText = string.Empty;

            _name = string.Empty;
            _lastName = string.Empty;
            _email = string.Empty;
            _zipCode = string.Empty;
            _phone = string.Empty;

            // New lists are created on each Show because ConfigureViewIntent appends to them;
            // reusing the old ones would duplicate entries.
            _countryNames = new List<string>();
            _countryPhoneCodes = new List<string>();
            _countryCodes = new List<string>();
            _years = new List<int>();
            _days = new List<int>();

            ShowView(ConfigureViewIntent());
        }

        /// <summary>
        /// Fills the country and date lists, records the US position and the option counts, and
        /// returns a view intent that references these same lists.
        /// </summary>
        private RegistrationPopupViewIntent ConfigureViewIntent()
        {
            foreach (var country in GameServiceManager.Instance.Countries)
            {
                _countryNames.Add(country.Name);
                _countryPhoneCodes.Add(country.PhoneCode);
                _countryCodes.Add(country.Code);
            }

            // Takes the first "US" match. If there is none, the field keeps its previous value,
            // which is 0 on a new instance.
            for (var i = 0; i < _countryCodes.Count; i++)
            {
                if (_countryCodes[i] == "US")
                {
                    _initialCountryDropDownPosition = i;
                    break;
                }
            }

            // If the current year is Y, this loop adds Y - 1922 + 1 entries.
            for (var i = DateTime.Today.Year; i >= 1922; i--)
            {
                _years.Add(i);
            }

            // No month is chosen yet, so the first day list uses the current month's length. A
            // 30-day month gives 30 days and 31 options.
            var daysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);

            _days.Clear();
            for (var i = 1; i <= daysInMonth; i++)
            {
                _days.Add(i);
            }

            _yearDropDownOptions = _years.Count + 1; // no '--' option in the lists: its index is one past the last
            _monthDropDownOptions = _months.Count + 1;
            _dayDropDownOptions = _days.Count + 1;

            // The view receives references to the controller's lists, not new lists.
            return new RegistrationPopupViewIntent()
            {
                CountryNames = _countryNames,
                CountryPhoneCodes = _countryPhoneCodes,
                CountryCodes = _countryCodes,
                Years = _years,
                Months = _months,
                Days = _days,
                InitialCountryDropDownPosition = _initialCountryDropDownPosition,
                ShowCloseButton = Intent.ShowCloseButton,
            };
        }

        /// <summary>
        /// Reformats the typed number for the selected country. The calling-code characters go into
        /// the as-you-type formatter first, then every digit of the typed text, with non-digits
        /// skipped. Only the formatter's output after the last digit is kept.
        /// </summary>
        private void OnPhoneNumberChanged(string phoneNumber, string phoneCode)
        {
            _phone = phoneNumber;

            var phoneUtil = PhoneNumberUtil.GetInstance();
            // Create an AsYouTypeFormatter for the region where the phone number is from, e.g. "US"
            var formatter = phoneUtil.GetAsYouTypeFormatter(_countryCodes[_countryDroDownValue]);

            for (var i = 0; i < phoneCode.Length; i++)
            {
                formatter.InputDigit(phoneCode[i]);
            }

            var formattedNumber = "";
            for (var i = 0; i < _phone.Length; i++)
            {
                if (char.IsDigit(_phone[i]))
                {
                    formattedNumber = formatter.InputDigit(_phone[i]);
                }
            }

            // The first phoneCode.Length characters of the output are dropped as the code prefix,
            // then one leading non-digit such as a separator. The view is updated only when
            // something remains after the prefix.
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
        /// Stores the index and sets PhoneNumberReference on the validator asset loaded from
        /// Resources from the selected country's code and phone code.
        /// </summary>
        private void OnCountryValueChanged(int dropDownValue)
        {
            _countryDroDownValue = dropDownValue;
            var validator = Resources.Load<TMP_PhoneNumberValidator>("TMP_PhoneNumberValidator");
            validator.PhoneNumberReference = PhoneNumberUtil.GetInstance()
                .GetPhoneNumberReference(_countryCodes[dropDownValue], _countryPhoneCodes[dropDownValue]);
        }

        /// <summary>
        /// The end-edit handlers only cache text. Validation waits until send code is pressed.
        /// </summary>
        private void OnNameEndEdit(string newValue)
        {
            _name = newValue;
        }

        private void OnLastNameEndEdit(string newValue)
        {
            _lastName = newValue;
        }

        private void OnEmailEndEdit(string newValue)
        {
            _email = newValue;
        }

        private void OnZipCodeEndEdit(string newValue)
        {
            _zipCode = newValue;
        }

        /// <summary>
        /// Rebuilds the day list for the new year while keeping the chosen day where it still
        /// exists. For example, day 31 chosen with February and a new year: the list becomes 28 or
        /// 29 days, and the day is clamped to the last one.
        /// </summary>
        private void OnYearValueChanged(int yearDropDownValue)
        {
            _yearDropDownValue = yearDropDownValue;

            // '--' selected
            if (_yearDropDownValue == _yearDropDownOptions - 1)
            {
                return;
            }

            // the currently selected day in the previous selected month
            var currentlySelectedDay = -1;

            // is it a day value, and not '--' ?
            if (_dayDropDownValue != _dayDropDownOptions - 1)
            {
                // When no day has been chosen (-1), index 0 is read, so the remembered day becomes
                // 1. It is not written back below because _dayDropDownValue stays -1.
                currentlySelectedDay = _days[_dayDropDownValue >= 0 ? _dayDropDownValue : 0];
            }

            // Month is resolved as follows: '--' uses the current month, not chosen (-1 + 1 = 0)
            // falls back to 1, and otherwise index + 1. For example, index 1 gives February.
            var monthValue = _monthDropDownValue == _monthDropDownOptions - 1
                ? DateTime.Now.Month
                : _monthDropDownValue + 1 > 0
                    ? _monthDropDownValue + 1
                    : 1;

            // A leap year with February gives 29 here, and a non-leap year gives 28.
            var daysInMonth = DateTime.DaysInMonth(_years[_yearDropDownValue], monthValue);

            _days.Clear();
            for (var i = 1; i <= daysInMonth; i++)
            {
                _days.Add(i);
            }

            // The option count is refreshed so the '--' index checks keep pointing one past the
            // new last day.
            _dayDropDownOptions = _days.Count + 1;

            // it could be that the new month does not have enough days, e.g. 31 days in Jun, 28 in Feb
            if (currentlySelectedDay > daysInMonth)
            {
                currentlySelectedDay = daysInMonth; // we have to set the last possible value
            }

            // update the UI with new day options (based on the new selects months/years)
            View.SetDayDropDownOptions(_days);

            // setting '--' as default value
            var newDatDropDownValue = _dayDropDownOptions - 1;

            // finding the day index in the new date drop down
            for (var i = 0; i < _days.Count; i++)
            {
                // Matches the remembered day number against the new list. If nothing matches, the
                // day index stays at '--'.
                if (currentlySelectedDay == _days[i])
                {
                    newDatDropDownValue = i;
                    break;
                }
            }

            // was '--' not selected in this drop down ?
            if (_dayDropDownValue != -1)
            {
                // The index is written back only when the user had picked a day, so an untouched
                // day dropdown stays unset.
                _dayDropDownValue = newDatDropDownValue;
                View.SetDayDropDownValueWithoutNotify(_dayDropDownValue);
            }

            // Clears the birthday error if all three parts now hold real values.
            CheckBirthdayDateErrorFixed();
        }

        /// <summary>
        /// Does the same day-list rebuild as the year handler, but driven by the new month. The
        /// month index is used directly as month - 1.
        /// </summary>
        private void OnMonthValueChanged(int monthDropDownValue)
        {
            _monthDropDownValue = monthDropDownValue;

            // '--' selected
            if (_monthDropDownValue == _monthDropDownOptions - 1)
            {
                return;
            }

            // the currently selected day in the previous selected month
            var currentlySelectedDay = -1;

            // is it a day value, and not '--' ?
            if (_dayDropDownValue != _dayDropDownOptions - 1)
            {
                currentlySelectedDay = _days[_dayDropDownValue >= 0 ? _dayDropDownValue : 0];
            }

            // An unchosen year (-1) is treated as index 0, the current year. The '--' year index
            // also resolves to the current year.
            var yearValue = _yearDropDownValue == -1 ? 0 : _yearDropDownValue;
            var daysInMonth = DateTime.DaysInMonth(
                yearValue == _yearDropDownOptions - 1
                    ? DateTime.Now.Year
                    : _years[yearValue],
                _monthDropDownValue + 1);

            // Both year and month handlers refill the same _days instance, so any reference to it
            // sees the new contents.
            _days.Clear();
            for (var i = 1; i <= daysInMonth; i++)
            {
                _days.Add(i);
            }

            _dayDropDownOptions = _days.Count + 1;

            // it could be that the new month does not have enough days, e.g. 31 days in Jun, 28 in Feb
            if (currentlySelectedDay > daysInMonth)
            {
                currentlySelectedDay = daysInMonth; // we have to set the last possible value
            }

            // update the UI with new day options (based on the new selects months/years)
            View.SetDayDropDownOptions(_days);

            // setting '--' as default value
            var newDatDropDownValue = _dayDropDownOptions - 1;

            // finding the day index in the new date drop down
            for (var i = 0; i < _days.Count; i++)
            {
                if (currentlySelectedDay == _days[i])
                {
                    newDatDropDownValue = i;
                    break;
                }
            }

            // was '--' not selected in this drop down ?
            if (_dayDropDownValue != -1 && _dayDropDownValue >= _days.Count - 1)
            {
                // Moves the day index to the matched or clamped day and updates the view with
                // SetDayDropDownValueWithoutNotify.
                _dayDropDownValue = newDatDropDownValue;
                View.SetDayDropDownValueWithoutNotify(_dayDropDownValue);
            }

            CheckBirthdayDateErrorFixed();
        }

        private void OnDayValueChanged(int dayDropDownValue)
        {
            // A day change does not alter month lengths, so no list rebuild is needed. It only
            // stores the index and rechecks the birthday error.
            _dayDropDownValue = dayDropDownValue;

            // '--' selected
            if (_dayDropDownValue == _dayDropDownOptions - 1)
            {
                return;
            }

            CheckBirthdayDateErrorFixed();
        }

        /// <summary>
        /// Checks every cached field and turns on the error for each failing one instead of
        /// stopping at the first, so all problems show at once. The local flag becomes true when
        /// any check fails, and the method returns its negation.
        /// </summary>
        private bool IsInputDataValid()
        {
            var valid = false;

            // Clears the birthday error first so that it reappears only if a part is still unset.
            View.EnableError("birthdayError", false);

            if (_name == "")
            {
                View.EnableError("firstNameError", true);
                valid = true;
            }

            if (_lastName == "")
            {
                View.EnableError("lastNameError", true);
                valid = true;
            }

            if (_yearDropDownValue == -1 ||
                _monthDropDownValue == -1 ||
                _dayDropDownValue == -1)
            {
                View.EnableError("birthdayError", true);
                valid = true;
            }

            // Uses IsValidEmail, which also rejects whitespace-only text.
            if (_email == "" || !IsValidEmail(_email))
            {
                View.EnableError("emailError", true);
                valid = true;
            }

            if (_countryDroDownValue == -1)
            {
                View.EnableError("countryError", true);
                valid = true;
            }

            if (_zipCode == "")
            {
                View.EnableError("zipCodeError", true);
                valid = true;
            }

            if (_phone == "")
            {
                View.EnableError("phoneError", true);
                valid = true;
            }

            return !valid;
        }

        /// <summary>
        /// Public entry from the view: logs the click, caches the raw number, then runs the async
        /// flow.
        /// </summary>
        public void OnSendCodeButtonClicked(string phoneNumber)
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                "clicked",
                "send_code",
                "registration");

            _phoneNumberFinal = phoneNumber;

            OnSendCodeButtonClicked();
        }

        /// <summary>
        /// Runs its checks in order: fields, phone format, US zip length, minimum age. Only then
        /// does it call registration. Each failed check shows an info popup and returns.
        /// </summary>
        private async void OnSendCodeButtonClicked()
        {
            if (IsInputDataValid())
            {
                // Removes spaces and dashes so the string can be compared with the E.164 form.
                _phoneNumberFinal = _phoneNumberFinal.Replace(" ", string.Empty);
                _phoneNumberFinal = _phoneNumberFinal.Replace("-", string.Empty);

                try
                {
                    var phoneNumberObj = PhoneNumberUtil.GetInstance().Parse(_phoneNumberFinal, _countryCodes[_countryDroDownValue]);
                    // The number must be valid for the selected region and already equal its E.164
                    // form: '+', country code and digits, with no separators. A mismatch is thrown
                    // as NumberParseException so the same catch shows the popup.
                    var expectedPhoneNumber = PhoneNumberUtil.GetInstance().Format(phoneNumberObj, PhoneNumberFormat.E164);

                    if (!PhoneNumberUtil.GetInstance().IsValidNumber(phoneNumberObj) || !expectedPhoneNumber.Equals(_phoneNumberFinal))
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
                        () => { });

                    return;
                }

                // A five-character zip code is required only when the selected country is the US
                // position.
                if (_countryDroDownValue == _initialCountryDropDownPosition && _zipCode.Length != 5)
                {
                    PopupNavManager.Instance.ShowInfoPopup(
                        "Error", "Invalid zip code.",
                        "Continue",
                        () => { });
                    return;
                }

                // The day comes from the current day list, which the year and month handlers keep
                // sized to the chosen month.
                var birthDate = new DateTime(_years[_yearDropDownValue], (_monthDropDownValue + 1), _days[_dayDropDownValue]);
                
                // DateTime.Now includes the time of day while birthDate is at midnight. So a
                // birthday exactly 18 years ago today passes, and one a day later is rejected.
                if (birthDate > DateTime.Now.AddYears(-MinAge))
                {
                    PopupNavManager.Instance.ShowInfoPopup(
                        "Error", $"You must be {MinAge} years or\nolder in order to proceed.",
                        "Continue",
                        () => { });
                    return;
                }

                // The HUD is hidden after the await returns or in the catch.
                LazySingleton<LoadingHUDManager>.Instance.Show();

                try
                {
                    var result = await LazySingleton<RegistrationManager>.Instance.RegisterAsync(_name, _lastName, _email, _phoneNumberFinal, _countryCodes[_countryDroDownValue], _zipCode, birthDate);

                    LazySingleton<LoadingHUDManager>.Instance.Hide();

                    // On an internal error, the phone and code inputs are reset so the user must
                    // re-enter them. The retry callback runs this method again.
                    if (result.InternalError != null)
                    {
                        _phoneNumberFinal = "";
                        View.ResetPhoneInputField();
                        View.DisableCodeInputField();

                        ErrorHandler.HandleError(result.InternalError.Value, () =>
                        {
                            OnSendCodeButtonClicked();
                        }, null, "registration");

                        return;
                    }

                    // A response with no data is reported as the humanized internal error for -1,
                    // with the same reset and retry.
                    if (result.Response.Data != null)
                    {
                        _user = result.Response.Data;

                        View.OnRegistrationDataSend();
                    }

                    else
                    {
                        _phoneNumberFinal = "";
                        View.ResetPhoneInputField();
                        View.DisableCodeInputField();

                        ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), () =>
                        {
                            OnSendCodeButtonClicked();
                        }, null, "registration");
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from registration are only logged after hiding the HUD; no popup
                    // is shown.
                    LazySingleton<LoadingHUDManager>.Instance.Hide();
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Caches the code text and tries the exchange on every change.
        /// </summary>
        private void OnCodeChanged(string codeInputFieldText)
        {
            _codeInputFieldText = codeInputFieldText;

            OnCodeChanged();
        }

        /// <summary>
        /// The exchange starts only when the text is exactly six characters long. Any other length
        /// does nothing.
        /// </summary>
        private async void OnCodeChanged()
        {
            if (_codeInputFieldText.Length == 6)
            {
                View.OnValidCodeLengthDetected();

                LazySingleton<LoadingHUDManager>.Instance.Show();

                try
                {
                    var result = await LazySingleton<AuthManager>.Instance.ConnectTokenAsync(
                        false,
                        GrantType.PhoneNumberToken,
                        _phoneNumberFinal,
                        _codeInputFieldText);

                    LazySingleton<LoadingHUDManager>.Instance.Hide();

                    if (result.InternalError != null)
                    {
                        // Clears the code input and offers a retry that runs this method again
                        // with the cached code.
                        View.ResetCodeInputFieldText();
                        ErrorHandler.HandleError(result.InternalError.Value, () =>
                        {
                            OnCodeChanged();
                        }, null, "registration");
                        return;
                    }

                    // User info is loaded before the analytics call because the event reads
                    // UserData.IsVip.
                    await LazySingleton<UserManager>.Instance.GetUserInfoAsync(true);

                    MonoSingleton<Analytics>.Instance.LogEvent(
                        "completed",
                        "registration",
                        Intent.SourceForEvents,
                        "registration",
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        $"{Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip)}");


                    // The registered callback runs before the popup closes.
                    Intent.OnUserRegistered?.Invoke();

                    Close();
                }
                catch (Exception e)
                {
                    LazySingleton<LoadingHUDManager>.Instance.Hide();
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Only clears the birthday error, once year, month and day are all set and none is '--'.
        /// Setting the error is left to IsInputDataValid.
        /// </summary>
        private void CheckBirthdayDateErrorFixed()
        {
            if (_yearDropDownValue != -1 && _monthDropDownValue != -1 && _dayDropDownValue != -1 &&
                _yearDropDownValue != _yearDropDownOptions - 1 && _monthDropDownValue != _monthDropDownOptions - 1 &&
                _dayDropDownValue != _dayDropDownOptions - 1)
            {
                View.EnableError("birthdayError", false);
            }
        }

        /// <summary>
        /// Checks the address in two steps. First the domain after the first '@' is converted to
        /// ASCII with IdnMapping, and an invalid domain throws, which returns false. Then a simple
        /// pattern check runs, with timeouts bounding both regex calls.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                    RegexOptions.None, TimeSpan.FromMilliseconds(200));

                // Examines the domain part of the email and normalizes it.
                static string DomainMapper(Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new IdnMapping();

                    // Pull out and process domain name (throws ArgumentException on invalid)
                    var domainName = idn.GetAscii(match.Groups[2].Value);

                    // Rebuilds the match as '@' followed by the ASCII domain, so only the part
                    // after the first '@' changes.
                    return match.Groups[1].Value + domainName;
                }
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs the close and hands control to the intent's OnCloseTouched. Close is not called
        /// here.
        /// </summary>
        private void OnCloseClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                "closed",
                "pop_up",
                Intent.SourceForEvents,
                "registration");

            Intent.OnCloseTouched?.Invoke();
        }

        private void OnLoginClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked",
                "sign_in", "registration");

            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

            // When sign-in succeeds, this popup closes first and then OnUserSignedIn runs.
            PopupNavManager.Instance.ShowPopup<SignInPopupController>(
                new SignInPopupControllerIntent
                {
                    SourceScreenForEvents = "registration",
                    OnLogin = () =>
                    {
                        Close();
                        Intent.OnUserSignedIn?.Invoke();
                    }
                });
        }
    }
}
