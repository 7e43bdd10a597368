// Game server stand-in: the meta features (quests, challenges, stamps, streaks, VIP and battle pass, trophy royale and its booster,
// level-up bonus, invite friends, deep-link rewards). Each feature's settings come from seed.json; its progress is counted from the
// user's finished tournaments since the feature started (the server's start day), and claims are recorded on the user.
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Challenges.Communication;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Communication;
using IxbeLor.DeepLinks.Communication;
using IxbeLor.DeepLinks.Data;
using IxbeLor.InviteFriends.Communication;
using IxbeLor.LevelUpBonus.Communication;
using IxbeLor.Quests.Communication;
using IxbeLor.Stamps.Communication;
using IxbeLor.Streaks.Communication;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.UserWallet.Data;
using IxbeLor.VIP.Communication;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Reward = IxbeLor.Tournaments.Data.Reward;

namespace GameServerStub
{
    public partial class User
    {
        public readonly HashSet<string> Claimed = new HashSet<string>();
        public readonly Dictionary<string, DateTime> Unlocked = new Dictionary<string, DateTime>();
        public int StreakProgress;
        public string StreakId;
        public DateTime? BoosterStart;
        public DateTime? BoosterEnd;
        public string ReferrerCode;
        public readonly List<string> Referrals = new List<string>();
        public int? LevelUpStartLevel;
    }

    public partial class ServerState
    {
        /// <summary>The day the features' current rounds began (their dates count from it; a test may move it back).</summary>
        public DateTime StartDay = DateTime.UtcNow.Date;
    }

    public partial class GameServer
    {
        private JObject Feature(string key) => State.Seed.Raw[key] as JObject ?? new JObject();

        private DateTime FeatureStart(string key) => State.StartDay;

        private DateTime FeatureEnd(string key) => State.StartDay.AddDays(Feature(key).Value<double?>("durationDays") ?? 7);

        private static IEnumerable<TournamentRun> FinishedSince(User user, DateTime start) =>
            user.Tournaments.Where(t => t.Submitted && !t.Refunded && t.FinishedAt >= start);

        private static bool IsCash(TournamentRun run) => run.Template.EntryFees?.Any(f => f.CurrencyType == CurrencyType.Cash) == true;

        private static decimal CashWon(TournamentRun run) => PrizeOf(run).Where(r => r.RewardType == RewardType.Cash).Sum(r => r.Amount);

        private static bool Solved(TournamentRun run) => run.Game?.FoundationCards != null &&
            run.Game.FoundationCards.Foundation1.Count + run.Game.FoundationCards.Foundation2.Count +
            run.Game.FoundationCards.Foundation3.Count + run.Game.FoundationCards.Foundation4.Count == 52;

        private void PayAll(User user, IEnumerable<(RewardType Type, decimal Amount)> rewards, TransactionType reason)
        {
            foreach (var reward in rewards)
            {
                State.Pay(user, reward.Type, reward.Amount, reason);
            }
        }

        /// <summary>What a finished tournament moves on beyond the counted features: XP.</summary>
        private void OnTournamentFinished(User user, TournamentRun run)
        {
            State.AddXp(user, State.Seed.Raw.Value<int?>("xpPerTournament") ?? 0);
        }

        // ---- quests: points per finished tournament fill the quest's stages one after another ----

        private QuestsResponse.CommonData Quest(string key)
        {
            var quest = Feature(key).ToObject<QuestsResponse.CommonData>();
            quest.StartAt = FeatureStart(key);
            quest.EndAt = FeatureEnd(key);
            return quest;
        }

        private int QuestPoints(QuestsResponse.CommonData quest, TournamentRun run) =>
            (run.Score > 0 ? quest.PointForScore : 0) + (run.Rank == 1 ? quest.PointsForFirstPlace : 0) + (IsCash(run) ? quest.PointForCashTournament : 0);

        private List<QuestsUserProgressionResponse.QuestProgress> QuestProgress(User user, QuestsResponse.CommonData quest)
        {
            var points = FinishedSince(user, quest.StartAt).Sum(run => QuestPoints(quest, run));
            var result = new List<QuestsUserProgressionResponse.QuestProgress>();
            foreach (var stage in (quest.MetaGames ?? new List<QuestsResponse.Metagame>()).OrderBy(m => m.QuestNumber))
            {
                var done = points >= stage.Points;
                result.Add(new QuestsUserProgressionResponse.QuestProgress
                {
                    QuestNumber = stage.QuestNumber,
                    Points = Math.Min(points, stage.Points),
                    CollectedAt = user.Claimed.Contains($"quest:{quest.QuestId}:{stage.QuestNumber}") ? DateTime.UtcNow : (DateTime?)null,
                    Status = !done ? QuestMetagameStatus.InProgress
                        : user.Claimed.Contains($"quest:{quest.QuestId}:{stage.QuestNumber}") ? QuestMetagameStatus.Revealed
                        : QuestMetagameStatus.Completed
                });
                if (!done)
                {
                    break;
                }
                points -= stage.Points;
            }
            return result;
        }

        private void MapQuests()
        {
            Api("GET", "quests/active", call => new QuestsResponse { Data = Quest("quest") });

            Api("GET", "quests/user-progress", call =>
            {
                var quest = Quest("quest");
                return new QuestsUserProgressionResponse
                {
                    Data = new QuestsUserProgressionResponse.CommonData { QuestId = quest.QuestId, QuestUserProgress = QuestProgress(call.User, quest) }
                };
            });

            Api("GET", "quests/onboarding", call =>
            {
                var quest = Quest("stagedQuest");
                var data = Feature("stagedQuest").ToObject<StagedQuestDataResponse.CommonData>();
                data.StartAt = quest.StartAt;
                data.EndAt = quest.EndAt;
                data.QuestUserProgress = QuestProgress(call.User, quest);
                return new StagedQuestDataResponse { Data = data };
            });

            Api("POST", "quests/{id}/rewards", call =>
            {
                var quest = new[] { Quest("quest"), Quest("stagedQuest") }.FirstOrDefault(q => q.QuestId == call.Route("id"));
                if (quest == null)
                {
                    throw new ApiError(100, "Quest not found.");
                }
                var claimed = new List<QuestsClaimRewardResponse.CommonData.ClaimedMetaGame>();
                foreach (var stage in QuestProgress(call.User, quest).Where(p => p.Status == QuestMetagameStatus.Completed))
                {
                    call.User.Claimed.Add($"quest:{quest.QuestId}:{stage.QuestNumber}");
                    var reward = quest.MetaGames.First(m => m.QuestNumber == stage.QuestNumber).Reward;
                    if (reward != null)
                    {
                        State.Pay(call.User, reward.Type, reward.Amount, TransactionType.QuestReward);
                    }
                    claimed.Add(new QuestsClaimRewardResponse.CommonData.ClaimedMetaGame { QuestNumber = stage.QuestNumber });
                }
                return new QuestsClaimRewardResponse { Data = new QuestsClaimRewardResponse.CommonData { ClaimedMetaGames = claimed } };
            });
        }

        // ---- challenges: each seeded challenge counts what its type asks over the tournaments since it started ----

        private List<GetChallengesResponse.UserChallengeModel> Challenges(User user, bool onboarding)
        {
            var list = (State.Seed.Raw[onboarding ? "stagedChallenges" : "challenges"] as JArray ?? new JArray())
                .ToObject<List<GetChallengesResponse.UserChallengeModel>>();
            foreach (var challenge in list)
            {
                var unlockKey = "challenge:" + challenge.ChallengeId;
                var unlocked = !onboarding || challenge.OrderIndex == 0 || user.Unlocked.ContainsKey(unlockKey);
                challenge.StartAt = onboarding && user.Unlocked.TryGetValue(unlockKey, out var at) ? at : onboarding ? user.CreatedAt : FeatureStart("challenges");
                challenge.EndAt = onboarding ? challenge.StartAt.AddDays(30) : FeatureEnd("challenges");
                var runs = FinishedSince(user, challenge.StartAt).ToList();
                var goal = challenge.Metagame ?? new GetChallengesResponse.ChallengeMetagame();
                int times;
                decimal amount = 0;
                switch (challenge.Type)
                {
                    case ChallengeType.WinXCash:
                        amount = runs.Sum(CashWon);
                        times = amount >= (goal.Amount ?? 0) ? goal.AmountOfTimes ?? 1 : 0;
                        break;
                    case ChallengeType.Win1PlaceXTimes:
                        times = runs.Count(r => r.Rank == 1);
                        break;
                    case ChallengeType.WinTop3XTimes:
                        times = runs.Count(r => r.Rank <= 3);
                        break;
                    case ChallengeType.WinXScoreXTimes:
                        amount = runs.Select(r => (decimal)r.Score).DefaultIfEmpty(0).Max();
                        times = runs.Count(r => r.Score >= (goal.Amount ?? 0));
                        break;
                    case ChallengeType.SolveGameXTimes:
                        times = runs.Count(Solved);
                        break;
                    case ChallengeType.OnboardingSecond3xCashTimes:
                        times = runs.Count(IsCash);
                        break;
                    default:
                        times = runs.Count;
                        break;
                }
                var reached = challenge.Type == ChallengeType.WinXCash ? amount >= (goal.Amount ?? 0) : times >= (goal.AmountOfTimes ?? 1);
                challenge.UserProgressMetagame = new GetChallengesResponse.ChallengeMetagame
                {
                    Amount = goal.Amount.HasValue ? Math.Min(amount, goal.Amount.Value) : (decimal?)null,
                    AmountOfTimes = goal.AmountOfTimes.HasValue ? Math.Min(times, goal.AmountOfTimes.Value) : (int?)null
                };
                challenge.UserProgressStatus = !unlocked ? ChallengeStatus.Created
                    : user.Claimed.Contains("challenge:" + challenge.ChallengeId) ? ChallengeStatus.Revealed
                    : reached ? ChallengeStatus.Completed
                    : DateTime.UtcNow > challenge.EndAt ? ChallengeStatus.Expired
                    : ChallengeStatus.InProgress;
            }
            return list;
        }

        private void MapChallenges()
        {
            Api("GET", "challenges/user-progress", call =>
            {
                var types = call.QueryAll("types").Select(t => (ChallengeType)int.Parse(t)).ToList();
                return new GetChallengesResponse
                {
                    Data = new GetChallengesResponse.CommonData
                    {
                        Challenges = Challenges(call.User, false).Where(c => types.Count == 0 || types.Contains(c.Type)).ToList()
                    }
                };
            });

            // the user's current onboarding challenge comes first: the first one not yet revealed
            Api("GET", "challenges/onboarding", call => new GetChallengesResponse
            {
                Data = new GetChallengesResponse.CommonData { Challenges = Challenges(call.User, true).OrderBy(c => c.UserProgressStatus == ChallengeStatus.Revealed).ToList() }
            });

            Api("POST", "challenges/{id}/onboarding/unlock", call =>
            {
                if (Challenges(call.User, true).All(c => c.ChallengeId != call.Route("id")))
                {
                    throw new ApiError(100, "Challenge not found.");
                }
                call.User.Unlocked.TryAdd("challenge:" + call.Route("id"), DateTime.UtcNow);
                return new BaseResponse();
            });

            Api("POST", "challenges/{id}/rewards", call =>
            {
                var challenge = Challenges(call.User, false).Concat(Challenges(call.User, true)).FirstOrDefault(c => c.ChallengeId == call.Route("id"));
                if (challenge == null || challenge.UserProgressStatus != ChallengeStatus.Completed)
                {
                    throw new ApiError(100, "Nothing to claim.");
                }
                call.User.Claimed.Add("challenge:" + challenge.ChallengeId);
                PayAll(call.User, (challenge.Rewards ?? new List<GetChallengesResponse.Reward>()).Select(r => (r.Type, r.Amount)), TransactionType.ChallengeReward);
                return new BaseResponse();
            });
        }

        // ---- stamps: one stamp per deposit (the client shows the stamp card after a deposit) ----

        private UserStampsResponse.UserProgress StampProgress(User user)
        {
            var stamp = Feature("stamp");
            var count = stamp.Value<int?>("countOfStamps") ?? 5;
            var collected = Math.Min(count, user.Purchases.Values.Sum());
            return new UserStampsResponse.UserProgress
            {
                CountOfStamps = count,
                CollectedStamps = collected,
                Rewards = stamp["rewards"]?.ToObject<List<Reward.InnerReward>>() ?? new List<Reward.InnerReward>(),
                Status = user.Claimed.Contains("stamp:" + stamp.Value<string>("stampId")) ? StampMetagameStatus.Revealed
                    : collected >= count ? StampMetagameStatus.Completed
                    : StampMetagameStatus.InProgress
            };
        }

        private void MapStamps()
        {
            Api("GET", "stamps/active", call => new StampsResponse
            {
                Data = new StampsResponse.CommonData { StampId = Feature("stamp").Value<string>("stampId"), StartAt = FeatureStart("stamp"), EndAt = FeatureEnd("stamp") }
            });

            Api("GET", "stamps/{id}/user-progress", call =>
            {
                if (call.Route("id") != Feature("stamp").Value<string>("stampId"))
                {
                    throw new ApiError(100, "Stamp card not found.");
                }
                return new UserStampsResponse { Data = new UserStampsResponse.CommonData { StampId = call.Route("id"), UserProgress = StampProgress(call.User) } };
            });

            Api("POST", "stamps/{id}/rewards", call =>
            {
                var progress = StampProgress(call.User);
                if (call.Route("id") != Feature("stamp").Value<string>("stampId") || progress.Status != StampMetagameStatus.Completed)
                {
                    throw new ApiError(100, "Nothing to reveal.");
                }
                call.User.Claimed.Add("stamp:" + call.Route("id"));
                State.Pay(call.User, progress.Rewards, TransactionType.AddAsset);
                return new BaseResponse();
            });
        }

        // ---- streaks: playing again right after a tournament counts toward the streak bonus ----

        private PlayAgainData PlayAgainOf(User user, TournamentRun run, SubmitTournamentRequest request)
        {
            var streak = Feature("streak");
            var count = streak.Value<int?>("countGames") ?? 3;
            if (user.StreakId == null || user.StreakProgress >= count && user.Claimed.Contains("streak:" + user.StreakId))
            {
                user.StreakId = Guid.NewGuid().ToString();
                user.StreakProgress = 0;
            }
            if (user.StreakProgress < count)
            {
                user.StreakProgress = request?.IsPlayAgain == true && request.StreakId == user.StreakId ? user.StreakProgress + 1 : 1;
            }
            return new PlayAgainData
            {
                CountGames = count,
                ProgressCountGames = user.StreakProgress,
                Status = user.StreakProgress >= count ? StreakMetagameStatus.Completed : StreakMetagameStatus.InProgress,
                Rewards = streak["rewards"]?.ToObject<List<Reward.InnerReward>>() ?? new List<Reward.InnerReward>(),
                StreakId = user.StreakId
            };
        }

        private void MapStreaks()
        {
            Api("GET", "streaks/active", call =>
            {
                call.User.StreakId ??= Guid.NewGuid().ToString();
                return new StreaksResponse
                {
                    Data = new StreaksResponse.CommonData
                    {
                        StreakId = Guid.Parse(call.User.StreakId), StartAt = FeatureStart("streak"), EndAt = FeatureEnd("streak")
                    }
                };
            });

            Api("POST", "streaks/forfeit", call =>
            {
                call.User.StreakId = null;
                call.User.StreakProgress = 0;
                return new BaseResponse();
            });

            Api("POST", "streaks/{id}/rewards", call =>
            {
                var count = Feature("streak").Value<int?>("countGames") ?? 3;
                if (call.Route("id") != call.User.StreakId || call.User.StreakProgress < count || call.User.Claimed.Contains("streak:" + call.User.StreakId))
                {
                    throw new ApiError(100, "Nothing to collect.");
                }
                call.User.Claimed.Add("streak:" + call.User.StreakId);
                State.Pay(call.User, Feature("streak")["rewards"]?.ToObject<List<Reward.InnerReward>>(), TransactionType.AddAsset);
                return new BaseResponse();
            });
        }

        // ---- VIP and the battle pass: keys per finished tournament open the stages; VIP rewards need the paid pass ----

        private VipBattlePassUserProgressResponse.CommonData BattlePass(User user)
        {
            var pass = Feature("battlePass");
            var id = pass.Value<string>("battlePassId");
            var keys = FinishedSince(user, FeatureStart("battlePass")).Count() * (pass.Value<int?>("keysPerTournament") ?? 1);
            var stages = pass["stages"]?.ToObject<List<VipBattlePassProgress>>() ?? new List<VipBattlePassProgress>();
            VipBattlePassStatus StatusOf(int number, int needed, bool vip) =>
                vip && !user.IsVipBattlePass || keys < needed ? VipBattlePassStatus.Locked
                : user.Claimed.Contains($"bp:{id}:{number}:{(vip ? "vip" : "free")}") ? VipBattlePassStatus.Revealed
                : VipBattlePassStatus.Completed;
            foreach (var stage in stages.OrderBy(s => s.MetagameNumber))
            {
                if (stage.FreeReward != null)
                {
                    stage.FreeReward.Status = StatusOf(stage.MetagameNumber, stage.Keys, false);
                }
                if (stage.VipReward != null)
                {
                    stage.VipReward.Status = StatusOf(stage.MetagameNumber, stage.Keys, true);
                }
            }
            var last = stages.Count == 0 ? 0 : stages.Max(s => s.Keys);
            var grand = pass["grandPrize"]?.ToObject<VipBattlePassReward>();
            if (grand != null)
            {
                grand.Status = StatusOf(0, last, true);
            }
            var next = stages.Where(s => s.Keys > keys).OrderBy(s => s.Keys).FirstOrDefault();
            return new VipBattlePassUserProgressResponse.CommonData
            {
                BattlePassId = id,
                // the place (from 0) of the stage being filled; once every stage is reached, the last one
                MetagameNumber = Math.Min(stages.Count(s => keys >= s.Keys), stages.Count - 1),
                Keys = next?.Keys ?? last,
                CurrentKeys = Math.Min(keys, last),
                IsVipBattlePassActivated = user.IsVipBattlePass,
                BattlePassProgress = stages,
                GrandPrizeModel = grand
            };
        }

        private bool VipEligible(User user) => user.TotalDeposit >= (Feature("vip").Value<decimal?>("depositThreshold") ?? 50m);

        private void MapVip()
        {
            Api("GET", "user-vip", call => new VipResponse
            {
                Data = new VipResponse.CommonData { IsVip = call.User.IsVip, IsNeedActivateVip = !call.User.IsVip && VipEligible(call.User) }
            });

            Api("POST", "user-vip", call =>
            {
                if (!VipEligible(call.User))
                {
                    throw new ApiError(100, "VIP is not available yet.");
                }
                call.User.IsVip = true;
                return new VipResponse { Data = new VipResponse.CommonData { IsVip = true, IsNeedActivateVip = false } };
            });

            Api("GET", "battle-pass/active", call => new VipBattlePassResponse
            {
                Data = new VipBattlePassResponse.CommonData
                {
                    BattlePassId = Feature("battlePass").Value<string>("battlePassId"),
                    StartAt = FeatureStart("battlePass"),
                    EndAt = FeatureEnd("battlePass"),
                    VipBattlePassPrice = Feature("battlePass").Value<decimal?>("vipBattlePassPrice") ?? 0m
                }
            });

            Api("GET", "battle-pass/user-progress", call => DateTime.UtcNow > FeatureEnd("battlePass")
                ? throw new ApiError(652, "The battle pass is over.")
                : new VipBattlePassUserProgressResponse { Data = BattlePass(call.User) });

            Api("POST", "battle-pass/activate", call =>
            {
                if (!call.User.IsVipBattlePass)
                {
                    State.Debit(call.User, CurrencyType.Cash, Feature("battlePass").Value<decimal?>("vipBattlePassPrice") ?? 0m, TransactionType.ActivationVipBattlePass);
                    call.User.IsVipBattlePass = true;
                }
                return new VipBattlePassUserProgressResponse { Data = BattlePass(call.User) };
            });

            Api("POST", "battle-pass/rewards", call =>
            {
                if (DateTime.UtcNow > FeatureEnd("battlePass"))
                {
                    throw new ApiError(652, "The battle pass is over.");
                }
                var request = call.Read<VipBattlePassCollectRequest>();
                var pass = BattlePass(call.User);
                var vip = request?.PrizeType != BattlePassRewardType.Free;
                // the client numbers the stages by their place in the progress list (from 0); no number is the grand prize
                var stage = request?.Number is int index ? pass.BattlePassProgress.ElementAtOrDefault(index) : null;
                var prize = request?.Number == null ? pass.GrandPrizeModel : stage == null ? null : vip ? stage.VipReward : stage.FreeReward;
                if (prize == null || prize.Status != VipBattlePassStatus.Completed)
                {
                    throw new ApiError(100, "Nothing to collect.");
                }
                call.User.Claimed.Add($"bp:{pass.BattlePassId}:{stage?.MetagameNumber ?? 0}:{(vip ? "vip" : "free")}");
                State.Pay(call.User, prize.Reward.Type, prize.Reward.Amount, TransactionType.BattlePassReward);
                return new VipBattlePassUserProgressResponse { Data = BattlePass(call.User) };
            });
        }

        // ---- trophy royale: trophies by rank in each finished tournament, ranked among seeded rivals over daily rounds ----

        private (DateTime Start, DateTime End) TrophyRound(int back = 0)
        {
            var hours = Feature("trophyRoyale").Value<double?>("durationHours") ?? 24;
            var index = Math.Floor((DateTime.UtcNow - State.StartDay).TotalHours / hours) - back;
            var start = State.StartDay.AddHours(index * hours);
            return (start, start.AddHours(hours));
        }

        private static string TrophyId((DateTime Start, DateTime End) round) => new Guid((int)(round.Start.Ticks / TimeSpan.TicksPerHour), 0, 0, new byte[8]).ToString();

        private int? TrophyPoints(TournamentRun run)
        {
            var table = Feature("trophyRoyale")["pointsByRank"]?.ToObject<List<int>>() ?? new List<int>();
            var points = run.Rank >= 1 && run.Rank <= table.Count ? table[run.Rank - 1] : 0;
            return run.BoostMultiplier > 1 ? points * run.BoostMultiplier : points;
        }

        private int TrophyScore(User user, (DateTime Start, DateTime End) round) =>
            user.Tournaments.Where(t => t.Submitted && !t.Refunded && t.FinishedAt >= round.Start && t.FinishedAt < round.End).Sum(t => TrophyPoints(t) ?? 0);

        private List<TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData> TrophyTable(User user, (DateTime Start, DateTime End) round)
        {
            var rivals = Feature("trophyRoyale")["rivals"]?.ToObject<List<Opponent>>() ?? new List<Opponent>();
            var rows = rivals.Select(r => new TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData
                {
                    User = new TrophyRoyaleResultsResponse.UserData { UserId = "opponent-" + r.UserName, UserName = r.UserName, AvatarId = r.AvatarId },
                    Score = r.Score
                })
                .Append(new TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData
                {
                    User = new TrophyRoyaleResultsResponse.UserData
                    {
                        UserId = user.Id, UserName = user.UserName, FirstName = user.FirstName, LastName = user.LastName,
                        Avatar = user.Avatar, AvatarId = user.AvatarId, IsVipBattlePass = user.IsVipBattlePass
                    },
                    Score = TrophyScore(user, round)
                })
                .OrderByDescending(r => r.Score).ThenBy(r => r.User.UserId == user.Id ? 0 : 1).ToList();
            for (var i = 0; i < rows.Count; i++)
            {
                rows[i].Rank = i + 1;
            }
            return rows;
        }

        private bool TrophyNeedsReveal(User user) =>
            TrophyScore(user, TrophyRound(1)) > 0 && !user.Claimed.Contains("trophy:" + TrophyId(TrophyRound(1)));

        private void MapTrophyRoyale()
        {
            Api("GET", "trophy-royale/status", call =>
            {
                var round = TrophyRound();
                var settings = Feature("trophyRoyale");
                return new TrophyRoyaleStatusResponse
                {
                    ServerTime = DateTime.UtcNow,
                    Data = new TrophyRoyaleStatusResponse.CommonData
                    {
                        TrophyRoyaleId = TrophyId(round),
                        IsLocked = Level(call.User) < (settings.Value<int?>("levelUnlock") ?? 1),
                        Level = Level(call.User),
                        // no trophies yet this round: not ranked (the client shows the inactive state)
                        Rank = TrophyScore(call.User, round) > 0 ? TrophyTable(call.User, round).First(r => r.User.UserId == call.User.Id).Rank : 0,
                        Rewards = settings["rewards"]?.ToObject<List<TrophyRoyaleResultsResponse.RewardData>>(),
                        ConsolationPrize = settings["consolationPrize"]?.ToObject<TrophyRoyaleResultsResponse.TrophyRoyaleConsolationPrizeData>(),
                        StartDate = round.Start,
                        EndDate = round.End,
                        IsNeedToReveal = TrophyNeedsReveal(call.User),
                        IsVip = call.User.IsVip
                    }
                };
            });

            Api("GET", "trophy-royale/results", call =>
            {
                var round = TrophyNeedsReveal(call.User) ? TrophyRound(1) : TrophyRound();
                var table = TrophyTable(call.User, round);
                var settings = Feature("trophyRoyale");
                return new TrophyRoyaleResultsResponse
                {
                    Data = new TrophyRoyaleResultsResponse.CommonData
                    {
                        TrophyRoyaleId = TrophyId(round),
                        Settings = new TrophyRoyaleResultsResponse.TrophyRoyaleSettings
                        {
                            Rewards = settings["rewards"]?.ToObject<List<TrophyRoyaleResultsResponse.RewardData>>(),
                            ConsolationPrize = settings["consolationPrize"]?.ToObject<TrophyRoyaleResultsResponse.TrophyRoyaleConsolationPrizeData>(),
                            EndDate = round.End
                        },
                        Self = table.First(r => r.User.UserId == call.User.Id),
                        Top = table
                    }
                };
            });

            Api("POST", "trophy-royale/results/claim", call =>
            {
                if (!TrophyNeedsReveal(call.User))
                {
                    throw new ApiError(100, "Nothing to claim.");
                }
                var round = TrophyRound(1);
                var rank = TrophyTable(call.User, round).First(r => r.User.UserId == call.User.Id).Rank;
                var settings = Feature("trophyRoyale");
                var rewards = settings["rewards"]?.ToObject<List<TrophyRoyaleResultsResponse.RewardData>>()?.FirstOrDefault(r => r.Rank == rank)?.Rewards;
                if (rewards == null)
                {
                    var possible = settings["consolationPrize"]?["possibleRewards"]?.ToObject<List<Reward.InnerReward>>() ?? new List<Reward.InnerReward>();
                    rewards = possible.Count == 0 ? new List<Reward.InnerReward>() : new List<Reward.InnerReward> { possible[State.Random.Next(possible.Count)] };
                }
                call.User.Claimed.Add("trophy:" + TrophyId(round));
                State.Pay(call.User, rewards, TransactionType.TrophyRoyale);
                return new TrophyRoyaleClaimResponse
                {
                    Data = new TrophyRoyaleClaimResponse.CommonData { Rewards = rewards, UserWallet = State.WalletDtos(call.User) }
                };
            });

            TrophyRoyaleBoosterResponse Booster(User user, string trophyRoyaleId)
            {
                var booster = Feature("trophyRoyaleBooster");
                var minutes = booster.Value<int?>("durationMinutes") ?? 30;
                return new TrophyRoyaleBoosterResponse
                {
                    Data = new TrophyRoyaleBoosterResponse.CommonData
                    {
                        BoosterId = new Guid(trophyRoyaleId.GetHashCode(), 1, 1, new byte[8]),
                        TrophyRoyaleId = Guid.TryParse(trophyRoyaleId, out var id) ? id : Guid.Empty,
                        Duration = minutes,
                        Multiplier = booster.Value<int?>("multiplier") ?? 2,
                        StartAt = user.BoosterStart,
                        EndAt = BoosterEnd(user)
                    }
                };
            }

            Api("GET", "trophy-royale-booster/trophy-royales/{id}", call => Booster(call.User, call.Route("id")));

            Api("POST", "trophy-royale-booster/trophy-royales/{id}/activate", call =>
            {
                var booster = Booster(call.User, call.Route("id"));
                if (booster.Data.EndAt > DateTime.UtcNow)
                {
                    throw new ApiError(100, "The booster is already active.");
                }
                call.User.BoosterStart = DateTime.UtcNow;
                call.User.BoosterEnd = call.Read<ActivateTrophyRoyaleBoosterRequest>()?.TrophyRoyaleEndDate;
                return Booster(call.User, call.Route("id"));
            });
        }

        /// <summary>An activated booster runs its seeded minutes, at most until the trophy royale round it was activated for ends.</summary>
        private DateTime? BoosterEnd(User user)
        {
            var end = user.BoosterStart?.AddMinutes(Feature("trophyRoyaleBooster").Value<int?>("durationMinutes") ?? 30);
            return end.HasValue && user.BoosterEnd.HasValue && user.BoosterEnd.Value < end.Value ? user.BoosterEnd : end;
        }

        /// <summary>The booster multiplier a tournament joined now gets.</summary>
        private int BoostMultiplier(User user) =>
            BoosterEnd(user) > DateTime.UtcNow ? Feature("trophyRoyaleBooster").Value<int?>("multiplier") ?? 2 : 1;

        // ---- level-up bonus: a reward for each seeded level the user reaches while it runs ----

        private LevelUpBonusResponse LevelUp(User user, string key)
        {
            var data = Feature(key).ToObject<LevelUpBonusResponse.LevelUpBonusData>();
            user.LevelUpStartLevel ??= Level(user);
            data.StartAt = FeatureStart(key);
            data.EndAt = FeatureEnd(key);
            data.StartLevel = user.LevelUpStartLevel.Value;
            data.CurrentLevel = Level(user);
            data.UserProgress = (data.Rewards ?? new List<LevelUpBonusResponse.LevelUpRewardModel>()).Select(r => new LevelUpBonusResponse.LevelUpDataModel
            {
                NextLevel = r.Level,
                Status = user.Claimed.Contains($"levelup:{data.LevelUpId}:{r.Level}") ? LevelUpMetagameStatus.Revealed
                    : data.CurrentLevel >= r.Level ? LevelUpMetagameStatus.Completed
                    : DateTime.UtcNow > data.EndAt ? LevelUpMetagameStatus.Expired
                    : LevelUpMetagameStatus.InProgress,
                CollectedAt = user.Claimed.Contains($"levelup:{data.LevelUpId}:{r.Level}") ? DateTime.UtcNow : (DateTime?)null
            }).ToList();
            return new LevelUpBonusResponse { Data = data };
        }

        private void MapLevelUp()
        {
            Api("GET", "levels-up/user-progress", call => LevelUp(call.User, "levelUp"));

            Api("GET", "levels-up/onboarding", call => LevelUp(call.User, "levelUpOnboarding"));

            Api("POST", "levels-up/{id}/rewards", call =>
            {
                var key = new[] { "levelUp", "levelUpOnboarding" }.FirstOrDefault(k => Feature(k).Value<string>("levelUpId") == call.Route("id"));
                var bonus = key == null ? null : LevelUp(call.User, key);
                if (bonus == null)
                {
                    throw new ApiError(100, "Level-up bonus not found.");
                }
                foreach (var reward in bonus.Data.Rewards.Where(r => bonus.Data.UserProgress.Any(p => p.NextLevel == r.Level && p.Status == LevelUpMetagameStatus.Completed)))
                {
                    call.User.Claimed.Add($"levelup:{bonus.Data.LevelUpId}:{reward.Level}");
                    State.Pay(call.User, reward.Reward.RewardType, reward.Reward.Amount, TransactionType.AddAsset);
                }
                return LevelUp(call.User, key);
            });
        }

        // ---- invite friends: a promo code per user; applying a friend's code gives both sides rewards to claim ----

        private static string PromoCode(User user) => user.Id.Replace("-", "").Substring(0, 8).ToUpperInvariant();

        private List<InviteFriendsUserStatusModel.Reward> InviteRewards() =>
            Feature("inviteFriends")["inviteRewards"]?.ToObject<List<InviteFriendsUserStatusModel.Reward>>() ?? new List<InviteFriendsUserStatusModel.Reward>();

        private InviteFriendsUserStatusModel InviteStatus(User user)
        {
            var rewards = InviteRewards();
            var max = Feature("inviteFriends").Value<int?>("maxRewardedInvites") ?? 5;
            var rewarded = user.Referrals.Take(max).ToList();
            return new InviteFriendsUserStatusModel
            {
                PromoCode = PromoCode(user),
                RewardedInvitesLeft = Math.Max(0, max - user.Referrals.Count),
                InviteSettings = new InviteFriendsUserStatusModel.Settings { InviteRewards = rewards },
                ReferrerPromoCode = user.ReferrerCode,
                // as the client reads them: "referrer" rewards are the user's own for the code it entered, "referral" rewards one per friend who entered its code
                ReferrerPendingRewards = user.ReferrerCode != null && !user.Claimed.Contains("invite:referral")
                    ? new List<InviteFriendsUserStatusModel.InviteReward> { new InviteFriendsUserStatusModel.InviteReward { Rewards = rewards } }
                    : new List<InviteFriendsUserStatusModel.InviteReward>(),
                ReferralPendingRewards = rewarded.Where(id => !user.Claimed.Contains("invite:referrer:" + id))
                    .Select(id => new InviteFriendsUserStatusModel.InviteReward { Rewards = rewards }).ToList()
            };
        }

        private void MapInviteFriends()
        {
            Api("GET", "user-invite/status", call => new InviteFriendsResponse { Data = InviteStatus(call.User) });

            Api("POST", "user-invite/apply-code", call =>
            {
                var code = call.Read<SubmitPromoCodeRequest>()?.PromoCode?.Trim().ToUpperInvariant();
                var friend = State.Users.Values.FirstOrDefault(u => PromoCode(u) == code);
                if (friend == null || friend == call.User)
                {
                    throw new ApiError(100, "This promo code is not valid.");
                }
                if (call.User.ReferrerCode != null)
                {
                    throw new ApiError(100, "You have already applied a promo code.");
                }
                call.User.ReferrerCode = code;
                friend.Referrals.Add(call.User.Id);
                return new BaseResponse();
            });

            Api("POST", "user-invite/rewards", call =>
            {
                var user = call.User;
                var status = InviteStatus(user);
                var self = call.Query("typeOfRewardToClaim") == "referrer_rewards";
                var pending = self ? status.ReferrerPendingRewards : status.ReferralPendingRewards;
                if (pending.Count == 0)
                {
                    throw new ApiError(100, "Nothing to claim.");
                }
                if (self)
                {
                    user.Claimed.Add("invite:referral");
                }
                else
                {
                    foreach (var id in user.Referrals.Take(Feature("inviteFriends").Value<int?>("maxRewardedInvites") ?? 5))
                    {
                        user.Claimed.Add("invite:referrer:" + id);
                    }
                }
                PayAll(user, pending.SelectMany(p => p.Rewards).Select(r => (r.Type, r.Amount)), TransactionType.ReferralReward);
                return new BaseResponse();
            });
        }

        // ---- deep-link (email) rewards ----

        private EmailRewardResponse DeepLinkReward(User user, string id)
        {
            var rewards = (State.Seed.Raw["deepLinkRewards"] as JObject)?[id]?.ToObject<List<EmailRewardResponse.CommonData.Reward>>();
            if (rewards == null)
            {
                throw new ApiError(100, "This reward link is not valid.");
            }
            return new EmailRewardResponse
            {
                Data = new EmailRewardResponse.CommonData
                {
                    Status = user.Claimed.Contains("deeplink:" + id) ? RewardProgressStatus.Collected : RewardProgressStatus.Pending,
                    Rewards = rewards
                }
            };
        }

        private void MapDeepLinks()
        {
            Api("GET", "rewards/deep-links/{id}", call => DeepLinkReward(call.User, call.Route("id")));

            Api("POST", "rewards/deep-links/{id}/claim", call =>
            {
                var reward = DeepLinkReward(call.User, call.Route("id"));
                if (reward.Data.Status != RewardProgressStatus.Pending)
                {
                    throw new ApiError(100, "This reward was already collected.");
                }
                call.User.Claimed.Add("deeplink:" + call.Route("id"));
                PayAll(call.User, reward.Data.Rewards.Select(r => (r.RewardType, r.Amount)), TransactionType.DeepLinkReward);
                return DeepLinkReward(call.User, call.Route("id"));
            });
        }

        /// <summary>The features' pictures (seed.json names them "/assets/NAME"; answers carry them as this server's URLs): a 1x1 PNG.</summary>
        private static readonly byte[] AssetPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        private void MapMeta()
        {
            App.MapGet("/assets/{name}", (string name) => Microsoft.AspNetCore.Http.Results.Bytes(AssetPng, "image/png"));
            MapProgression();
            MapBonuses();
            MapQuests();
            MapChallenges();
            MapStamps();
            MapStreaks();
            MapVip();
            MapTrophyRoyale();
            MapLevelUp();
            MapInviteFriends();
            MapDeepLinks();
        }
    }
}
