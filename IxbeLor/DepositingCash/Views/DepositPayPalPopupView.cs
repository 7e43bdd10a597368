/*
 * Declares a PayPal deposit popup with no behaviour beyond its navigation view base.
 */
using IxbeLor.Core.Navigation;

namespace IxbeLor.DepositingCash.Views
{
	public class DepositPayPalPopupView : NavView<EmptyIntent>
	{
	}
}
