/*
 * Sends payment calls through the Payment server communicator. A withdrawal is a POST to
 * payment/withdrawal carrying the amount and email, and history is a GET to payment/history with
 * no body. The cancellation token is handed to the base service.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Payment.Communication
{
    public class PaymentService : BaseService, IPaymentApi
    {
        public PaymentService(CancellationToken cancellationToken) : base(ServerCommunicatorType.Payment,
            cancellationToken)
        {
        }

        public Task<ServerResponseMessage<WithdrawalResponse>> WithdrawAsync(int withdrawAmount, string email)
        {
            var request = new WithdrawalRequest()
            {
                Amount = withdrawAmount,
                Email = email
            };
            return SendRequestAsync<WithdrawalRequest, WithdrawalResponse>(request, "payment/withdrawal",
                HttpMethod.Post);
        }

        public Task<ServerResponseMessage<HistoryResponse>> GetPaymentHistory()
        {
            // The GET sends no payload, so a null body is passed, with BaseServerRequest used only
            // to fill the request type parameter.
            return SendRequestAsync<BaseServerRequest, HistoryResponse>(null, "payment/history",
                HttpMethod.Get);
        }
    }
}
