/*
 * Intent for the card details popup view, carrying one remember-card flag.
 */
using IxbeLor.UserWallet.Data;

namespace IxbeLor.DepositingCash.Views
{
    public class CreditCardDetailsPopupViewIntent
    {
		public bool RememberCard;
    }
}
