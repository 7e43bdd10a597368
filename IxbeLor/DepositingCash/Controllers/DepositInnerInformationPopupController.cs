/*
 * Shows the bonus-cash information popup. Show logs a single view event carrying the product id,
 * deposit session GUID and VIP flag, then shows a view that needs no data.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Views;
using IxbeLor.User.Managers;

namespace IxbeLor.DepositingCash.Controllers
{
    /// <summary>
    /// The deposit information popup fills this from its own intent, so this event shares its
    /// deposit_id.
    /// </summary>
    public class DepositInnerInformationPopupIntent
    {
        public string ProductID;
        public string DepositSessionGuid;
    }

    public class DepositInnerInformationPopupController : NavViewController<DepositInnerInformationPopupView,
        DepositInnerInformationPopupIntent, EmptyIntent>
    {
        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            MonoSingleton<Analytics>.Instance.LogEvent(
                action: "viewed",
                @object: "pop_up",
                screen: "store",
                value1: "bonus_cash_information",
                value2: Intent.ProductID,
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat("deposit_id", Intent.DepositSessionGuid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", UserManager.Instance.UserData.IsVip)).ToString());

            ShowView(new EmptyIntent());
        }
    }
}
