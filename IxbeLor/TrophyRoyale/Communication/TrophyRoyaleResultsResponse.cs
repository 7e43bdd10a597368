/*
 * Data-contract model of the event results: an optional data block holding the event id, its
 * settings (ranked reward tiers, consolation pool, end date), the caller's own standing and the
 * top list. The nested types are shared with the status response, which reuses RewardData and the
 * consolation type. Each participant pairs user profile data with a rank and a score.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using static IxbeLor.Tournaments.Data.Reward;

namespace IxbeLor.TrophyRoyale.Communication
{
    [DataContract]
    public class TrophyRoyaleResultsResponse : BaseResponse
    {
        [CanBeNull]
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// The id is a string here, while the booster response carries it as a Guid.
            /// </summary>
            [DataMember(Name = "trophyRoyaleId")]
            public string TrophyRoyaleId { get; set; }

            [DataMember(Name = "settings")]
            public TrophyRoyaleSettings Settings { get; set; }

            /// <summary>
            /// The caller's own entry, whose Rank is matched against the reward tiers to find a
            /// prize.
            /// </summary>
            [DataMember(Name = "self")]
            public TrophyRoyaleParticipantData Self { get; set; }

            /// <summary>
            /// Consumers sort this list by Rank themselves rather than relying on its order.
            /// </summary>
            [DataMember(Name = "top")]
            public List<TrophyRoyaleParticipantData> Top { get; set; }
        }


        [DataContract]
        public class TrophyRoyaleSettings
        {
            /// <summary>
            /// One entry per rank tier; a rank with no matching tier gets no ranked reward.
            /// </summary>
            [DataMember(Name = "rewards")]
            public List<RewardData> Rewards { get; set; }
            [DataMember(Name = "consolationPrize")]
            public TrophyRoyaleConsolationPrizeData ConsolationPrize { get;set; }
            [DataMember(Name = "endDate")]
            public DateTime EndDate { get; set; }
        }

        [DataContract]
        public class RewardData
        {
            /// <summary>
            /// Compared for equality with a participant's rank, so tiers map to exact places.
            /// </summary>
            [DataMember(Name = "rank")]
            public int Rank { get; set; }
            [DataMember(Name = "rewards")]
            public List<InnerReward> Rewards { get; set; }
        }

        [DataContract]
        public class TrophyRoyaleConsolationPrizeData
        {
            /// <summary>
            /// Pool offered to players without a ranked reward; an empty or missing pool means no
            /// consolation.
            /// </summary>
            [DataMember(Name = "possibleRewards")]
            public List<InnerReward> PossibleRewards { get; set; }
        }
        
        
        [DataContract]
        public class TrophyRoyaleParticipantData
        {
            /// <summary>
            /// Profile data for the participant, read by the booster player model for avatar and
            /// name.
            /// </summary>
            [DataMember(Name = "user")]
            public UserData User { get; set; }

            [DataMember(Name = "rank")]
            public int Rank { get; set; }

            [DataMember(Name = "score")]
            public int Score { get; set; }
        }

        [DataContract]
        public class UserData
        {
            [DataMember(Name = "userId")]
            public string UserId { get; set; }

            [DataMember(Name = "userName")]
            public string UserName { get; set; }

            [DataMember(Name = "firstName")]
            public string FirstName { get; set; }

            [DataMember(Name = "lastName")]
            public string LastName { get; set; }

            [DataMember(Name = "avatar")]
            public string Avatar { get; set; }

            [DataMember(Name = "avatarId")]
            public string AvatarId { get; set; }

            [DataMember(Name = "isVipBattlePass")]
            public bool IsVipBattlePass { get; set; }
        }
    }
}
