/*
 * Shows balances as whole numbers with group separators, ignoring the icon flag: 1234567 becomes
 * 1,234,567 in English cultures.
 */
using UnityEngine;
using IxbeLor.Core.UI;
using IxbeLor.UserWallet.Data;

namespace Features.Gameplay
{
    public class ScoreBalanceController : TypedBalanceController<CurrencyType>
    {
        protected override string GetTypedBalanceValue(decimal value, bool isIconNeeded)
        {
            return $"{value:n0}";
        }
    }
}
