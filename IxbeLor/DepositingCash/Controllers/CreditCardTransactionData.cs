/*
 * Carries a popup's outcome through its TaskCompletionSource: the transient token to charge and
 * whether to remember the card.
 */
namespace IxbeLor.DepositingCash.Controllers
{
    public class CreditCardTransactionData
    {
        public string TransientToken { get; }
        public bool RememberCard { get; }

        public CreditCardTransactionData(string transientToken, bool rememberCard)
        {
            TransientToken = transientToken;
            RememberCard = rememberCard;
        }
    }
}
