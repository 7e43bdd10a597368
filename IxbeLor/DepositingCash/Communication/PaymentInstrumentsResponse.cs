/*
 * Lists the user's stored payment instruments, each with a one-time purchase token, the time it
 * was last used, its payment system and card type, a masked value and an end date.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PaymentInstrumentsResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public List<PaymentInstrument> Data { get; set; }

        [DataContract]
        public class PaymentInstrument
        {
            /// <summary>
            /// This token has the same name and string type as the oneTimePurchaseToken field that
            /// PurchaseStartRequest sends.
            /// </summary>
            [DataMember(Name = "oneTimePurchaseToken")]
            public string OneTimePurchaseToken { get; set; }

            [DataMember(Name = "lastUsedAt")]
            public DateTime LastUsedAt { get; set; }

            [DataMember(Name = "paymentSystemType")]
            public DepositPaymentSystemType PaymentSystemType { get; set; }

            [DataMember(Name = "maskedValue")]
            public string MaskedValue { get; set; }

            [DataMember(Name = "creditCardType")]
            public CreditCardType CreditCardType { get; set; }

            /// <summary>
            /// Unlike LastUsedAt, EndAt is kept as a raw string, so its text is passed on unparsed.
            /// </summary>
            [DataMember(Name = "endAt")]
            public string EndAt { get; set; }
        }
    }
}
