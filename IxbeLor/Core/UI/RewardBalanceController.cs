/*
 * Formats tournament reward balances for the shared balance display, passing the fixed extra
 * arguments 0 and true to the humanizing extension.
 */
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Data;
namespace IxbeLor.Core.UI {
    public class RewardBalanceController : TypedBalanceController<RewardType> {
        protected override string GetTypedBalanceValue(decimal value, bool isIconNeeded) {
            return balanceType.GetHumanizedBalanceAmountText(value, isIconNeeded, 0f, true);
        }
    }
}
