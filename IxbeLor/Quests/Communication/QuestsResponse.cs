/*
 * Data contract for the active quest. It carries the quest's id, time window and name, a list of
 * stages each with a number, reward and points value, string asset references and three per-event
 * point values. StagedQuestDataResponse inherits CommonData to add user progress to the same
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Quests.Communication
{
    [DataContract]
    public class QuestsResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "questId")] public string QuestId { get; set; }
            [DataMember(Name = "startAt")] public DateTime StartAt { get; set; }
            [DataMember(Name = "endAt")] public DateTime EndAt { get; set; }
            /// <summary>
            /// The JSON key is "metagames", while the property is spelled MetaGames.
            /// </summary>
            [DataMember(Name = "metagames")] public List<Metagame> MetaGames { get; set; }
            [DataMember(Name = "assets")] public AssetModel Assets { get; set; }
            /// <summary>
            /// The keys mix plural "pointsForFirstPlace" with singular "pointForScore" and
            /// "pointForCashTournament". Each name must match the server's key exactly.
            /// </summary>
            [DataMember(Name = "pointsForFirstPlace")] public int PointsForFirstPlace { get; set; }
            [DataMember(Name = "pointForScore")] public int PointForScore { get; set; }
            [DataMember(Name = "pointForCashTournament")] public int PointForCashTournament { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
        }

        [DataContract]
        public class Metagame
        {
            /// <summary>
            /// QuestsUserProgressionResponse.QuestProgress carries the same kind of stage number,
            /// which DefaultData starts at 1.
            /// </summary>
            [DataMember(Name = "questNumber")] public int QuestNumber { get; set; }
            [DataMember(Name = "reward")] public Reward Reward { get; set; }
            [DataMember(Name = "points")] public int Points { get; set; }
        }

        [DataContract]
        public class Reward
        {
            /// <summary>
            /// The key here is "type", unlike "rewardType" in the progression InnerReward.
            /// </summary>
            [DataMember(Name = "type")] public RewardType Type { get; set; }
            [DataMember(Name = "amount")] public decimal Amount { get; set; }
        }
        
        [DataContract]
        public class AssetModel
        {
            /// <summary>
            /// Every asset is a plain string kept as received; nothing in this contract resolves
            /// it.
            /// </summary>
            [DataMember(Name = "floatingIcon")] public string FloatingIcon { get; set; }
            [DataMember(Name = "background")] public string Background { get; set; }
            [DataMember(Name = "symbolIcon")] public string SymbolIcon { get; set; }
            [DataMember(Name = "rectangle")] public string Rectangle { get; set; }
            [DataMember(Name = "number")] public string Number { get; set; }
            [DataMember(Name = "grandPrize")] public string GrandPrize { get; set; }
            [DataMember(Name = "grandPrizeRectangle")] public string GrandPrizeRectangle { get; set; }
            [DataMember(Name = "smallBackground")] public string SmallBackground { get; set; }
        }
    }
}
