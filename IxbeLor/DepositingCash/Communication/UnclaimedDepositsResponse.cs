/*
 * Lists deposits not yet claimed, each with an id, an action token, a reward list and wheel info
 * whose items pair a reward with a position index and a section color.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class UnclaimedDepositsResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public List<CommonData> Data { get; set; }

        /// <summary>
        /// Rewards and each wheel item's Reward share the DepositReward type, so one reward shape
        /// serves both the flat list and the wheel.
        /// </summary>
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "wheelInfo")]
            public WheelInfo WheelInfo { get; set; }

            [DataMember(Name = "actionToken")]
            public string ActionToken { get; set; }

            [DataMember(Name = "rewards")]
            public List<DepositReward> Rewards { get; set; }
        }

        [DataContract]
        public class WheelInfo
        {
            [DataMember(Name = "items")]
            public List<DepositWheelItemModel> Items { get; set; }
        }

        [DataContract]
        public class DepositWheelItemModel
        {
            [DataMember(Name = "reward")]
            public DepositReward Reward { get; set; }

            /// <summary>
            /// OrderIndex is a field separate from the list position, and nothing here sorts Items
            /// by it.
            /// </summary>
            [DataMember(Name = "orderIndex")]
            public int OrderIndex { get; set; }

            [DataMember(Name = "color")]
            public DepositWheelSectionColor Color { get; set; }
        }
    }
}
