/*
 * Data contract for a player's progress in a quest: the quest id and one entry per stage with
 * points, collection time and status. DefaultData builds a starting record locally without any
 * request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Quests.Communication
{
    [DataContract]
    public class QuestsUserProgressionResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "questId")] public string QuestId { get; set; }
            [DataMember(Name = "questUserProgress")] public List<QuestProgress> QuestUserProgress { get; set; }
        
            /// <summary>
            /// Example: DefaultData("q", start) gives one entry with QuestNumber 1, Points 0,
            /// CollectedAt start and Status InProgress. A new list is built on each call, so
            /// callers never share it.
            /// </summary>
            public static CommonData DefaultData(string id, DateTime startDate)
            {
                return new CommonData()
                {
                    QuestId = id,
                    QuestUserProgress = new List<QuestProgress>()
                    {
                        new QuestProgress()
                        {
                            QuestNumber = 1,
                            Points = 0,
                            CollectedAt = startDate,
                            Status = QuestMetagameStatus.InProgress
                        }
                    }
                };
            }
        }

        [DataContract]
        public class QuestProgress
        {
            [DataMember(Name = "questNumber")] public int QuestNumber { get; set; }
            [DataMember(Name = "points")] public int Points { get; set; }
            /// <summary>
            /// Nullable, so an entry may have no collection time; DefaultData fills it with the
            /// start date.
            /// </summary>
            [DataMember(Name = "collectedAt")] public DateTime? CollectedAt { get; set; }
            [DataMember(Name = "status")] public QuestMetagameStatus Status { get; set; }
        }
    }
}
