/*
 * Presents a help form with a category dropdown, an email field and an additional-info field, and
 * forwards edits and the send click as events without validating anything itself. The listener
 * decides what is valid and calls back EnableEmailError, EnableInfoError or SetInputState to show
 * errors or block input. Initialize reports the current category at once and, on first use,
 * creates a Zendesk child object configured from the game service's third-party settings.
 * ResetState clears the form without firing change listeners.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zendesk.UI;

namespace IxbeLor.HomeScreen.Views
{
    public class HelpPopupView : NavView<EmptyIntent>
    {
        public event Action<string> EmailEndEdit = delegate {};
        public event Action<string> InfoEndEdit = delegate {};
        public event Action SendButtonClicked = delegate {};
        public event Action<string> CategoryValueChanged = delegate {};

        [SerializeField] private TMP_Dropdown categoryDropdown;
        [SerializeField] private TMP_InputField emailInputField;
        [SerializeField] private TMP_InputField additionalInfoInputField;
        [SerializeField] private Button sendButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private GameObject inputBlocker;
        [SerializeField] private GameObject emailError;
        [SerializeField] private GameObject additionalInfoError;
        [SerializeField] private ZendeskMain zendeskPrefab;

        /// <summary>
        /// Created lazily in Initialize and then kept, so reopening the popup reuses the same
        /// instance.
        /// </summary>
        private ZendeskMain _zendeskObject;

        public ZendeskMain ZendeskMain => _zendeskObject;

        /// <summary>
        /// The WithoutNotify setters keep the reset from raising CategoryValueChanged or the
        /// error-hiding handlers, and index 0 makes the first dropdown option the selected category
        /// again.
        /// </summary>
        public override void ResetState()
        {
            emailError.SetActive(false);
            additionalInfoError.SetActive(false);
            inputBlocker.SetActive(false);
            emailInputField.SetTextWithoutNotify(string.Empty);
            additionalInfoInputField.SetTextWithoutNotify(string.Empty);
            categoryDropdown.SetValueWithoutNotify(0);
        }

        public override void Initialize()
        {
            // Reports the selected category right away because opening the popup fires no dropdown
            // change event; after ResetState this is option 0's text. An empty options list makes
            // this index throw.
            CategoryValueChanged.Invoke(categoryDropdown.options[categoryDropdown.value].text);

            // Unity's overloaded null check also treats a destroyed instance as null, so it gets
            // recreated.
            if (_zendeskObject == null)
            {
                // Parenting it under this view's transform means it is destroyed along with the
                // view.
                _zendeskObject = Instantiate(zendeskPrefab, transform);
                _zendeskObject.zendeskUrl =
                    GameServiceManager.Instance.SDKConfiguration.ThirdPartyConfiguration.GetZendeskUrl();
                _zendeskObject.appId =
                    GameServiceManager.Instance.SDKConfiguration.ThirdPartyConfiguration.ZendeskApplicationId;
                _zendeskObject.clientId =
                    GameServiceManager.Instance.SDKConfiguration.ThirdPartyConfiguration.ZendeskClientId;
            }
        }

        public override void SubscribeToUiEvents()
        {
            closeButton.onClick.AddListener(Close);
            categoryDropdown.onValueChanged.AddListener(OnCategoryValueChanged);
            sendButton.onClick.AddListener(OnSendButtonClicked);
            emailInputField.onEndEdit.AddListener(OnEmailEndEdit);
            additionalInfoInputField.onEndEdit.AddListener(OnInfoEndEdit);

            emailInputField.onValueChanged.AddListener(OnEmailValueChanged);
            additionalInfoInputField.onValueChanged.AddListener(OnInfoValueChanged);
        }

        public override void UnsubscribeFromUiEvents()
        {
            closeButton.onClick.RemoveListener(Close);
            categoryDropdown.onValueChanged.RemoveListener(OnCategoryValueChanged);
            sendButton.onClick.RemoveListener(OnSendButtonClicked);
            emailInputField.onEndEdit.RemoveListener(OnEmailEndEdit);
            additionalInfoInputField.onEndEdit.RemoveListener(OnInfoEndEdit);

            emailInputField.onValueChanged.RemoveListener(OnEmailValueChanged);
            additionalInfoInputField.onValueChanged.RemoveListener(OnInfoValueChanged);
        }

        public void EnableEmailError()
        {
            emailError.SetActive(true);
        }
        
        public void EnableInfoError()
        {
            additionalInfoError.SetActive(true);
        }

        /// <summary>
        /// Input is blocked by showing the blocker object, so SetInputState(false) turns the
        /// blocker on and SetInputState(true) hides it.
        /// </summary>
        public void SetInputState(bool enableInput)
        {
            inputBlocker.SetActive(!enableInput);
        }

        private void OnCategoryValueChanged(int inputValue)
        {
            CategoryValueChanged.Invoke(categoryDropdown.options[inputValue].text);
        }

        private void OnSendButtonClicked()
        {
            SendButtonClicked.Invoke();
        }

        private void OnEmailEndEdit(string inputValue)
        {
            EmailEndEdit.Invoke(inputValue);
        }

        private void OnInfoEndEdit(string inputValue)
        {
            InfoEndEdit.Invoke(inputValue);
        }

        /// <summary>
        /// Any change to the email text hides its error, so an error shown by EnableEmailError
        /// lasts only until the user edits the field.
        /// </summary>
        private void OnEmailValueChanged(string inputValue)
        {
            emailError.SetActive(false);
        }

        private void OnInfoValueChanged(string inputValue)
        {
            additionalInfoError.SetActive(false);
        }
    }
}
