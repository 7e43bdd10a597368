/*
 * Data contract for the progression GET response, where data.userProgression carries the level, XP
 * values and the next level's reward. UserProgression can also compare itself with an earlier
 * snapshot. ProgressionManager uses that comparison to decide whether to raise its update event,
 * whether the level changed and whether to play the XP animation.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Progression.Communication
{
    [DataContract]
    public class UserProgressionResponse : BaseResponse
    {
        [DataMember(Name = "data")] public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "userProgression")] public UserProgression UserProgression { get; set; }
        }

        [DataContract]
        public class UserProgression
        {
            [DataMember(Name = "level")] public int Level { get; set; }
            [DataMember(Name = "currentXp")] public int CurrentXp { get; set; }
            [DataMember(Name = "nextLevelXp")] public int NextLevelXp { get; set; }
            [DataMember(Name = "currentXpPercentage")] public int CurrentXpPercentage { get; set; }
            [DataMember(Name = "nextLevelReward")] public InnerReward NextLevelReward { get; set; }
            
            /// <summary>
            /// A null prev counts as updated but never as a level up, so the first load fires an
            /// update without the level-up flag. Example: prev level 3 with XP 40, now level 4 with
            /// XP 5, gives updated true and levelUp true. CurrentXpPercentage and NextLevelReward
            /// are not compared.
            /// </summary>
            public bool ValuesUpdated(UserProgression prev, out bool levelUp)
            {
                var updated = prev == null || Level != prev.Level || CurrentXp != prev.CurrentXp ||
                              NextLevelXp != prev.NextLevelXp;

                levelUp = prev != null && Level != prev.Level;

                return updated;
            }

            /// <summary>
            /// Unlike ValuesUpdated, a null prev returns false here, and a change in NextLevelXp
            /// alone does not count. So a first load never asks for the animation.
            /// </summary>
            public bool ValuesUpdatedToAnimate(UserProgression prev)
            {
                return prev != null && (LevelUpdated(prev) || CurrentXp != prev.CurrentXp);
            }

            /// <summary>
            /// Does not check prev for null; every caller shown checks it first.
            /// </summary>
            public bool LevelUpdated(UserProgression prev) => Level != prev.Level;
        }

        [DataContract]
        public class InnerReward
        {
            [DataMember(Name = "rewardType")] public RewardType RewardType { get; set; }
            [DataMember(Name = "amount")] public decimal Amount { get; set; }
        }
    }
}
