/*
 * Carries a credit card popup's inputs plus a TaskCompletionSource that callers can await for the
 * resulting CreditCardTransactionData.
 */
using System.Threading.Tasks;

namespace IxbeLor.DepositingCash.Controllers {
    public class CreditCardDetailsPopupControllerIntent {
        public string ProductId;
        public string CaptureContext;
        public bool IsAmexAvailable;
        public string DepositSessionGuid;
        public TaskCompletionSource<CreditCardTransactionData> Tcs;
    }
}
