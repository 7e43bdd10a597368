/*
 * Builds the purchase start call body from a session id, a one-time purchase token and a flag
 * asking to save the payment instrument, each serialized under its matching camel-case key.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PurchaseStartRequest : BaseServerRequest
    {
        /// <summary>
        /// The constructor does no checks; null strings pass straight into the properties.
        /// </summary>
        public PurchaseStartRequest(string sessionId, string oneTimePurchaseToken, bool needToSavePaymentInstrument)
        {
            SessionId = sessionId;
            OneTimePurchaseToken = oneTimePurchaseToken;
            NeedToSavePaymentInstrument = needToSavePaymentInstrument;
        }

        [DataMember(Name = "sessionId")]
        public string SessionId { get; set; }

        [DataMember(Name = "oneTimePurchaseToken")]
        public string OneTimePurchaseToken { get; set; }

        [DataMember(Name = "needToSavePaymentInstrument")]
        public bool NeedToSavePaymentInstrument { get; set; }
    }
}
