/*
 * Declares the async payment calls: a withdrawal of an integer amount to an email, and a payment
 * history fetch.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace IxbeLor.Payment.Communication
{
    public interface IPaymentApi
    {
        Task<ServerResponseMessage<WithdrawalResponse>> WithdrawAsync(int withdrawAmount, string email);

        Task<ServerResponseMessage<HistoryResponse>> GetPaymentHistory();
    }
}
