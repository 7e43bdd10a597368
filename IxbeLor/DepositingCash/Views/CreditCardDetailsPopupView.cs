/*
 * Bridges a card-entry popup's widgets to outside listeners. Each input field, the remember toggle
 * and the complete and close buttons are passed on as events carrying the raw text or toggle
 * state. Checking and formatting happen in those listeners, and the results come back through the
 * public setters. Error markers and the card brand icon are set only from outside, except that
 * typing in a field hides that field's error. The CVV help tooltip is handled entirely inside the
 * view. UnsubscribeFromUiEvents removes exactly the handlers that SubscribeToUiEvents adds.
 */
using IxbeLor.Core.Navigation;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Views
{
	public class CreditCardDetailsPopupView : NavView<CreditCardDetailsPopupViewIntent>
	{
		[SerializeField]
		private TMP_InputField 	cardNumberInputField;
		[SerializeField]
		private TMP_InputField 	expirationInputField;
		[SerializeField]
		private TMP_InputField 	cvvInputField;
		[SerializeField]
		private Toggle 			rememberToggle;
		[SerializeField]
		private Button 			completeButton;
		[SerializeField]
		private Button 			closeButton;
		[SerializeField]
		private Button 			cvvInfoButton;
		[SerializeField]
		private Button 			cvvInfoTooltipBlockerButton;
		[SerializeField]
		private GameObject 		cvvInfoTooltip;
		[SerializeField]
		private GameObject 		numberError;
		[SerializeField]
		private GameObject 		dateError;
		[SerializeField]
		private GameObject 		cvvError;
		[SerializeField]
		private GameObject 		visaCardIcon;
		[SerializeField]
		private GameObject 		masterCardIcon;
		[SerializeField]
		private GameObject 		amexCardIcon;

		/// <summary>
		/// Each event starts with an empty handler, so Invoke needs no null check even when nothing
		/// is subscribed.
		/// </summary>
		public event Action<string>	CardNumberEndEdit			= (a) => { };
		public event Action<string>	CardNumberValueChanged		= (a) => { };
		public event Action<string>	CardExpirationEndEdit		= (a) => { };
		public event Action<string>	CardExpirationValueChanged	= (a) => { };
		public event Action<string>	CardCvvEndEdit				= (a) => { };
		public event Action<bool>	RememberValueChanged		= (a) => { };
		public event Action 		CompleteButtonClicked		= () => { };
		public event Action 		CloseClicked				= () => { };

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();

			cardNumberInputField.onEndEdit.AddListener(OnCardNumberEndEdit);
			cardNumberInputField.onValueChanged.AddListener(OnCardNumberValueChanged);
			expirationInputField.onEndEdit.AddListener(OnCardExpirationEndEdit);
			expirationInputField.onValueChanged.AddListener(OnCardExpirationValueChanged);
			cvvInputField.onEndEdit.AddListener(OnCardCvvEndEdit);
			cvvInputField.onValueChanged.AddListener(OnCardCvvValueChanged);
			rememberToggle.onValueChanged.AddListener(OnRememberValueChanged);
			completeButton.onClick.AddListener(OnCompleteButtonClicked);
			cvvInfoButton.onClick.AddListener(OnCvvInfoButtonClicked);
			cvvInfoTooltipBlockerButton.onClick.AddListener(OnCvvInfoInputBlockerButtonClicked);
			closeButton.onClick.AddListener(OnCloseClicked);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();

			cardNumberInputField.onEndEdit.RemoveListener(OnCardNumberEndEdit);
			cardNumberInputField.onValueChanged.RemoveListener(OnCardNumberValueChanged);
			expirationInputField.onEndEdit.RemoveListener(OnCardExpirationEndEdit);
			expirationInputField.onValueChanged.RemoveListener(OnCardExpirationValueChanged);
			cvvInputField.onEndEdit.RemoveListener(OnCardCvvEndEdit);
			cvvInputField.onValueChanged.RemoveListener(OnCardCvvValueChanged);
			rememberToggle.onValueChanged.RemoveListener(OnRememberValueChanged);
			completeButton.onClick.RemoveListener(OnCompleteButtonClicked);
			cvvInfoButton.onClick.RemoveListener(OnCvvInfoButtonClicked);
			cvvInfoTooltipBlockerButton.onClick.RemoveListener(OnCvvInfoInputBlockerButtonClicked);
			closeButton.onClick.RemoveListener(OnCloseClicked);
		}

		/// <summary>
		/// The fields are cleared with SetTextWithoutNotify, so no value-changed handler fires and
		/// no empty value reaches listeners during a reset. The remember toggle is left alone here
		/// because Initialize sets it from the intent.
		/// </summary>
		public override void ResetState()
		{
			base.ResetState();
			cvvInfoTooltip.SetActive(false);
			cvvInfoTooltipBlockerButton.gameObject.SetActive(false);
			SetNumberErrorActive(false);
			SetExpirationErrorActive(false);
			SetCvvErrorActive(false);
			SetCardTypeIcon(CreditCardType.None);
			cardNumberInputField.SetTextWithoutNotify(string.Empty);
			expirationInputField.SetTextWithoutNotify(string.Empty);
			cvvInputField.SetTextWithoutNotify(string.Empty);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Set without notify, so restoring the saved choice does not raise
			// RememberValueChanged.
			rememberToggle.SetIsOnWithoutNotify(Intent.RememberCard);
		}

		/// <summary>
		/// Assigning text, unlike SetTextWithoutNotify, raises onValueChanged. That hides the
		/// number error and raises CardNumberValueChanged again with newValue, so a listener that
		/// reformats and writes back here is re-entered with its own output.
		/// </summary>
		public void SetCardNumberValue(string newValue)
		{
			cardNumberInputField.text = newValue;
		}

		/// <summary>
		/// Behaves like SetCardNumberValue: the expiration error is hidden and
		/// CardExpirationValueChanged is raised with the new text.
		/// </summary>
		public void SetExpirationValue(string newValue)
		{
			expirationInputField.text = newValue;
		}

		/// <summary>
		/// At most one brand icon is shown; None or any other brand hides all three.
		/// </summary>
		public void SetCardTypeIcon(CreditCardType cardType)
		{
			visaCardIcon.SetActive(cardType == CreditCardType.Visa);
			masterCardIcon.SetActive(cardType == CreditCardType.MasterCard);
			amexCardIcon.SetActive(cardType == CreditCardType.Amex);
		}

		public void SetNumberErrorActive(bool setActive)
		{
			numberError.SetActive(setActive);
		}

		public void SetExpirationErrorActive(bool setActive)
		{
			dateError.SetActive(setActive);
		}

		public void SetCvvErrorActive(bool setActive)
		{
			cvvError.SetActive(setActive);
		}

		private void OnCardNumberEndEdit(string fieldValue)
		{
			CardNumberEndEdit.Invoke(fieldValue);
		}

		/// <summary>
		/// An edit hides the old number error before listeners see the new text, and listeners may
		/// switch it back on.
		/// </summary>
		private void OnCardNumberValueChanged(string fieldValue)
		{
			SetNumberErrorActive(false);
			CardNumberValueChanged.Invoke(fieldValue);
		}

		private void OnCardExpirationEndEdit(string fieldValue)
		{
			CardExpirationEndEdit.Invoke(fieldValue);
		}

		private void OnCardExpirationValueChanged(string fieldValue)
		{
			SetExpirationErrorActive(false);
			CardExpirationValueChanged.Invoke(fieldValue);
		}

		private void OnCardCvvEndEdit(string fieldValue)
		{
			CardCvvEndEdit.Invoke(fieldValue);
		}

		/// <summary>
		/// Typing in the CVV field only clears its error; the CVV value reaches listeners on end
		/// edit alone.
		/// </summary>
		private void OnCardCvvValueChanged(string fieldValue)
		{
			SetCvvErrorActive(false);
		}

		private void OnRememberValueChanged(bool isOn)
		{
			RememberValueChanged.Invoke(isOn);
		}

		private void OnCompleteButtonClicked()
		{
			CompleteButtonClicked.Invoke();
		}

		/// <summary>
		/// The blocker button is shown together with the tooltip, so a tap on it closes both.
		/// </summary>
		private void OnCvvInfoButtonClicked()
		{
			cvvInfoTooltip.SetActive(true);
			cvvInfoTooltipBlockerButton.gameObject.SetActive(true);
		}

		private void OnCvvInfoInputBlockerButtonClicked()
		{
			cvvInfoTooltip.SetActive(false);
			cvvInfoTooltipBlockerButton.gameObject.SetActive(false);
		}

		private void OnCloseClicked()
		{
			CloseClicked.Invoke();
		}
	}
}
