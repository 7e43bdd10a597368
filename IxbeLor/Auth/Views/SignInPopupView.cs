/*
 * Shows the phone sign-in form: a country list, a phone field prefixed by the chosen country's
 * dial code, a verification-code field and a send button. Initialize fills the list from the
 * intent's CountryNames and selects its initial position. Each country change clears the phone
 * field and shows the matching entry of CountryPhoneCodes. Finishing a phone edit raises
 * PhoneNumberChanged, Send validates and raises SendCodeButtonClicked, and code edits raise
 * CodeChanged. The controller answers through the public methods; OnPhoneNumberSend, for one,
 * locks the send button for 15 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views
{
    public class SignInPopupView : NavView<SignInPopupViewIntent>
    {
        [Space] [SerializeField] private Button sendCodeButton;
        [SerializeField] private TextMeshProUGUI sendCodeButtonText;
        [Space] [SerializeField] private TMP_Dropdown countryDropDown;
        [SerializeField] private TMP_InputField phoneInputField;
        [SerializeField] private TextMeshProUGUI phoneCodeText;
        [SerializeField] private TMP_InputField codeInputField;
        [SerializeField] private Button closeButton;
        [Space] [SerializeField] private GameObject countryError;
        [SerializeField] private GameObject phoneError;
        /// <summary>
        /// Events start with empty handlers, so the Invoke calls need no null checks.
        /// </summary>
        public event Action<int, string, string> PhoneNumberChanged = (_, _, _) => { };
        public event Action<int> CountryValueChanged = _ => { };
        public event Action<string> SendCodeButtonClicked = _ => { };
        public event Action<string> CodeChanged = _ => { };

        public override void ResetState()
        {
            // SetTextWithoutNotify skips onValueChanged, so resetting the phone field does not run
            // OnPhoneNumberChanged.
            phoneInputField.SetTextWithoutNotify("");
            codeInputField.text = "";
            codeInputField.interactable = false;
            sendCodeButton.interactable = true;
            sendCodeButtonText.text = "Send Code";
            countryError.SetActive(false);
            phoneError.SetActive(false);
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            countryDropDown.onValueChanged.AddListener(OnCountryValueChanged);
            phoneInputField.onValueChanged.AddListener(OnPhoneNumberChanged);
            sendCodeButton.onClick.AddListener(OnSendCodeButtonClicked);
            codeInputField.onValueChanged.AddListener(OnCodeChanged);
            closeButton.onClick.AddListener(Close);
            phoneInputField.onEndEdit.AddListener(OnPhoneNumberEndEdit);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            countryDropDown.onValueChanged.RemoveListener(OnCountryValueChanged);
            phoneInputField.onValueChanged.RemoveListener(OnPhoneNumberChanged);
            sendCodeButton.onClick.RemoveListener(OnSendCodeButtonClicked);
            codeInputField.onValueChanged.RemoveListener(OnCodeChanged);
            closeButton.onClick.RemoveListener(Close);
            phoneInputField.onEndEdit.RemoveListener(OnPhoneNumberEndEdit);
        }

        public override void Initialize()
        {
            countryDropDown.options =
                new List<TMP_Dropdown.OptionData>(Intent.CountryNames
                    .Select(countryName => new TMP_Dropdown.OptionData(countryName)).ToList());

            countryDropDown.value = Intent.InitialCountryDropDownPosition;

            // Calling the handler directly fills the dial code and raises CountryValueChanged for
            // the initial country, whether or not the assignment above notified listeners.
            OnCountryValueChanged(Intent.InitialCountryDropDownPosition);
        }

        private void OnPhoneNumberChanged(string value)
        {
            phoneError.SetActive(false);
        }

        private void OnPhoneNumberEndEdit(string value)
        {
            // This is raised at the end of an edit, not on each keystroke, and carries the
            // selected country index, the raw text and the displayed dial code.
            PhoneNumberChanged.Invoke(countryDropDown.value, value, phoneCodeText.text);
        }

        public void SetPhoneNumberFormatted(string formattedNumber)
        {
            StartCoroutine(PhoneInputFieldMoveTextEnd(formattedNumber));
        }

        /// <summary>
        /// The text is set without raising change events, and the caret is moved to the end only
        /// after the frame ends, once the field has taken the new text.
        /// </summary>
        private IEnumerator PhoneInputFieldMoveTextEnd(string formattedNumber)
        {
            phoneInputField.SetTextWithoutNotify(formattedNumber);
            yield return new WaitForEndOfFrame();
            phoneInputField.MoveTextEnd(true);
        }

        private void OnCountryValueChanged(int value)
        {
            phoneInputField.interactable = true;
            phoneInputField.text = "";
            countryError.SetActive(false);
            // The code is read through countryDropDown.value, so CountryPhoneCodes must line up
            // index by index with CountryNames.
            phoneCodeText.text = Intent.CountryPhoneCodes[countryDropDown.value];
            CountryValueChanged.Invoke(value);
        }

        private void OnSendCodeButtonClicked()
        {
            var hasError = false;
            // Both checks run before deciding, so the country and phone errors can show together;
            // -1 is treated as no country selected.
            if (countryDropDown.value == -1)
            {
                countryError.SetActive(true);
                hasError = true;
            }

            if (phoneInputField.text == "")
            {
                phoneError.SetActive(true);
                hasError = true;
            }

            if (!hasError)
            {
                // The number sent is the dial code text followed by the phone text, so "+1" and
                // "2345" give "+12345".
                SendCodeButtonClicked.Invoke(phoneCodeText.text + phoneInputField.text);
            }
        }

        public void OnPhoneNumberSend()
        {
            // Send stays disabled while the code field opens; the coroutine below re-enables send
            // after 15 seconds and relabels it Re-Send.
            sendCodeButton.interactable = false;
            codeInputField.interactable = true;
            StartCoroutine(ActivateSendButtonAsync());
        }

        private IEnumerator ActivateSendButtonAsync()
        {
            yield return new WaitForSeconds(15);
            sendCodeButtonText.text = "Re-Send";
            sendCodeButton.interactable = true;
        }

        private void OnCodeChanged(string value)
        {
            CodeChanged.Invoke(value);
        }

        public void OnCodeChangeValidValue()
        {
            // Removes focus from the code field once the controller accepts the code, then
            // restores the send button and its label.
            codeInputField.OnDeselect(new UnityEngine.EventSystems.BaseEventData(
                UnityEngine.EventSystems.EventSystem.current));
            sendCodeButtonText.text = "Send Code";
            sendCodeButton.interactable = true;
        }

        public void ResetCodeInputFieldText()
        {
            codeInputField.text = string.Empty;
        }

        public void DisableCodeInputField()
        {
            codeInputField.interactable = false;
        }

        public void ResetPhoneInputField()
        {
            phoneInputField.text = string.Empty;
        }
    }
}
