/*
 * Maps the server's reply to a daily bonus or daily ad claim: the bonuses granted, each as a
 * currency type and amount, and when the next one becomes available.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.DailyBonus.Communication
{
    [DataContract]
    public class DailyBonusResultResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public BonusResultData Data { get; set; }
    }

    [DataContract]
    public class BonusResultData
    {
        [DataMember(Name = "nextIn")]
        public DateTime NextIn { get; set; }

        [DataMember(Name = "bonuses")]
        public List<Bonus> Bonuses { get; set; }
    }

    /// <summary>
    /// Also used by the daily bonus status response for its list of bonuses.
    /// </summary>
    [DataContract]
    public class Bonus
    {
        [DataMember(Name = "currencyType")]
        public CurrencyType CurrencyType { get; set; }

        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }
    }
}
