/*
 * Holds the deposit settings reply: the base response plus an optional data object listing the
 * payment system types offered, an amount of virtual currency and whether Amex is available, each
 * bound to its JSON key through its DataMember name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class GetSettingsResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "paymentSystemTypes")]
            public List<DepositPaymentSystemType> PaymentSystemTypes { get; set; }

            [DataMember(Name = "amountVirtualCurrency")]
            public decimal AmountVirtualCurrency { get; set; }

            [DataMember(Name = "isAmexAvailable")]
            public bool IsAmexAvailable { get; set; }
        }
    }
}
