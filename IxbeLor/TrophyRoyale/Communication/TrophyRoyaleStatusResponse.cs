/*
 * Data-contract model of the event status: an optional data block with id, lock flag, level, rank,
 * reward tiers, consolation pool, start and end dates, and reveal and VIP flags. Server time sits
 * beside the data block at the top level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.TrophyRoyale.Communication
{
    [DataContract]
    public class TrophyRoyaleStatusResponse : BaseResponse
    {
        [CanBeNull]
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }

        /// <summary>
        /// Sent even when Data is null, so time comparisons can use server time rather than the
        /// device clock.
        /// </summary>
        [DataMember(Name = "serverTime")]
        public DateTime ServerTime { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "trophyRoyaleId")]
            public string TrophyRoyaleId { get; set; }

            [DataMember(Name = "isLocked")]
            public bool IsLocked { get; set; }

            [DataMember(Name = "level")]
            public int Level { get; set; }

            [DataMember(Name = "rank")]
            public int Rank { get; set; }

            /// <summary>
            /// Reuses the results response's tier and consolation types, so both responses are read
            /// the same way.
            /// </summary>
            [DataMember(Name = "rewards")]
            public List<TrophyRoyaleResultsResponse.RewardData> Rewards { get; set; }

            [DataMember(Name = "consolationPrize")]
            public TrophyRoyaleResultsResponse.TrophyRoyaleConsolationPrizeData ConsolationPrize { get; set; }

            [DataMember(Name = "startDate")]
            public DateTime StartDate { get; set; }

            [DataMember(Name = "endDate")]
            public DateTime EndDate { get; set; }

            /// <summary>
            /// Flag read into TrophyRoyaleStatus that signals results are waiting to be revealed.
            /// </summary>
            [DataMember(Name = "isNeedToReveal")]
            public bool IsNeedToReveal { get; set; }

            [DataMember(Name = "isVip")]
            public bool IsVip { get; set; }
        }
    }
}
