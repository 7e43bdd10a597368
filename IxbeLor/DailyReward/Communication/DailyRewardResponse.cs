/*
 * Data contract for the daily reward server payload, mapped through the DataMember names. The
 * top-level Data holds two reward tracks. The progressive track has a current ProgressDay and a
 * list of days. The consecutive track has days that each carry an IsToday flag. Every day lists
 * rewards as a type and a decimal amount.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.DayliReward.Data;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.DailyReward.Communication
{
    [DataContract]
    public class DailyRewardResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "progressive")]
            public ProgressiveDailyRewardData ProgressiveDailyRewardData { get; set; }

            [DataMember(Name = "consecutive")]
            public ConsecutiveDailyRewardData ConsecutiveDailyRewardData { get; set; }
        }

        [DataContract]
        public class Reward
        {
            [DataMember(Name = "type")]
            public RewardType Type { get; set; }

            [DataMember(Name = "amount")]
            public decimal Amount { get; set; }
        }

        [DataContract]
        public class ProgressiveDailyRewardData
        {
            [DataMember(Name = "progressDay")]
            public int ProgressDay { get; set; }

            [DataMember(Name = "days")]
            public List<ProgressiveDailyRewardDay> Days { get; set; }
        }

        [DataContract]
        public class ProgressiveDailyRewardDay
        {
            [DataMember(Name = "dayNumber")]
            public int DayNumber { get; set; }

            /// <summary>
            /// Nullable, so a progressive day may arrive without a status.
            /// </summary>
            [DataMember(Name = "status")]
            public DailyRewardProgressStatus? Status { get; set; }

            [DataMember(Name = "rewards")]
            public List<Reward> Rewards { get; set; }
        }

        [DataContract]
        public class ConsecutiveDailyRewardData
        {
            [DataMember(Name = "days")]
            public List<ConsecutiveDailyRewardDay> Days { get; set; }
        }

        [DataContract]
        public class ConsecutiveDailyRewardDay
        {
            [DataMember(Name = "dayNumber")]
            public int DayNumber { get; set; }

            /// <summary>
            /// DailyRewardManager opens the popup only when a day has this flag set and its status
            /// is Pending.
            /// </summary>
            [DataMember(Name = "isToday")]
            public bool IsToday { get; set; }

            /// <summary>
            /// Not nullable, unlike the progressive day's status.
            /// </summary>
            [DataMember(Name = "status")]
            public DailyRewardProgressStatus Status { get; set; }

            [DataMember(Name = "rewards")]
            public List<Reward> Rewards { get; set; }
        }

        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
    }
}
