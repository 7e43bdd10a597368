/*
 * Registration popup that fills its dropdowns from an intent, reports field edits, dropdown
 * changes and button clicks as events, and shows or hides one error object per field. Typing in a
 * field only hides that field's error; the edited value is reported when editing ends. The phone
 * number and its country code travel separately, except on send-code, where they are joined. Send
 * Code locks itself for 15 seconds and unlocks the code field. ResetState must run before
 * EnableError, because it builds the error lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views {
    /// <summary>
    /// Input data for the popup. CountryNames and CountryPhoneCodes are read with the same dropdown
    /// index, so they need matching order and length.
    /// </summary>
    public class RegistrationPopupViewIntent {
        public List<string> CountryNames;
        public List<string> CountryPhoneCodes;
        public List<string> CountryCodes;
        public List<int> Years;
        public List<string> Months;
        public List<int> Days;
        /// <summary>
        /// Country index selected when the popup opens. A second selection of this same index also
        /// gets the 5-character zip limit.
        /// </summary>
        public int InitialCountryDropDownPosition;
        public bool ShowCloseButton;
    }

    public class RegistrationPopupView : NavView<RegistrationPopupViewIntent> {
        [Space]
        [SerializeField] private TMP_InputField firstNameInputField;
        [SerializeField] private TMP_InputField lastNameInputField;
        [SerializeField] private TMP_Dropdown yearDropDown;
        [SerializeField] private TMP_Dropdown monthDropDown;
        [SerializeField] private TMP_Dropdown dayDropDown;
        [SerializeField] private TMP_InputField emailInputField;
        [SerializeField] private TMP_Dropdown countryDropDown;
        [SerializeField] private TMP_InputField zipCodeInputField;
        [SerializeField] private TMP_InputField phoneInputField;
        [SerializeField] private TextMeshProUGUI phoneCodeText;
        [SerializeField] private TMP_InputField codeInputField;
        [SerializeField] private Button sendCodeButton;
        [SerializeField] private TextMeshProUGUI sendCodeButtonText;
        [SerializeField] private Button loginButton;
        [SerializeField] private Button closeButton;

        [Space]
        [SerializeField] private GameObject firstNameError;
        [SerializeField] private GameObject lastNameError;
        [SerializeField] private GameObject birthdayError;
        [SerializeField] private GameObject emailError;
        [SerializeField] private GameObject countryError;
        [SerializeField] private GameObject zipCodeError;
        [SerializeField] private GameObject phoneError;

        /// <summary>
        /// PhoneNumberChanged carries the typed number first and the shown country code second. It
        /// is raised only when editing ends, not on each keystroke.
        /// </summary>
        public event Action<string, string> PhoneNumberChanged = (a, b) => { };
        public event Action<int> CountryValueChanged = (a) => { };
        public event Action<int> YearValueChanged = (a) => { };
        public event Action<int> MonthValueChanged = (a) => { };
        public event Action<int> DayValueChanged = (a) => { };
        public event Action<string> NameEndEdit = (a) => { };
        public event Action<string> LastNameEndEdit = (a) => { };
        public event Action<string> EmailEndEdit = (a) => { };
        public event Action<string> ZipCodeEndEdit = (a) => { };
        public event Action<string> SendCodeButtonClicked = (a) => { };
        public event Action<string> CodeChanged = (a) => { };
        public event Action LoginClicked = () => { };
        public event Action OnCloseClicked = () => { };

        /// <summary>
        /// Maps each error field's own name to its object, so callers pass names such as
        /// "emailError" to EnableError. It is null until ResetState first runs.
        /// </summary>
        private Dictionary<string, GameObject> _nameToObjectErrors;

        /// <summary>
        /// Each listener added here has a matching RemoveListener below with the same method. A
        /// handler left out of either list stays attached or is never attached.
        /// </summary>
        public override void SubscribeToUiEvents() {
            base.SubscribeToUiEvents();


            closeButton.onClick.AddListener(OnClose);
            firstNameInputField.onValueChanged.AddListener(OnNameValueChanged);
            firstNameInputField.onEndEdit.AddListener(OnNameEndEdit);
            lastNameInputField.onValueChanged.AddListener(OnLastNameValueChanged);
            lastNameInputField.onEndEdit.AddListener(OnLastNameEndEdit);
            yearDropDown.onValueChanged.AddListener(OnYearValueChanged);
            monthDropDown.onValueChanged.AddListener(OnMonthValueChanged);
            dayDropDown.onValueChanged.AddListener(OnDayValueChanged);
            emailInputField.onValueChanged.AddListener(OnEmailValueChanged);
            emailInputField.onEndEdit.AddListener(OnEmailEndEdit);
            countryDropDown.onValueChanged.AddListener(OnCountryValueChanged);
            zipCodeInputField.onValueChanged.AddListener(OnZipCodeValueChanged);
            zipCodeInputField.onEndEdit.AddListener(OnZipCodeEndEdit);
            phoneInputField.onValueChanged.AddListener(OnPhoneNumberValueChanged);
            codeInputField.onValueChanged.AddListener(OnCodeChanged);
            sendCodeButton.onClick.AddListener(OnSendCodeButtonClicked);
            loginButton.onClick.AddListener(OnLoginClicked);
            phoneInputField.onEndEdit.AddListener(OnPhoneNumberEndEdit);
        }

        public override void UnsubscribeFromUiEvents() {
            base.UnsubscribeFromUiEvents();


            closeButton.onClick.RemoveListener(OnClose);
            firstNameInputField.onValueChanged.RemoveListener(OnNameValueChanged);
            firstNameInputField.onEndEdit.RemoveListener(OnNameEndEdit);
            lastNameInputField.onValueChanged.RemoveListener(OnLastNameValueChanged);
            lastNameInputField.onEndEdit.RemoveListener(OnLastNameEndEdit);
            yearDropDown.onValueChanged.RemoveListener(OnYearValueChanged);
            monthDropDown.onValueChanged.RemoveListener(OnMonthValueChanged);
            dayDropDown.onValueChanged.RemoveListener(OnDayValueChanged);
            emailInputField.onValueChanged.RemoveListener(OnEmailValueChanged);
            emailInputField.onEndEdit.RemoveListener(OnEmailEndEdit);
            countryDropDown.onValueChanged.RemoveListener(OnCountryValueChanged);
            zipCodeInputField.onValueChanged.RemoveListener(OnZipCodeValueChanged);
            zipCodeInputField.onEndEdit.RemoveListener(OnZipCodeEndEdit);
            phoneInputField.onValueChanged.RemoveListener(OnPhoneNumberValueChanged);
            codeInputField.onValueChanged.RemoveListener(OnCodeChanged);
            sendCodeButton.onClick.RemoveListener(OnSendCodeButtonClicked);
            loginButton.onClick.RemoveListener(OnLoginClicked);
            phoneInputField.onEndEdit.RemoveListener(OnPhoneNumberEndEdit);
        }

        /// <summary>
        /// The dropdowns and the phone field are reset without notify, so the year, month and day
        /// events are not raised by a reset.
        /// </summary>
        public override void ResetState() {
            yearDropDown.SetValueWithoutNotify(-1);
            monthDropDown.SetValueWithoutNotify(-1);
            dayDropDown.SetValueWithoutNotify(-1);
            phoneInputField.SetTextWithoutNotify("");
            // Setting .text does fire onValueChanged, which only hides that field's error here;
            // the loop below hides all errors anyway.
            firstNameInputField.text = "";
            lastNameInputField.text = "";
            emailInputField.text = "";
            zipCodeInputField.text = "";
            sendCodeButton.interactable = true;
            sendCodeButtonText.text = "Send Code";
            codeInputField.text = "";
            codeInputField.interactable = false;
            // The close button appears only if the intent asks for it.
            closeButton.gameObject.SetActive(Intent.ShowCloseButton);

            // Built once and reused on later resets, since the error objects are fixed serialized
            // fields.
            _nameToObjectErrors ??= new Dictionary<string, GameObject> {
                { nameof(firstNameError), firstNameError },
                { nameof(lastNameError), lastNameError },
                { nameof(birthdayError), birthdayError },
                { nameof(emailError), emailError },
                { nameof(countryError), countryError },
                { nameof(zipCodeError), zipCodeError },
                { nameof(phoneError), phoneError }
            };

            // Every error starts hidden.
            foreach (var nameToObjectError in _nameToObjectErrors) {
                nameToObjectError.Value.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds all four dropdown option lists from the intent; assigning options replaces any
        /// entries set in the editor.
        /// </summary>
        public override void Initialize() {
            countryDropDown.options = new List<TMP_Dropdown.OptionData>(Intent.CountryNames
                .Select(countryName => new TMP_Dropdown.OptionData(countryName)).ToList());
            yearDropDown.options = new List<TMP_Dropdown.OptionData>(Intent.Years
                .Select(year => new TMP_Dropdown.OptionData(year.ToString())).ToList());
            monthDropDown.options = new List<TMP_Dropdown.OptionData>(Intent.Months
                .Select(month => new TMP_Dropdown.OptionData(month)).ToList());
            // Days are zero-padded, so 5 shows as "05".
            dayDropDown.options = new List<TMP_Dropdown.OptionData>(Intent.Days
                .Select(day => new TMP_Dropdown.OptionData(day.ToString("00"))).ToList());

            countryDropDown.value = Intent.InitialCountryDropDownPosition;
            // A dropdown does not raise its change callback when the new value equals the old one.
            // The direct call makes sure the phone code and zip limit are set anyway.
            OnCountryValueChanged(Intent.InitialCountryDropDownPosition);
        }

        private void OnCountryValueChanged(int value) {
            phoneInputField.interactable = true;
            phoneInputField.text = "";
            countryError.SetActive(false);
            // The code is read from the dropdown's current value, not from the parameter.
            // CountryPhoneCodes must have an entry at that index.
            phoneCodeText.text = Intent.CountryPhoneCodes[countryDropDown.value];
            zipCodeInputField.text = "";
            // A zip limit of 5 applies only to the initial country; 0 means no limit. Example:
            // with initial position 3, choosing index 3 gives 5 and index 7 gives 0.
            zipCodeInputField.characterLimit = countryDropDown.value == Intent.InitialCountryDropDownPosition ? 5 : 0;


            // The zip and phone fields were cleared just before, so subscribers see this country's
            // empty fields.
            CountryValueChanged?.Invoke(value);
        }

        public void SetPhoneNumberFormatted(string formattedNumber) {
            // Runs as a coroutine so the caret can be moved a frame later.
            StartCoroutine(PhoneInputFieldMoveTextEnd(formattedNumber));
        }

        /// <summary>
        /// The text is set without notify so the formatted number is not reported as a new edit.
        /// After the wait, the field has finished its own update, so the caret goes to the end of
        /// the new text.
        /// </summary>
        private IEnumerator PhoneInputFieldMoveTextEnd(string formattedNumber) {
            phoneInputField.SetTextWithoutNotify(formattedNumber);
            yield return new WaitForEndOfFrame();
            phoneInputField.MoveTextEnd(true);
        }

        private void OnPhoneNumberEndEdit(string value) {
            // Sends the number as typed and the code from the label as separate values.
            PhoneNumberChanged?.Invoke(value, phoneCodeText.text);
        }

        public void SetDayDropDownValueWithoutNotify(int index) {
            dayDropDown.SetValueWithoutNotify(index);
        }

        /// <summary>
        /// Replaces only the day options, for example to suit the month chosen. The selected index
        /// is left as is; SetDayDropDownValueWithoutNotify can adjust it.
        /// </summary>
        public void SetDayDropDownOptions(List<int> days) {
            dayDropDown.options = new List<TMP_Dropdown.OptionData>(days
                .Select(day => new TMP_Dropdown.OptionData(day.ToString("00"))).ToList());
        }

        public void EnableError(string errorName, bool enable = true) {
            // An unknown name throws KeyNotFoundException. Passing false hides the error again.
            _nameToObjectErrors[errorName].SetActive(enable);
        }

        private void OnPhoneNumberValueChanged(string value) {
            // Any keystroke clears the phone error; the number itself is reported only at end of
            // edit.
            phoneError.SetActive(false);
        }

        private void OnYearValueChanged(int value) {
            YearValueChanged?.Invoke(value);
        }

        private void OnMonthValueChanged(int value) {
            MonthValueChanged?.Invoke(value);
        }

        private void OnDayValueChanged(int value) {
            DayValueChanged?.Invoke(value);
        }

        private void OnNameEndEdit(string value) {
            NameEndEdit?.Invoke(value);
        }

        private void OnNameValueChanged(string value) {
            firstNameError.SetActive(false);
        }

        private void OnLastNameValueChanged(string value) {
            lastNameError.SetActive(false);
        }

        private void OnLastNameEndEdit(string value) {
            LastNameEndEdit?.Invoke(value);
        }

        private void OnEmailEndEdit(string value) {
            EmailEndEdit?.Invoke(value);
        }

        private void OnEmailValueChanged(string value) {
            emailError.SetActive(false);
        }

        private void OnZipCodeEndEdit(string value) {
            ZipCodeEndEdit?.Invoke(value);
        }

        private void OnZipCodeValueChanged(string value) {
            zipCodeError.SetActive(false);
        }

        private void OnSendCodeButtonClicked() {
            // Joins code and number with no separator: "+44" and "123" give "+44123".
            SendCodeButtonClicked?.Invoke(phoneCodeText.text + phoneInputField.text);
        }

        /// <summary>
        /// Each call starts its own 15-second coroutine. Unity stops coroutines if this object is
        /// deactivated, so the button then stays disabled.
        /// </summary>
        public void OnRegistrationDataSend() {
            sendCodeButton.interactable = false;
            codeInputField.interactable = true;
            StartCoroutine(ActivateSendButtonDelayed());
        }

        private IEnumerator ActivateSendButtonDelayed() {
            // After 15 seconds the button is enabled again and relabelled, so the user can ask for
            // another code.
            yield return new WaitForSeconds(15);

            sendCodeButtonText.text = "Re-Send";
            sendCodeButton.interactable = true;
        }

        private void OnCodeChanged(string value) {
            CodeChanged?.Invoke(value);
        }

        private void OnClose() {
            OnCloseClicked?.Invoke();
        }

        public void OnValidCodeLengthDetected() {
            sendCodeButtonText.text = "Send Code";
            // Deselecting the code field ends its editing, and the label and every input are made
            // interactive again.
            codeInputField.OnDeselect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
            sendCodeButton.interactable = true;
            firstNameInputField.interactable = true;
            lastNameInputField.interactable = true;
            yearDropDown.interactable = true;
            monthDropDown.interactable = true;
            dayDropDown.interactable = true;
            emailInputField.interactable = true;
            countryDropDown.interactable = true;
            zipCodeInputField.interactable = true;
            phoneInputField.interactable = true;
        }

        public void ResetCodeInputFieldText() {
            // Setting .text fires onValueChanged, so CodeChanged is raised with an empty string.
            codeInputField.text = string.Empty;
        }

        public void DisableCodeInputField() {
            codeInputField.interactable = false;
        }

        public void ResetPhoneInputField() {
            // This fires onValueChanged, which hides the phone error, but PhoneNumberChanged is
            // not raised.
            phoneInputField.text = string.Empty;
        }

        private void OnLoginClicked() {
            LoginClicked?.Invoke();
        }
    }
}
