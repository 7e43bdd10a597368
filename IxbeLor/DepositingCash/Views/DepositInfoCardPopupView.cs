/*
 * Shows a confirmation popup for paying a deposit with a saved card. Initialize fills in the
 * amounts, the masked card number and the brand image from the intent. It then turns on marks for
 * the offered payment systems and applies one of two layout presets. ResetState only turns those
 * payment marks off, so it must run before the next Initialize to clear marks left by an earlier
 * intent. Button clicks are passed on as argument-less events for listeners to handle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.DepositingCash.Views
{
	/// <summary>
	/// Data supplied before Initialize. NewBalanceAmount maps the credited sum to the balance to
	/// display, so the view never reads a wallet. AvailablePaymentSystemTypes is iterated and must
	/// not be null.
	/// </summary>
	public class DepositInfoCardPopupViewIntent
	{
		public decimal								DepositAmount;
		public decimal								BonusAmount;
		public Func<decimal, decimal>				NewBalanceAmount;
		public List<DepositPaymentSystemType>		AvailablePaymentSystemTypes;
		public bool									IsAmexAvailable;
		public string								CardNumberMasked;
		public CreditCardType						CardType;
		public bool									IsPlayAgain;
		public bool									IsRandomBonus;
	}

	public class DepositInfoCardPopupView : NavView<DepositInfoCardPopupViewIntent>
	{
		/// <summary>
		/// Only the last group is filled in: CardNumberMasked "1234" is shown as "xxxx xxxx xxxx
		/// 1234".
		/// </summary>
		private const string CardNumberMask = "xxxx xxxx xxxx {0}";

		public event Action CloseClicked					= () => { };
		public event Action BonusAmountInfoClicked			= () => { };
		public event Action CompletePaymentClicked			= () => { };
		public event Action EditCardClicked 				= () => { };

		[SerializeField]
		private TextMeshProUGUI 	depositAmountText;
		[SerializeField]
		private TextMeshProUGUI 	bonusAmountText;
		[SerializeField]
		private TextMeshProUGUI		newBalanceAmountText;
		[SerializeField]
		private TextMeshProUGUI 	maskNumberText;
		[SerializeField]
		private GameObject 			visaImage;
		[SerializeField]
		private GameObject 			masterCardImage;
		[SerializeField]
		private GameObject 			amexImage;
		[SerializeField, Space]
		private GameObject 			applePayPaymentType;
		[SerializeField]
		private GameObject 			payPalPaymentType;
		[SerializeField]
		private GameObject 			amexPaymentType;
		[SerializeField]
		private List<GameObject>	creditCardPaymentType;
		[SerializeField]
		private Button 				editCardButton;
		[SerializeField]
		private Button 				completePaymentButton;
		[SerializeField]
		private Button 				closeButton;
		[SerializeField]
		private Button 				bonusAmountInfoButton;

		// sizes
		[SerializeField, Header("SizeSettings")]
		private GameObject						outOfCashLabel;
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

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();

			closeButton.onClick.AddListener(OnCloseClicked);
			bonusAmountInfoButton.onClick.AddListener(OnBonusAmountInfoButtonClicked);
			completePaymentButton.onClick.AddListener(OnCompletePaymentClicked);
			editCardButton.onClick.AddListener(OnEditCardClicked);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();

			closeButton.onClick.RemoveListener(OnCloseClicked);
			bonusAmountInfoButton.onClick.RemoveListener(OnBonusAmountInfoButtonClicked);
			completePaymentButton.onClick.RemoveListener(OnCompletePaymentClicked);
			editCardButton.onClick.RemoveListener(OnEditCardClicked);
		}

		public override void ResetState()
		{
			payPalPaymentType.SetActive(false);
			applePayPaymentType.SetActive(false);
			amexPaymentType.SetActive(false);

			foreach (GameObject go in creditCardPaymentType)
			{
				go.SetActive(false);
			}
		}

		public override void Initialize()
		{
			string depositAmount = CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.DepositAmount, false, 0f);
			depositAmountText.text = depositAmount;

			// With a random bonus no figure is printed; sprite 0 of the text's sprite asset is
			// shown instead.
			bonusAmountText.text = Intent.IsRandomBonus ? "<sprite=0>" : CurrencyType.Cash.GetHumanizedBalanceAmountText(Intent.BonusAmount, false, 0f);

			// The function receives deposit plus bonus even when the bonus is random, so deposit
			// 20 with bonus 5 passes 25. With a random bonus the formatted result is followed by "
			// + " and the sprite.
			string newBalanceAmount = CurrencyType.Cash.GetHumanizedBalanceAmountText(
				Intent.NewBalanceAmount.Invoke(Intent.DepositAmount + Intent.BonusAmount), false, 0f);
			newBalanceAmountText.text = Intent.IsRandomBonus
				? newBalanceAmount + " + <sprite=0>"
				: newBalanceAmount;

			maskNumberText.text = string.Format(CardNumberMask, Intent.CardNumberMasked);
			visaImage.SetActive(Intent.CardType == CreditCardType.Visa);
			masterCardImage.SetActive(Intent.CardType == CreditCardType.MasterCard);
			amexImage.SetActive(Intent.CardType == CreditCardType.Amex);

			// Only PayPal and CreditCard turn anything on here; any other type falls to default
			// and shows nothing. Duplicate entries are harmless, and an empty list leaves every
			// payment mark hidden.
			foreach (DepositPaymentSystemType depositPaymentSystem in Intent.AvailablePaymentSystemTypes)
			{
				switch (depositPaymentSystem)
				{
					case DepositPaymentSystemType.PayPal:
						payPalPaymentType.SetActive(true);
						break;

					case DepositPaymentSystemType.CreditCard:
						foreach (GameObject go in creditCardPaymentType)
						{
							go.SetActive(true);
						}
						break;

					default:
						break;
				}
			}

			// The Amex mark follows its own flag, not the list.
			if (Intent.IsAmexAvailable)
			{
				amexPaymentType.SetActive(true);
			}

			// IsPlayAgain picks the preset for the out-of-cash label, paddings, spacing, header
			// and height.
			SetUISettings(Intent.IsPlayAgain ? playAgainUIData : regularUIData);
		}

		private void OnCloseClicked()
		{
			CloseClicked.Invoke();
		}

		private void OnBonusAmountInfoButtonClicked()
		{
			BonusAmountInfoClicked.Invoke();
		}

		private void OnCompletePaymentClicked()
		{
			CompletePaymentClicked.Invoke();
		}

		private void OnEditCardClicked()
		{
			EditCardClicked.Invoke();
		}

		/// <summary>
		/// Only the popup rect's height changes; its width is kept from the current sizeDelta.
		/// </summary>
		private void SetUISettings(DepositInformationUIData data)
		{
			outOfCashLabel.SetActive(data.IsOutOfCashLabelActive);

			innerLayoutGroup.padding.bottom		= data.InnerContentBottomPadding;
			innerLayoutGroup.padding.top		= data.InnerContentTopPadding;

			flexibleContentLayoutGroup.spacing 	= data.CommonContentSpacing;

			headerText.text						= data.HeaderText;

			contentPopup.sizeDelta = new Vector2(contentPopup.sizeDelta.x, data.PopupHeight);
		}

		/// <summary>
		/// Layout preset edited in the inspector, with one instance for the regular mode and one
		/// for play again.
		/// </summary>
		[Serializable]
		private class DepositInformationUIData
		{
			[SerializeField]
			public string	HeaderText;
			[SerializeField]
			public bool		IsOutOfCashLabelActive;

			[SerializeField]
			public float	PopupHeight;
			[SerializeField]
			public float	CommonContentSpacing;
			[SerializeField]
			public int		InnerContentBottomPadding;
			[SerializeField]
			public int		InnerContentTopPadding;
		}
	}
}
