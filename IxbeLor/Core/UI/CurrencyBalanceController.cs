/*
 * Formats currency balances for the shared animated balance display by calling the currency-type
 * extension, with the icon when asked.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.UserWallet.Data;
namespace IxbeLor.Core.UI {
    public class CurrencyBalanceController : TypedBalanceController<CurrencyType> {
        
        protected override string GetTypedBalanceValue(decimal value, bool isIconNeeded) {
            return balanceType.GetHumanizedBalanceAmountText(value, isIconNeeded);
        }
    }
}
