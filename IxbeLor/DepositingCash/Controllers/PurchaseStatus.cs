/*
 * Three purchase outcomes; Bought is zero, so an unset status reads as Bought.
 */
namespace IxbeLor.DepositingCash.Controllers
{
    public enum PurchaseStatus
    {
        Bought,
        DidNotBuy,
        DepositExpired
    }
}
