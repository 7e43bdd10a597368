/*
 * Data contract for the wallet reply: the "data" object holds a "wallets" list of per-currency
 * balances, and Data itself may be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.UserWallet.Communication
{
    [DataContract]
    public class UserWalletResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "wallets")] public List<UserWalletDto> Wallets { get; set; }
        }

        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
    }
}
