/*
 * Carries the reply to a purchase start call: an optional data object with a session id and a
 * checkout URL, each left null when its key is absent from the JSON.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PostPurchaseStartResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "sessionId")]
            public string SessionId { get; set; }

            [DataMember(Name = "checkOutUrl")]
            public string CheckOutUrl { get; set; }
        }
    }
}
