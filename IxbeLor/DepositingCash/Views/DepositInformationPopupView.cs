/*
 * Shows the popup where the player reviews a deposit and picks how to pay. Initialize writes the
 * amounts, reveals buttons and marks for the offered payment systems and applies a regular or
 * play-again layout preset. ResetState hides all of them again. A payment button raises
 * StartDepositingClicked with its system and the current terms toggle state, so listeners decide
 * whether acceptance is required. The terms sentence is built once in Start, and a link click is
 * passed on as TermsAndConditionsClicked with its URL.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.DepositingCash.Data;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.DepositingCash.Views
{
	/// <summary>
	/// Carries the same amounts and flags as the saved-card intent, without card details.
	/// NewBalanceAmount turns the credited sum into the balance shown, and
	/// AvailablePaymentSystemTypes must not be null.
	/// </summary>
	public class DepositInformationViewIntent
	{
		public decimal								DepositAmount;
		public decimal								BonusAmount;
		public Func<decimal, decimal>				NewBalanceAmount;
		public List<DepositPaymentSystemType>		AvailablePaymentSystemTypes;
		public bool									IsAmexAvailable;
		public bool									IsPlayAgain;
		public bool									IsRandomBonus;
	}

	public class DepositInformationPopupView : NavView<DepositInformationViewIntent>
	{
		public event Action BonusAmountInfoButtonClicked									= () => { };
		/// <summary>
		/// Carries the chosen payment system and whether the terms toggle was on at the moment of
		/// the click.
		/// </summary>
		public event Action<DepositPaymentSystemType, bool> StartDepositingClicked			= (a, b) => { };
		public event Action<string> TermsAndConditionsClicked								= (a) => { };
		public event Action CloseClicked													= () => { };

		[SerializeField]
		private TextMeshProUGUI 				depositAmountText;
		[SerializeField]
		private TextMeshProUGUI 				bonusAmountText;
		[SerializeField]
		private TextMeshProUGUI 				newBalanceAmountText;
		[SerializeField]
		private Toggle 							termsAndConditionsToggle;
		[SerializeField]
		private TextMeshProUGUI 				termsAndConditionsText;
		[SerializeField, Space]
		private Button 							applePayButton;
		[SerializeField]
		private Button 							payPalButton;
		[SerializeField]
		private Button 							creditCardButton;
		[SerializeField, Space]
		private GameObject 						applePayPaymentType;
		[SerializeField]
		private GameObject 						payPalPaymentType;
		[SerializeField]
		private GameObject 						amexPaymentType;
		[SerializeField]
		private List<GameObject>				creditCardPaymentType;
		[SerializeField]
		private Button 							closeButton;
		[SerializeField]
		private Button 							bonusAmountInfoButton;
		[SerializeField]
		private ClickableLinkTextMeshPro 		termsAndConditionsClickableText;

		// sizes
		[SerializeField, Header("SizeSettings")]
		private GameObject						keepPlayingLabel;
		[SerializeField]
		private VerticalLayoutGroup				innerLayoutGroup;
		[SerializeField]
		private VerticalLayoutGroup				flexibleContentLayoutGroup;
		[SerializeField]
		private TextMeshProUGUI					headerText;
		[SerializeField]
		private RectTransform					contentPopup;
		[SerializeField]
		private DepositInformationUIData		regularUIData;
		[SerializeField]
		private DepositInformationUIData		playAgainUIData;

		/// <summary>
		/// Reads the toggle live, so it reflects its state when called.
		/// </summary>
		public bool TermsAndConditions => termsAndConditionsToggle.isOn;

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();

			closeButton.onClick.AddListener(OnCloseClicked);
			bonusAmountInfoButton.onClick.AddListener(OnBonusAmountInfoButtonClicked);
			applePayButton.onClick.AddListener(OnApplePayButtonClicked);
			payPalButton.onClick.AddListener(OnPayPalButtonClicked);
			creditCardButton.onClick.AddListener(OnCreditCardButtonClicked);
			termsAndConditionsClickableText.onUrlClick.AddListener(OnTermsAndConditionsClicked);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();

			closeButton.onClick.RemoveListener(OnCloseClicked);
			bonusAmountInfoButton.onClick.RemoveListener(OnBonusAmountInfoButtonClicked);
			applePayButton.onClick.RemoveListener(OnApplePayButtonClicked);
			payPalButton.onClick.RemoveListener(OnPayPalButtonClicked);
			creditCardButton.onClick.RemoveListener(OnCreditCardButtonClicked);
			termsAndConditionsClickableText.onUrlClick.RemoveListener(OnTermsAndConditionsClicked);
		}

		private void Start()
		{
			// Start runs once per view object, so the URL is read from the game service
			// configuration only once. The link tag holds the URL and wraps the underlined words.
			termsAndConditionsText.text = $"By continuing. I state that I am over 18 years old, and\nagree to the <link=\"{GameServiceManager.Instance.SDKConfiguration.ExternalConfiguration.TermsAndConditionsUrl}\"><u>Terms and Conditions.</u></link>";
		}

		public override void Initialize()
		{
			string depositAmount = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount, false, 0f);
			depositAmountText.text = depositAmount;

			// For a random bonus no figure is printed; sprite 0 of the text's sprite asset is
			// shown instead.
			bonusAmountText.text = Intent.IsRandomBonus ? "<sprite=0>" : CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.BonusAmount, false, 0f);

			// Deposit 20 with bonus 5 passes 25 to NewBalanceAmount. A random bonus still adds
			// BonusAmount and appends " + " and the sprite to the result.
			string newBalanceAmount = CurrencyType.Cash.GetHumanizedBalanceAmountText(
				Intent.NewBalanceAmount.Invoke(Intent.DepositAmount + Intent.BonusAmount), false, 0f);
			newBalanceAmountText.text = Intent.IsRandomBonus
				? newBalanceAmount + " + <sprite=0>"
				: newBalanceAmount;

			// PayPal and CreditCard switch their buttons and marks on, and nothing here hides them
			// again. ResetState must therefore run before Initialize when a reused view gets a
			// different list. Duplicates are harmless.
			foreach (DepositPaymentSystemType depositPaymentSystem in Intent.AvailablePaymentSystemTypes)
			{
				switch (depositPaymentSystem)
				{
					case DepositPaymentSystemType.PayPal:
						payPalPaymentType.SetActive(true);
						payPalButton.gameObject.SetActive(true);
						break;

					case DepositPaymentSystemType.ApplePay:
						applePayButton.gameObject.SetActive(false);
						break;

					// The credit card button and every mark in creditCardPaymentType are driven by
					// this one entry.
					case DepositPaymentSystemType.CreditCard:
						creditCardButton.gameObject.SetActive(true);
						foreach (GameObject go in creditCardPaymentType)
						{
							go.SetActive(true);
						}
						break;

					default:
						break;
				}
			}

			// The Amex mark follows its own flag, whether or not CreditCard is listed.
			if (Intent.IsAmexAvailable)
			{
				amexPaymentType.SetActive(true);
			}

			// IsPlayAgain selects the preset for the keep-playing label, spacing, top padding,
			// header and popup height.
			SetUISettings(Intent.IsPlayAgain ? playAgainUIData : regularUIData);
		}

		/// <summary>
		/// Hides every payment button and mark, including Apple Pay's, but leaves the amount texts
		/// and the terms toggle unchanged.
		/// </summary>
		public override void ResetState()
		{
			payPalPaymentType.SetActive(false);
			payPalButton.gameObject.SetActive(false);
			applePayPaymentType.SetActive(false);
			applePayButton.gameObject.SetActive(false);
			creditCardButton.gameObject.SetActive(false);
			amexPaymentType.SetActive(false);

			foreach (GameObject go in creditCardPaymentType)
			{
				go.SetActive(false);
			}
		}

		private void OnTermsAndConditionsClicked(string url)
		{
			TermsAndConditionsClicked.Invoke(url);
		}

		private void OnBonusAmountInfoButtonClicked()
		{
			BonusAmountInfoButtonClicked.Invoke();
		}

		private void OnCreditCardButtonClicked()
		{
			StartDepositingClicked.Invoke(DepositPaymentSystemType.CreditCard, termsAndConditionsToggle.isOn);
		}

		private void OnPayPalButtonClicked()
		{
			StartDepositingClicked.Invoke(DepositPaymentSystemType.PayPal, termsAndConditionsToggle.isOn);
		}

		private void OnApplePayButtonClicked()
		{
			StartDepositingClicked.Invoke(DepositPaymentSystemType.ApplePay, termsAndConditionsToggle.isOn);
		}

		private void OnCloseClicked()
		{
			CloseClicked.Invoke();
		}

		/// <summary>
		/// Replaces the height while the popup rect keeps its current width.
		/// </summary>
		private void SetUISettings(DepositInformationUIData data)
		{
			keepPlayingLabel.SetActive(data.IsKeepPlayingLabelActive);

			innerLayoutGroup.spacing 			= data.InnerContentSpacing;
			innerLayoutGroup.padding.top 		= data.InnerContentTopPadding;
			flexibleContentLayoutGroup.spacing	= data.CommonContentSpacing;

			headerText.text						= data.HeaderText;

			contentPopup.sizeDelta = new Vector2(contentPopup.sizeDelta.x, data.PopupHeight);
		}

		/// <summary>
		/// Layout preset edited in the inspector, one per mode. It shares its name with the
		/// saved-card popup's preset but has different fields.
		/// </summary>
		[Serializable]
		private class DepositInformationUIData
		{
			[SerializeField]
			public string	HeaderText;
			[SerializeField]
			public bool		IsKeepPlayingLabelActive;

			[SerializeField]
			public float	PopupHeight;
			[SerializeField]
			public float 	CommonContentSpacing;
			[SerializeField]
			public float	InnerContentSpacing;
			[SerializeField]
			public int		InnerContentTopPadding;
		}
	}
}
