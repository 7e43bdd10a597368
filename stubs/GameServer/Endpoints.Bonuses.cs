// Game server stand-in: daily bonus and ad bonus, bonus gifts, the daily reward (consecutive and progressive days), rate us.
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.Core.Communication;
using IxbeLor.DailyBonus.Communication;
using IxbeLor.DailyReward.Communication;
using IxbeLor.DayliReward.Data;
using IxbeLor.RateUs.Communication;
using IxbeLor.RemoteSettings.BonusCashBox;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Data;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public partial class User
    {
        public readonly Dictionary<string, DateTime> BonusNextIn = new Dictionary<string, DateTime>();
        public readonly HashSet<BonusGiftType> GiftsClaimed = new HashSet<BonusGiftType>();
        public DateTime? DailyRewardLastDay;
        public int DailyRewardStreak;
        public int DailyRewardProgress;
        public bool DailyRewardLastRejected;
        public RateUsResponse.CommonData RateUs;
    }

    public partial class GameServer
    {
        // ---- daily bonus and ad bonus: a seeded amount every seeded number of hours ----

        private void MapBonus(string kind, string seedKey, TransactionType reason)
        {
            List<Bonus> Bonuses() => State.Seed.Raw[seedKey]?["bonuses"]?.ToObject<List<Bonus>>() ?? new List<Bonus>();
            DateTime NextIn(User user) => user.BonusNextIn.TryGetValue(kind, out var next) ? next : DateTime.UtcNow;

            Api("GET", "bonus/" + kind, call => new DailyBonusStatusResponse
            {
                Data = new BonusStatusData { IsAvailable = NextIn(call.User) <= DateTime.UtcNow, NextIn = NextIn(call.User), Bonuses = Bonuses() }
            });

            Api("POST", "bonus/" + kind, call =>
            {
                if (NextIn(call.User) > DateTime.UtcNow)
                {
                    throw new ApiError(100, "The bonus is not available yet.");
                }
                var bonuses = Bonuses();
                foreach (var bonus in bonuses)
                {
                    State.Credit(call.User, bonus.CurrencyType, bonus.Amount, reason);
                }
                var next = DateTime.UtcNow.AddHours(State.Seed.Raw[seedKey]?.Value<double?>("intervalHours") ?? 24);
                call.User.BonusNextIn[kind] = next;
                return new DailyBonusResultResponse { Data = new BonusResultData { NextIn = next, Bonuses = bonuses } };
            });
        }

        // ---- bonus gifts ----

        /// <summary>Gifts the user has earned and not claimed: a first-tournament gift for non-depositors, a come-back gift for depositors
        /// who have not played for the seeded number of days, the onboarding cash box once unlocked.</summary>
        private List<BonusGiftDto> AvailableGifts(User user)
        {
            var gifts = new List<BonusGiftDto>();
            var played = user.Tournaments.Where(t => t.Submitted && !t.Refunded).ToList();
            if (user.TotalDeposit == 0 && played.Count > 0)
            {
                gifts.Add(new BonusGiftDto { Type = BonusGiftType.FirstTournamentAsNonDepositorGift });
            }
            var churnDays = State.Seed.Raw.Value<double?>("churnDays") ?? 7;
            var lastPlayed = played.Select(t => t.FinishedAt ?? t.JoinedAt).DefaultIfEmpty(user.CreatedAt).Max();
            if (user.TotalDeposit > 0 && DateTime.UtcNow - lastPlayed > TimeSpan.FromDays(churnDays))
            {
                gifts.Add(new BonusGiftDto { Type = BonusGiftType.ChurnPreventionAsDepositorGift });
            }
            if (OnboardingStatus(user) >= UserOnboardingStatus.CashBoxUnlocked)
            {
                gifts.Add(new BonusGiftDto { Type = BonusGiftType.OnboardingCashBoxGift });
            }
            return gifts.Where(g => !user.GiftsClaimed.Contains(g.Type)).ToList();
        }

        private List<BonusGiftRewardsResponse.CommonData.Reward> GiftRewards(BonusGiftType type)
        {
            if (type == BonusGiftType.OnboardingCashBoxGift)
            {
                var box = Category("Bonus")["CashBox"];
                var options = box == null ? new List<BonusCashBoxSettingsData>() : JsonConvert.DeserializeObject<List<BonusCashBoxSettingsData>>(box.ToString());
                var roll = (decimal)State.Random.NextDouble() * options.Sum(o => o.Probability);
                foreach (var option in options)
                {
                    roll -= option.Probability;
                    if (roll <= 0)
                    {
                        return new List<BonusGiftRewardsResponse.CommonData.Reward>
                        {
                            new BonusGiftRewardsResponse.CommonData.Reward { Type = option.Reward.RewardType, Amount = option.Reward.Amount }
                        };
                    }
                }
                return new List<BonusGiftRewardsResponse.CommonData.Reward>();
            }
            return State.Seed.Raw["bonusGifts"]?[type.ToString()]?.ToObject<List<BonusGiftRewardsResponse.CommonData.Reward>>()
                   ?? new List<BonusGiftRewardsResponse.CommonData.Reward>();
        }

        // ---- daily reward: consecutive days (a streak that restarts when a day is missed) and progressive days ----

        private List<List<DailyRewardResponse.Reward>> ConsecutiveDays() =>
            State.Seed.Raw["dailyReward"]?["consecutive"]?.ToObject<List<List<DailyRewardResponse.Reward>>>() ?? new List<List<DailyRewardResponse.Reward>>();

        private List<DailyRewardResponse.ProgressiveDailyRewardDay> ProgressiveDays() =>
            State.Seed.Raw["dailyReward"]?["progressive"]?.ToObject<List<DailyRewardResponse.ProgressiveDailyRewardDay>>() ?? new List<DailyRewardResponse.ProgressiveDailyRewardDay>();

        private static bool HandledToday(User user) => user.DailyRewardLastDay == DateTime.UtcNow.Date;

        /// <summary>Today's place in the consecutive cycle (1-based).</summary>
        private int TodayNumber(User user)
        {
            var cycle = Math.Max(1, ConsecutiveDays().Count);
            if (HandledToday(user))
            {
                return (user.DailyRewardStreak - 1) % cycle + 1;
            }
            var continues = user.DailyRewardLastDay == DateTime.UtcNow.Date.AddDays(-1);
            return (continues ? user.DailyRewardStreak : 0) % cycle + 1;
        }

        private DailyRewardResponse.CommonData DailyRewardOf(User user)
        {
            var today = TodayNumber(user);
            var handled = HandledToday(user);
            var progressDay = user.DailyRewardProgress;
            return new DailyRewardResponse.CommonData
            {
                ConsecutiveDailyRewardData = new DailyRewardResponse.ConsecutiveDailyRewardData
                {
                    Days = ConsecutiveDays().Select((rewards, i) => new DailyRewardResponse.ConsecutiveDailyRewardDay
                    {
                        DayNumber = i + 1,
                        IsToday = i + 1 == today,
                        Rewards = rewards,
                        Status = i + 1 < today ? DailyRewardProgressStatus.Collected
                            : i + 1 > today || !handled ? DailyRewardProgressStatus.Pending
                            : user.DailyRewardLastRejected ? DailyRewardProgressStatus.Rejected
                            : DailyRewardProgressStatus.Collected
                    }).ToList()
                },
                ProgressiveDailyRewardData = new DailyRewardResponse.ProgressiveDailyRewardData
                {
                    ProgressDay = progressDay,
                    Days = ProgressiveDays().Select(d => new DailyRewardResponse.ProgressiveDailyRewardDay
                    {
                        DayNumber = d.DayNumber,
                        Rewards = d.Rewards,
                        Status = d.DayNumber <= progressDay ? DailyRewardProgressStatus.Collected : DailyRewardProgressStatus.Pending
                    }).ToList()
                }
            };
        }

        private void HandleDailyReward(User user, bool rejected)
        {
            if (HandledToday(user))
            {
                throw new ApiError(100, "Today's reward was already handled.");
            }
            var today = TodayNumber(user);
            user.DailyRewardStreak = user.DailyRewardLastDay == DateTime.UtcNow.Date.AddDays(-1) ? user.DailyRewardStreak + 1 : 1;
            user.DailyRewardLastDay = DateTime.UtcNow.Date;
            user.DailyRewardLastRejected = rejected;
            if (rejected)
            {
                return;
            }
            var days = ConsecutiveDays();
            foreach (var reward in today <= days.Count ? days[today - 1] : new List<DailyRewardResponse.Reward>())
            {
                State.Pay(user, reward.Type, reward.Amount, TransactionType.DailyReward);
            }
            user.DailyRewardProgress++;
            var progressive = ProgressiveDays().FirstOrDefault(d => d.DayNumber == user.DailyRewardProgress);
            foreach (var reward in progressive?.Rewards ?? new List<DailyRewardResponse.Reward>())
            {
                State.Pay(user, reward.Type, reward.Amount, TransactionType.DailyReward);
            }
        }

        private void MapBonuses()
        {
            MapBonus("daily", "dailyBonus", TransactionType.DailyBonus);
            MapBonus("ad", "adBonus", TransactionType.AdBonus);

            Api("GET", "bonus/gifts", call =>
            {
                var types = call.QueryAll("Types").Select(t => (BonusGiftType)int.Parse(t)).ToList();
                return new BonusGiftsResponse { Data = AvailableGifts(call.User).Where(g => types.Count == 0 || types.Contains(g.Type)).ToList() };
            });

            Api("POST", "bonus/gifts/{type}/claim", call =>
            {
                var type = (BonusGiftType)int.Parse(call.Route("type"));
                if (AvailableGifts(call.User).All(g => g.Type != type))
                {
                    throw new ApiError(100, "This gift is not available.");
                }
                call.User.GiftsClaimed.Add(type);
                var rewards = GiftRewards(type);
                foreach (var reward in rewards)
                {
                    State.Pay(call.User, reward.Type, reward.Amount, TransactionType.AddAsset);
                }
                return new BonusGiftRewardsResponse { Data = new BonusGiftRewardsResponse.CommonData { Rewards = rewards } };
            });

            Api("GET", "rewards/progressive-daily", call => new DailyRewardResponse { Data = DailyRewardOf(call.User) });

            Api("POST", "rewards/progressive-daily", call =>
            {
                HandleDailyReward(call.User, false);
                return new BaseResponse();
            });

            Api("DELETE", "rewards/progressive-daily", call =>
            {
                HandleDailyReward(call.User, true);
                return new BaseResponse();
            });

            Api("GET", "feedbacks/rate-us", call => new RateUsResponse { Data = call.User.RateUs });

            Api("POST", "feedbacks/rate-us", call =>
            {
                var request = call.Read<RateUsRequest>();
                call.User.RateUs = new RateUsResponse.CommonData { Id = Guid.NewGuid().ToString(), Rate = request?.Rate ?? 0, Suggestion = request?.Message };
                return new RateUsResponse { Data = call.User.RateUs };
            });

            Api("PUT", "feedbacks/rate-us/{id}", call =>
            {
                if (call.User.RateUs == null || call.User.RateUs.Id != call.Route("id"))
                {
                    throw new ApiError(100, "Rating not found.");
                }
                var request = call.Read<RateUsRequestPut>();
                call.User.RateUs.Rate = request?.Rate ?? call.User.RateUs.Rate;
                call.User.RateUs.Suggestion = request?.Message ?? call.User.RateUs.Suggestion;
                return new RateUsResponse { Data = call.User.RateUs };
            });
        }
    }
}
