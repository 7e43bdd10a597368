// Game server stand-in: tournaments from the seeded templates, played against the seeded opponents' scores.
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Communication;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public partial class GameServer
    {
        private List<TournamentTemplate> Templates() => State.Seed.Get<List<TournamentTemplate>>("tournaments") ?? new List<TournamentTemplate>();

        /// <summary>The templates the user is offered (by depositor status), with the entries left where a template limits games.</summary>
        private List<TournamentTemplate> TemplatesFor(User user)
        {
            var list = Templates().Where(t => t.PlayerType switch
            {
                TournamentPlayerType.Deposits => user.TotalDeposit > 0,
                TournamentPlayerType.NoDeposits => user.TotalDeposit == 0,
                _ => true
            }).ToList();
            foreach (var template in list)
            {
                var runs = user.Tournaments.Where(r => r.Template.TemplateId == template.TemplateId && !r.Refunded).ToList();
                var left = new List<int>();
                if (template.LimitGames > 0)
                {
                    left.Add(template.LimitGames - runs.Count);
                }
                if (template.LimitGamesPerDay > 0)
                {
                    left.Add(template.LimitGamesPerDay - runs.Count(r => r.JoinedAt.Date == DateTime.UtcNow.Date));
                }
                template.AvailableLimitGames = left.Count == 0 ? 0 : Math.Max(0, left.Min());
                if (template.Replay != null)
                {
                    // the first game unlocks the replays; each later game uses one replay entry
                    template.Replay.IsReplayUnlocked = runs.Count > 0;
                    template.Replay.RemainingEntries = Math.Max(0, template.Replay.Entries - Math.Max(0, runs.Count - 1));
                }
            }
            return list;
        }

        private TournamentRun Run(User user, string tournamentId)
        {
            var run = user.Tournaments.FirstOrDefault(t => t.Id == tournamentId);
            if (run == null)
            {
                throw new ApiError(100, "Tournament not found.");
            }
            Tick(user, run);
            Settle(user);
            return run;
        }

        /// <summary>Templates whose seeded opponents play along with the user (seed `opponentsPlayAlong`): ranked once the tournament's time is up, not at submit.</summary>
        private bool OpponentsPlayAlong(TournamentTemplate template) =>
            State.Seed.Raw["tournaments"]?.Any(t => t.Value<string>("templateId") == template.TemplateId && t.Value<bool?>("opponentsPlayAlong") == true) == true;

        /// <summary>Ranks the user's submitted runs whose opponents have finished playing.</summary>
        private void Settle(User user)
        {
            foreach (var run in user.Tournaments.Where(t => t.Submitted && t.ResultsAt <= State.Clock()).ToList())
            {
                run.ResultsAt = null;
                Rank(run);
            }
        }

        private void Rank(TournamentRun run)
        {
            run.Rank = 1 + run.Opponents.Count(o => o.Score > run.Score);
            run.NeedToClaim = PrizeOf(run).Count > 0;
        }

        /// <summary>Seconds after its end that a run still takes its final score: the game's own countdown ends a few seconds later (its one-second ticks overshoot).</summary>
        private const long LateScoreSeconds = 10;

        /// <summary>Lets the clock act on a run: an overlong pause ends; a run whose time is up, and a few seconds more, is finished with its score.</summary>
        private void Tick(User user, TournamentRun run)
        {
            if (run.Submitted)
            {
                return;
            }
            var pauseLimit = TimeSpan.FromSeconds(State.Seed.PauseDurationSeconds);
            if (run.PausedAt.HasValue && DateTime.UtcNow - run.PausedAt.Value > pauseLimit)
            {
                run.Paused += pauseLimit;
                run.PausedAt = null;
            }
            if (Elapsed(run) >= run.Template.Duration + LateScoreSeconds)
            {
                Finish(user, run);
                run.ExpiredUnseen = !run.Refunded;
            }
        }

        private static long Elapsed(TournamentRun run)
        {
            var end = run.FinishedAt ?? run.PausedAt ?? DateTime.UtcNow;
            return (long)(end - run.JoinedAt - run.Paused).TotalSeconds;
        }

        private static long TimeLeft(TournamentRun run) => Math.Max(0, run.Template.Duration - Elapsed(run));

        private long PauseTimeLeft(TournamentRun run) => run.PausedAt.HasValue
            ? Math.Max(0, State.Seed.PauseDurationSeconds - (long)(DateTime.UtcNow - run.PausedAt.Value).TotalSeconds)
            : State.Seed.PauseDurationSeconds;

        private void Finish(User user, TournamentRun run)
        {
            run.Submitted = true;
            run.PausedAt = null;
            run.FinishedAt = DateTime.UtcNow;
            if (run.Opponents.Count == 0)
            {
                // nobody else played: the tournament is cancelled and its entry fee goes back
                Refund(user, run);
                run.RefundUnseen = true;
                return;
            }
            if (!(run.ResultsAt > State.Clock()))
            {
                // else its opponents still play: Settle ranks it when they are done
                run.ResultsAt = null;
                Rank(run);
            }
            OnTournamentFinished(user, run);
        }

        private static List<Reward.InnerReward> PrizeOf(TournamentRun run) =>
            run.Template.Rewards?.FirstOrDefault(r => r.Rank == run.Rank)?.InnerRewards ?? new List<Reward.InnerReward>();

        private static GameSessionStatus SessionStatus(TournamentRun run) =>
            run.Refunded ? GameSessionStatus.Refunded
            : !run.Submitted ? GameSessionStatus.InProgress
            : run.NeedToClaim ? GameSessionStatus.Completed
            : GameSessionStatus.Revealed;

        private Tournament TournamentOf(TournamentRun run) => new Tournament(run.Id, run.Template, SessionStatus(run))
        {
            NeedToClaimRewards = run.NeedToClaim,
            TrophyRoyalePoints = run.Submitted ? TrophyPoints(run) : (int?)null
        };

        private GameplayUserData GameplayOf(TournamentRun run) => new GameplayUserData
        {
            Score = run.Score,
            TimeLeft = run.Submitted ? 0 : TimeLeft(run),
            PauseTimeLeft = PauseTimeLeft(run),
            Duration = run.Template.Duration,
            IsOnPause = run.PausedAt.HasValue
        };

        private static BestScore BestOf(User user, string templateId)
        {
            var runs = user.Tournaments.Where(t => t.Template.TemplateId == templateId).ToList();
            return new BestScore
            {
                BestEverScore = runs.Select(t => t.Score).DefaultIfEmpty(0).Max(),
                BestTodayScore = runs.Where(t => t.JoinedAt.Date == DateTime.UtcNow.Date).Select(t => t.Score).DefaultIfEmpty(0).Max()
            };
        }

        private ExtendedTournamentData ExtendedOf(TournamentRun run) =>
            new ExtendedTournamentData(run.Id, run.Template, run.Rank, run.Rank, run.NeedToClaim, run.FinishedAt ?? run.JoinedAt, run.Opponents.Count + 1)
            {
                FinishedAt = run.FinishedAt
            };

        private List<Reward.InnerReward> Claim(User user, TournamentRun run)
        {
            if (!run.NeedToClaim)
            {
                return new List<Reward.InnerReward>();
            }
            var prize = PrizeOf(run);
            State.Pay(user, prize, IxbeLor.UserWallet.Data.TransactionType.TournamentWinner);
            run.NeedToClaim = false;
            run.Claimed = true;
            return prize;
        }

        private void MapTournaments()
        {
            Api("GET", "tournaments", call => new TournamentTemplatesResponse
            {
                Data = new TournamentTemplatesResponse.CommonData { Templates = TemplatesFor(call.User) }
            });

            Api("POST", "tournaments/join", call =>
            {
                var user = call.User;
                var request = call.Read<JoinTournamentRequest>();
                var template = TemplatesFor(user).FirstOrDefault(t => t.TemplateId == request?.TournamentTemplateId);
                if (template == null)
                {
                    throw new ApiError(100, "Tournament not found.");
                }
                if ((template.LimitGames > 0 || template.LimitGamesPerDay > 0) && template.AvailableLimitGames == 0)
                {
                    throw new ApiError(100, "No entries left for this tournament.");
                }
                if (template.IsVip && !user.IsVip)
                {
                    throw new ApiError(100, "This tournament is for VIP players.");
                }
                foreach (var active in user.Tournaments.Where(t => !t.Submitted).ToList())
                {
                    Tick(user, active);
                }
                if (user.ActiveTournament != null)
                {
                    throw new ApiError(100, "You are already playing a tournament.");
                }
                if (template.LevelUnlock.HasValue && Level(user) < template.LevelUnlock.Value)
                {
                    throw new ApiError(100, $"This tournament unlocks at level {template.LevelUnlock.Value}.");
                }
                var fees = template.IsSaleAvailable ? template.SaleEntryFees : template.Replay?.IsReplayInProgress == true ? template.Replay.EntryFees.ToList() : template.EntryFees;
                var paid = PayEntryFees(user, fees ?? new List<UserWalletDto>());
                var opponents = State.Seed.Get<List<Opponent>>("opponents") ?? new List<Opponent>();
                var run = new TournamentRun
                {
                    Id = Guid.NewGuid().ToString(),
                    Template = template,
                    JoinedAt = DateTime.UtcNow,
                    Opponents = opponents.OrderBy(o => State.Random.Next()).Take(Math.Max(0, template.NumberOfParticipants - 1)).ToList(),
                    EntryFees = paid,
                    BoostMultiplier = BoostMultiplier(user),
                    ResultsAt = OpponentsPlayAlong(template) ? State.Clock().AddSeconds(template.Duration) : (DateTime?)null
                };
                user.Tournaments.Add(run);
                return new JoinTournamentResponse
                {
                    Data = new JoinTournamentResponse.CommonData
                    {
                        Tournament = TournamentOf(run),
                        GameplayUserData = GameplayOf(run),
                        BestScore = BestOf(user, template.TemplateId),
                        Wallets = State.WalletDtos(user),
                        Gifts = AvailableGifts(user)
                    }
                };
            });

            Api("GET", "tournaments/status", call =>
            {
                var user = call.User;
                foreach (var active in user.Tournaments.Where(t => !t.Submitted).ToList())
                {
                    Tick(user, active);
                }
                var expired = user.Tournaments.FirstOrDefault(t => t.ExpiredUnseen);
                if (expired != null)
                {
                    expired.ExpiredUnseen = false;
                }
                var refunded = user.Tournaments.FirstOrDefault(t => t.RefundUnseen);
                if (refunded != null)
                {
                    refunded.RefundUnseen = false;
                }
                var run = user.ActiveTournament;
                return new UserStatusResponse
                {
                    Data = new UserStatusResponse.CommonData
                    {
                        ActiveTournament = run == null ? null : TournamentOf(run),
                        GameplayUserData = run == null ? null : GameplayOf(run),
                        BestScore = run == null ? null : BestOf(user, run.Template.TemplateId),
                        ExpiredTournamentId = expired?.Id,
                        NeedToClaimExpiredRewards = expired?.NeedToClaim ?? false,
                        RefundMessage = refunded == null ? null : $"Not enough players joined {refunded.Template.Name}, so it was cancelled. Your entry fee has been refunded."
                    }
                };
            });

            Api("GET", "tournaments/{id}/membership", call =>
            {
                var run = Run(call.User, call.Route("id"));
                return new UpdateUserScoreResponse
                {
                    Data = new UpdateUserScoreResponse.CommonData { Tournament = TournamentOf(run), GameplayUserData = GameplayOf(run) }
                };
            });

            Api("POST", "tournaments/{id}/membership", call =>
            {
                var run = Run(call.User, call.Route("id"));
                if (run.Submitted)
                {
                    throw new ApiError((int)IxbeLor.Core.Utils.ServerResponseErrorCode.TournamentSaveScoreDuplicate, "The tournament is already over.");
                }
                var request = call.ReadObject();
                var score = request["events"]?["SET_SCORE"]?.Value<int>() ?? run.Score;
                if (score < 0)
                {
                    throw new ApiError((int)IxbeLor.Core.Utils.ServerResponseErrorCode.TournamentAlreadyNegativeScore, "The score can't be negative.");
                }
                run.Score = score;
                return new UpdateUserScoreResponse
                {
                    Data = new UpdateUserScoreResponse.CommonData { Tournament = TournamentOf(run), GameplayUserData = GameplayOf(run) }
                };
            });

            Api("POST", "tournaments/{id}/pause", call =>
            {
                var run = Run(call.User, call.Route("id"));
                if (!run.Submitted && !run.PausedAt.HasValue)
                {
                    run.PausedAt = DateTime.UtcNow;
                }
                return new BaseResponse();
            });

            Api("POST", "tournaments/{id}/resume", call =>
            {
                var run = Run(call.User, call.Route("id"));
                var pauseLeft = PauseTimeLeft(run);
                if (run.PausedAt.HasValue)
                {
                    run.Paused += DateTime.UtcNow - run.PausedAt.Value;
                    run.PausedAt = null;
                }
                return new ResumeTournamentResponse
                {
                    Data = new ResumeTournamentResponse.CommonData
                    {
                        GameSessionTimeLeft = run.Submitted ? 0 : TimeLeft(run),
                        PauseTimeLeft = pauseLeft,
                        GameSessionDuration = run.Template.Duration,
                        PauseDuration = State.Seed.PauseDurationSeconds
                    }
                };
            });

            Api("POST", "tournaments/{id}/submit", call =>
            {
                var user = call.User;
                var run = Run(user, call.Route("id"));
                if (run.Submitted && !run.ExpiredUnseen)
                {
                    throw new ApiError((int)IxbeLor.Core.Utils.ServerResponseErrorCode.TournamentSaveScoreDuplicate, "The score was already submitted.");
                }
                if (!run.Submitted)
                {
                    Finish(user, run);
                }
                run.ExpiredUnseen = false;
                var request = call.Read<SubmitTournamentRequest>();
                return new SubmitTournamentScoreResponse
                {
                    Data = new SubmitTournamentScoreResponse.CommonData
                    {
                        Tournament = TournamentOf(run),
                        GameplayUserData = GameplayOf(run),
                        PlayAgainData = PlayAgainOf(user, run, request)
                    }
                };
            });

            Api("GET", "tournaments/results", call =>
            {
                var user = call.User;
                foreach (var active in user.Tournaments.Where(t => !t.Submitted).ToList())
                {
                    Tick(user, active);
                }
                Settle(user);
                return new UserResultsResponse
                {
                    Data = new UserResultsResponse.CommonData
                    {
                        CurrentTournaments = user.Tournaments.Where(t => !t.Submitted || t.ResultsAt.HasValue).Select(ExtendedOf).ToList(),
                        CompletedTournaments = user.Tournaments.Where(t => t.Submitted && !t.Refunded && !t.ResultsAt.HasValue).OrderByDescending(t => t.FinishedAt).Select(ExtendedOf).ToList()
                    }
                };
            });

            Api("GET", "tournaments/{id}/results/winners", call =>
            {
                var user = call.User;
                var run = Run(user, call.Route("id"));
                var settings = JObject.FromObject(run.Template).ToObject<LeaderboardWinnersResponse.TournamentSettings>();
                settings.Status = TournamentTemplateStatus.Active;
                // opponents who play along show no score until they are done
                int Seen(Opponent o) => run.ResultsAt.HasValue ? 0 : o.Score;
                var self = new TournamentUser
                {
                    User = UserData(user), Score = run.Score, GameSessionStatus = SessionStatus(run),
                    Rank = 1 + run.Opponents.Count(o => Seen(o) > run.Score)
                };
                self.TiedRank = self.Rank;
                var others = run.Opponents.Select(o => new TournamentUser
                {
                    User = new UserCommonData { UserId = "opponent-" + o.UserName, UserName = o.UserName, AvatarId = o.AvatarId },
                    Score = Seen(o),
                    GameSessionStatus = run.ResultsAt.HasValue ? GameSessionStatus.InProgress : GameSessionStatus.Completed,
                    Rank = 1 + run.Opponents.Count(p => Seen(p) > Seen(o)) + (run.Score > Seen(o) ? 1 : 0)
                });
                var top = others.Append(self).OrderBy(u => u.Rank).ThenBy(u => u == self ? 0 : 1).ToList();
                for (var i = 0; i < top.Count; i++)
                {
                    top[i].TiedRank = top[i].Rank;
                    top[i].Rank = i + 1;
                }
                return new LeaderboardWinnersResponse
                {
                    Data = new LeaderboardWinnersResponse.CommonData { TournamentId = run.Id, Settings = settings, Self = self, Top = top }
                };
            });

            Api("POST", "tournaments/{id}/results/claim", call =>
            {
                var run = Run(call.User, call.Route("id"));
                if (!run.Submitted)
                {
                    throw new ApiError(100, "The tournament is not over yet.");
                }
                var rewards = Claim(call.User, run);
                return new ClaimTournamentResponse
                {
                    Data = new ClaimTournamentResponse.CommonData { Rewards = rewards, Wallets = State.WalletDtos(call.User) }
                };
            });

            Api("POST", "tournaments/results/claim", call =>
            {
                var rewards = call.User.Tournaments.Where(t => t.Submitted && t.NeedToClaim).ToList()
                    .SelectMany(t => Claim(call.User, t))
                    .GroupBy(r => r.RewardType)
                    .Select(g => new Reward.InnerReward { RewardType = g.Key, Amount = g.Sum(r => r.Amount) })
                    .ToList();
                return new ClaimTournamentResponse
                {
                    Data = new ClaimTournamentResponse.CommonData { Rewards = rewards, Wallets = State.WalletDtos(call.User) }
                };
            });

            Api("GET", "tournaments/results/unclaimed", call =>
            {
                Settle(call.User);
                var unclaimed = call.User.Tournaments.Where(t => t.Submitted && t.NeedToClaim).ToList();
                bool Has(TournamentRun t, RewardType type) => PrizeOf(t).Any(r => r.RewardType == type);
                return new UnclaimedTournamentsResponse
                {
                    Data = new UnclaimedTournamentsResponse.CommonData
                    {
                        UnclaimedTournamentIds = unclaimed.Select(t => t.Id).ToList(),
                        UnclaimedCashTournamentIds = unclaimed.Where(t => Has(t, RewardType.Cash) && !Has(t, RewardType.VirtualCurrency)).Select(t => t.Id).ToList(),
                        UnclaimedVirtualCurrencyTournamentIds = unclaimed.Where(t => Has(t, RewardType.VirtualCurrency) && !Has(t, RewardType.Cash)).Select(t => t.Id).ToList(),
                        UnclaimedCashAndVirtualCurrencyTournamentIds = unclaimed.Where(t => Has(t, RewardType.Cash) && Has(t, RewardType.VirtualCurrency)).Select(t => t.Id).ToList()
                    }
                };
            });

            Api("POST", "tournaments/location/validate", call =>
            {
                var request = call.Read<ValidateLocationRequest>();
                var location = LocationOf(request?.Latitude ?? 0, request?.Longitude ?? 0);
                return new ValidateLocationResponse
                {
                    Data = new ValidateLocationResponse.CommonData
                    {
                        IsApproved = location.Approved,
                        Location = new ValidateLocationResponse.Location { CountryCode = location.CountryCode }
                    }
                };
            });

            Api("DELETE", "tournaments/activetournaments", call =>
            {
                foreach (var run in call.User.Tournaments.Where(t => !t.Submitted).ToList())
                {
                    Refund(call.User, run);
                    run.FinishedAt = DateTime.UtcNow;
                }
                return new BaseResponse();
            });
        }

        private void Refund(User user, TournamentRun run)
        {
            run.ResultsAt = null;
            foreach (var fee in run.EntryFees)
            {
                State.Credit(user, fee.CurrencyType, fee.Balance, IxbeLor.UserWallet.Data.TransactionType.EntryFeeRefund);
            }
            run.Submitted = true;
            run.Refunded = true;
        }

        /// <summary>Entry fees: a cash fee is taken from bonus cash first, the rest from cash; free and ad entries cost nothing.</summary>
        private List<UserWalletDto> PayEntryFees(User user, List<UserWalletDto> fees)
        {
            fees = fees.Where(f => f.CurrencyType != CurrencyType.Nothing && f.CurrencyType != CurrencyType.Ad).ToList();
            foreach (var fee in fees)
            {
                var total = fee.CurrencyType == CurrencyType.Cash ? user.Balance(CurrencyType.Cash) + user.Balance(CurrencyType.BonusCash) : user.Balance(fee.CurrencyType);
                if (total < fee.Balance)
                {
                    throw new ApiError(100, "Not enough funds to join this tournament.");
                }
            }
            var paid = new List<UserWalletDto>();
            foreach (var fee in fees)
            {
                var left = fee.Balance;
                if (fee.CurrencyType == CurrencyType.Cash)
                {
                    var bonus = Math.Min(left, user.Balance(CurrencyType.BonusCash));
                    State.Debit(user, CurrencyType.BonusCash, bonus, IxbeLor.UserWallet.Data.TransactionType.TournamentEntryFee);
                    paid.Add(new UserWalletDto { CurrencyType = CurrencyType.BonusCash, Balance = bonus });
                    left -= bonus;
                }
                State.Debit(user, fee.CurrencyType, left, IxbeLor.UserWallet.Data.TransactionType.TournamentEntryFee);
                paid.Add(new UserWalletDto { CurrencyType = fee.CurrencyType, Balance = left });
            }
            return paid;
        }
    }
}
