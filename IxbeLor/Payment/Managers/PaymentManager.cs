/*
 * Lazy singleton that forwards withdrawal and history calls to a PaymentService created in Init.
 * Init must run before either call, since _paymentService stays null until then.
 */
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Payment.Communication;

namespace IxbeLor.Payment.Managers
{
    public class PaymentManager : LazySingleton<PaymentManager>
    {
        private PaymentService _paymentService;
        
        public void Init(CancellationToken cancellationToken)
        {
            // Calling Init again replaces the service with one bound to the new token.
            _paymentService = new PaymentService(cancellationToken);
        }

        public Task<ServerResponseMessage<WithdrawalResponse>> WithdrawAsync(int withdrawAmount, string email)
        {
            return _paymentService.WithdrawAsync(withdrawAmount, email);
        }

        public Task<ServerResponseMessage<HistoryResponse>> GetPaymentHistory()
        {
            return _paymentService.GetPaymentHistory();
        }
    }
}
