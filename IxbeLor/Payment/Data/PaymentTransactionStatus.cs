/*
 * Numbers the states a payment transaction can report, with explicit codes 0 to 6.
 */
namespace IxbeLor.Payment.Data
{
    public enum PaymentTransactionStatus
    {
        Processing = 0,
        Succeeded = 1,
        Flagged = 2,
        Failed = 3,
        Unclaimed = 4,
        Refunded = 5,
        NotApproved = 6
    }
}
