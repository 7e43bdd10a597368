/*
 * A server request whose only payload is the session id given to its constructor, serialized under
 * the key "sessionId".
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PurchaseFinishRequest : BaseServerRequest
    {
        public PurchaseFinishRequest(string sessionId)
        {
            SessionId = sessionId;
        }

        [DataMember(Name = "sessionId")]
        public string SessionId { get; set; }
    }
}
