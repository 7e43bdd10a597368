/*
 * Payment systems with None as zero; Free is its own member.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum DepositPaymentSystemType
    {
        None,
        PayPal,
        ApplePay,
        CreditCard,
        Free
    }
}
