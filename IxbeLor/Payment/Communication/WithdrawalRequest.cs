/*
 * Withdrawal request body: a whole-number amount serialized as "amount" and the email serialized
 * as "paymentEmail".
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Payment.Communication
{
    [DataContract]
    public class WithdrawalRequest : BaseServerRequest
    {
        [DataMember(Name = "amount")] public int Amount { get; set; }
        [DataMember(Name = "paymentEmail")] public string Email { get; set; }
    }
}
