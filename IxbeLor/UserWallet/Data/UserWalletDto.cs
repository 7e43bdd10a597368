/*
 * One wallet entry: the currency type read from "walletType" and its decimal balance.
 */
using System.Runtime.Serialization;

namespace IxbeLor.UserWallet.Data
{
    [DataContract]
    public class UserWalletDto
    {
        [DataMember(Name = "walletType")] public CurrencyType CurrencyType { get; set; }
        [DataMember(Name = "balance")] public decimal Balance { get; set; }
    }
}
