/*
 * Fills one transaction row with a label for its type, its creation date and a signed amount
 * coloured by direction. ProfileView creates one row per item and calls Initialize on it.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.UserWallet.Communication;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;

namespace IxbeLor.HomeScreen.Profile.UI
{
    public class TransactionElement : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI transactionType;
        [SerializeField] private TextMeshProUGUI transactionDate;
        [SerializeField] private TextMeshProUGUI transactionValue;
        [SerializeField] private Color transactionValuePlusColor;
        [SerializeField] private Color transactionValueMinusColor;

        public void Initialize(TransactionsResponse.Transaction transaction)
        {
            transactionType.text = transaction.GetVerboseTransactionType();
            // In a custom format, '/' is replaced by the current culture's date separator.
            transactionDate.text = transaction.CreatedAt.ToString("MM/dd/yyyy");

            // The sign comes from the direction, and the amount is formatted from its absolute
            // value.
            transactionValue.text = transaction.GetDirectionAsString() +
                                    transaction.EntryType.GetHumanizedBalanceAmountText(transaction.GetAmountAbs(), false, 0f);
            // Plus uses the plus colour; Minus and any other value use the minus colour.
            transactionValue.color = transaction.Direction switch
            {
                TransactionDirection.Plus => transactionValuePlusColor,
                TransactionDirection.Minus => transactionValueMinusColor,
                _ => transactionValueMinusColor
            };
        }
    }
}
