/*
 * Holds three decimal amounts for a currency change: previous, current and amount.
 */
using IxbeLor.CurrencyAnimation.UI;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.Data
{
    public class CurrencyUpdateData
    {
        public decimal PrevAmount;
        public decimal CurrentAmount;
        public decimal Amount;
    }
}
