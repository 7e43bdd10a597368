/*
 * Shows a discounted tournament entry fee in three text fields: the sale price, the original price
 * and the currency icon, with an optional prefix before the icon. The public overload turns two
 * wallet amounts into display text and passes them to the private overload, which writes the
 * labels. GetSalePercent works out the price change between the same two amounts as a percentage
 * string.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;

namespace IxbeLor.Tournaments.UI
{
    public class EntryFeeSaleTextView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI entryFeeSaleAmountText;
        [SerializeField]
        private TextMeshProUGUI entryFeeSaleWasAmountText;
        [SerializeField]
        private TextMeshProUGUI entryFeeSaleIconText;

        private void SetEntryFeeSaleAmount(string entryFeeAmountText, string entryFeeWasAmountText, CurrencyType entryFeeCurrencyType, string entryFeeCurrencyPrefixText = null)
        {
            entryFeeSaleAmountText.text = entryFeeAmountText;
            entryFeeSaleWasAmountText.text = entryFeeWasAmountText;
            // The original-price label takes the sale label's font size at the moment of the call,
            // so both amounts render at the same size.
            entryFeeSaleWasAmountText.fontSize = entryFeeSaleAmountText.fontSize;
            // With no prefix the label is just the currency's balance icon; otherwise the prefix
            // is placed directly before the icon with no separator.
            entryFeeSaleIconText.text = entryFeeCurrencyPrefixText.IsNullOrEmpty() ? entryFeeCurrencyType.GetBalanceIcon() : entryFeeCurrencyPrefixText + entryFeeCurrencyType.GetBalanceIcon();
        }

        public void SetEntryFeeSaleAmount(UserWalletDto entryFee, UserWalletDto saleEntryFee, string entryFeeCurrencyPrefixText = null)
        {
            var entryFeeText = entryFee.CurrencyType.GetHumanizedBalanceAmountText(entryFee.Balance);
            var saleEntryFeeText = saleEntryFee.CurrencyType.GetHumanizedBalanceAmountText(saleEntryFee.Balance);
            // The sale amount goes into the main label and the regular fee into the "was" label,
            // and the icon always uses the regular fee's currency.
            SetEntryFeeSaleAmount(saleEntryFeeText, entryFeeText, entryFee.CurrencyType, entryFeeCurrencyPrefixText);
        }

        public string GetSalePercent(UserWalletDto entryFee, UserWalletDto saleEntryFee)
        {
            // Relative change of the sale balance against the regular balance, scaled to percent,
            // so a cheaper sale gives a negative value.
            var percent = (saleEntryFee.Balance / entryFee.Balance - 1) * 100;
            // The "0.#" format keeps at most one decimal digit, so -12.34 prints as "-12.3%" and
            // -20 prints as "-20%".
            return $"{(double)percent:0.#}%";
        }
    }
}
