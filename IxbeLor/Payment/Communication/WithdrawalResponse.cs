/*
 * Reply to a withdrawal request: an optional "data" object holding the user's wallets and the
 * created order id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.Payment.Communication
{
    [DataContract]
    public class WithdrawalResponse : BaseResponse
    {
        /// <summary>
        /// Data may be null, so callers check it before reading the order id.
        /// </summary>
        [DataMember(Name = "data"), CanBeNull] public CommonData Data { get; set; }

        [DataContract]
        public new class CommonData
        {
            [DataMember(Name = "wallets")] public List<UserWalletDto> Wallets { get; set; }
            [DataMember(Name = "orderId")] public string OrderId { get; set; }
        }
    }
}
