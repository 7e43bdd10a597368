/*
 * Card brands, with None as the zero default meaning no card.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum CreditCardType
    {
        None,
        Visa,
        MasterCard,
        Amex
    }
}
