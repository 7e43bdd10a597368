// Game server stand-in: progression (XP and the seeded level-up ladder with its level rewards).
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Communication;
using IxbeLor.Progression.Communication;
using IxbeLor.Tournaments.Data;
using Newtonsoft.Json;

namespace GameServerStub
{
    public class LevelStep
    {
        [JsonProperty("xp")] public int Xp;
        [JsonProperty("reward")] public UserProgressionResponse.InnerReward Reward;
    }

    public partial class ServerState
    {
        /// <summary>The ladder: level n (1-based) is reached at Levels[n-1].Xp total XP.</summary>
        public List<LevelStep> Levels => Seed.Get<List<LevelStep>>("levels") ?? new List<LevelStep> { new LevelStep() };

        public int Level(User user) => Math.Max(1, Levels.Count(l => l.Xp <= user.Xp));

        public void AddXp(User user, decimal amount)
        {
            user.Xp += amount;
        }
    }

    public partial class GameServer
    {
        private int Level(User user) => State.Level(user);

        private Dictionary<int, UserProgressionRewardsResponse.Reward> UnclaimedLevelRewards(User user)
        {
            var levels = State.Levels;
            var result = new Dictionary<int, UserProgressionRewardsResponse.Reward>();
            for (var level = 2; level <= Level(user); level++)
            {
                var reward = levels[level - 1].Reward;
                if (reward != null && !user.LevelRewardsClaimed.Contains(level))
                {
                    result[level] = new UserProgressionRewardsResponse.Reward { Amount = reward.Amount, RewardType = reward.RewardType };
                }
            }
            return result;
        }

        private void MapProgression()
        {
            Api("GET", "progression", call =>
            {
                var user = call.User;
                var levels = State.Levels;
                var level = Level(user);
                var from = levels[level - 1].Xp;
                var next = level < levels.Count ? levels[level] : null;
                var current = (int)user.Xp - from;
                var needed = next == null ? 0 : next.Xp - from;
                return new UserProgressionResponse
                {
                    Data = new UserProgressionResponse.CommonData
                    {
                        UserProgression = new UserProgressionResponse.UserProgression
                        {
                            Level = level,
                            CurrentXp = current,
                            NextLevelXp = needed,
                            CurrentXpPercentage = needed == 0 ? 100 : Math.Min(100, current * 100 / needed),
                            NextLevelReward = next?.Reward
                        }
                    }
                };
            });

            Api("GET", "progression/rewards", call => new UserProgressionRewardsResponse
            {
                // no unclaimed level: no rewards at all, so the client shows no level-up popup
                Data = new UserProgressionRewardsResponse.CommonData { Rewards = UnclaimedLevelRewards(call.User) is { Count: > 0 } rewards ? rewards : null }
            });

            Api("POST", "progression/rewards", call =>
            {
                foreach (var pair in UnclaimedLevelRewards(call.User))
                {
                    call.User.LevelRewardsClaimed.Add(pair.Key);
                    State.Pay(call.User, pair.Value.RewardType, pair.Value.Amount, IxbeLor.UserWallet.Data.TransactionType.ProgressionReward);
                }
                return new BaseResponse();
            });
        }
    }
}
