/*
 * Carries the reply to a purchase finish call: an optional data object with a transaction id and
 * an action token, both plain strings read from their JSON keys.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PostPurchaseFinishResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "transactionId")]
            public string TransactionId { get; set; }

            [DataMember(Name = "actionToken")]
            public string ActionToken { get; set; }
        }
    }
}
