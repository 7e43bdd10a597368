/*
 * Runs a two-step gameplay onboarding: first a tutorial tournament simulated entirely on the
 * device, then a welcome tournament whose board comes from the server, after which completion is
 * reported to the server. The current step and the reward list are kept in SolitairePreferences.
 * GetGameplayOnboardingStatus picks the starting step, FinishTutorialTournament moves to the
 * welcome step, and FinishWelcomeTournament reports completion and then marks the flow completed.
 * Scores recorded through the SaveScore methods feed leaderboards built locally with four invented
 * opponents whose names come from a bundled resource. Init must run before any server call,
 * because those calls go through the service it creates.
 */
using System;
using System.Collections.Generic;
using Features.Gameplay.Communication;
using Features.Gameplay.Data;
using Features.GameplayOnboarding.Communication;
using Firebase.RemoteConfig;
using IxbeLor.Auth.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Communication;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace Managers
{
    public class SolitaireOnboardingManager : LazySingleton<SolitaireOnboardingManager>
    {
        /// <summary>
        /// Fee in virtual currency shown as the welcome tournament's entry cost.
        /// FinishUserOnboarding also subtracts it from the VirtualCurrency reward before reporting
        /// completion.
        /// </summary>
        public const int VirtualCurrencyEntryFeeForWelcomeTournament = 20;
        /// <summary>
        /// Created by Init. It must be set before GetWelcomeTournamentBoardData,
        /// FinishWelcomeTournament, or any GetGameplayOnboardingStatus call that finds no stored
        /// status.
        /// </summary>
        private GameplayOnboardingService _onboardingService;
        /// <summary>
        /// Both scores live only in memory and start at 0. Each becomes the player's own score and
        /// the upper bound for the opponents' random scores in the matching leaderboard.
        /// </summary>
        private int _tutorialTournamentScore = 0;
        private int _welcomeTournamentScore = 0;

        /// <summary>
        /// Each call replaces the service, so later requests use the token passed most recently.
        /// </summary>
        public void Init(System.Threading.CancellationToken ctx)
        {
            _onboardingService = new GameplayOnboardingService(ctx);
        }

        public GetUserOnboardingResponse.Reward GetRewardForTutorialTournament()
        {
            // List.Find returns the first VirtualCurrency entry in the reward list stored by
            // GetGameplayOnboardingStatus, or the type's default when no entry matches.
            var reward = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards.Find(onboardingReward => onboardingReward.RewardType == RewardType.VirtualCurrency);

            return reward;
        }

        public GetUserOnboardingResponse.Reward GetXPForTutorialTournament()
        {
            // Same lookup as above, but for the Xp reward.
            var xp = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards.Find(onboardingReward => onboardingReward.RewardType == RewardType.Xp);

            return xp;
        }

        public GetUserOnboardingResponse.Reward GetRewardForWelcomeTournament()
        {
            // The Cash reward. The welcome leaderboard also pays this amount to rank 1.
            var reward = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards.Find(onboardingReward => onboardingReward.RewardType == RewardType.Cash);

            return reward;
        }

        public void FinishTutorialTournament()
        {
            // Only the stored status changes and no server call is made, so a restarted app
            // resumes at the welcome step.
            LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingStatus = GameplayOnboardingStatus.WelcomeTournament;
        }

        /// <summary>
        /// As async void, this cannot be awaited and its outcome is not visible to the caller. The
        /// status changes only after the server accepts completion, and stays as it was when
        /// FinishUserOnboarding returns false.
        /// </summary>
        public async void FinishWelcomeTournament()
        {
            var finishUserOnboadingSuccess = await FinishUserOnboarding();

            if (!finishUserOnboadingSuccess) return;

            // Completed is written only after this 5000 ms pause, so GetGameplayOnboardingStatus
            // keeps returning WelcomeTournament for about five more seconds.
            await Task.Delay(5000);

            LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingStatus = GameplayOnboardingStatus.Completed;
        }

        public async System.Threading.Tasks.Task<BoardData> GetWelcomeTournamentBoardData()
        {
            try
            {
                // The "WelcomeTournament" key selects the tournament to join. The reply carries
                // the dealt solitaire game.
                ServerResponseMessage<JoinGameResponse> response = await _onboardingService.JoinWelcomeTournament("WelcomeTournament");

                if (response.InternalError is not null)
                {
                    // A request error is passed to the shared handler along with a callback that
                    // reruns this whole method, so any retry sends a new join request.
                    return await SolitaireErrorHandler.HandleErrorAndRetryAsync<BoardData>(response.InternalError.Value,
                        nameof(SolitaireGameplayManager),
                        () => GetWelcomeTournamentBoardData());
                }

                if (response.Response.Data == null)
                {
                    // A reply with no data is turned into the humanized error for code -1 and
                    // handled the same retrying way.
                    return await SolitaireErrorHandler.HandleErrorAndRetryAsync<BoardData>(
                        ErrorCodeHelper.GetHumanizedInternalError(-1), nameof(SolitaireGameplayManager),
                        () => GetWelcomeTournamentBoardData());
                }

                // Pile order matters because list position becomes the pile index inside
                // BoardData: four foundations here, then three hand piles and seven columns.
                var foundationCards = new List<List<CardData>>
                {
                    response.Response.Data.SolitaireGame.FoundationCards.Foundation1,
                    response.Response.Data.SolitaireGame.FoundationCards.Foundation2,
                    response.Response.Data.SolitaireGame.FoundationCards.Foundation3,
                    response.Response.Data.SolitaireGame.FoundationCards.Foundation4
                };

                var handCards = new List<List<CardData>>
                {
                    response.Response.Data.SolitaireGame.HandCards.Hand1,
                    response.Response.Data.SolitaireGame.HandCards.Hand2,
                    response.Response.Data.SolitaireGame.HandCards.Hand3,
                };

                var columnCards = new List<List<CardData>>
                {
                    response.Response.Data.SolitaireGame.ColumnCards.Column1,
                    response.Response.Data.SolitaireGame.ColumnCards.Column2,
                    response.Response.Data.SolitaireGame.ColumnCards.Column3,
                    response.Response.Data.SolitaireGame.ColumnCards.Column4,
                    response.Response.Data.SolitaireGame.ColumnCards.Column5,
                    response.Response.Data.SolitaireGame.ColumnCards.Column6,
                    response.Response.Data.SolitaireGame.ColumnCards.Column7
                };

                // Every board built here starts at score 0, with the deck cards passed as a single
                // list.
                var dataBoard = new BoardData(foundationCards, response.Response.Data.SolitaireGame.DeckCards, handCards, columnCards, score: 0);

                return dataBoard;
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so callers still see the failure.
                Debug.LogError(e);
                throw;
            }
        }

        public async System.Threading.Tasks.Task<GameplayOnboardingStatus> GetGameplayOnboardingStatus()
        {
            // Any stored status other than the enum default is returned without asking the server.
            var status = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingStatus;

            if (status != default(GameplayOnboardingStatus)) return status;

            ServerResponseMessage<GetUserOnboardingResponse> userOnboardingResponse = await _onboardingService.GetUserOnboarding();

            // After an error or an empty reply the player is treated as finished, but nothing is
            // stored, so the next call asks the server again.
            if (userOnboardingResponse.InternalError is not null || userOnboardingResponse.Response.Data == null)
            {
                return GameplayOnboardingStatus.Completed;
            }

            if (userOnboardingResponse.Response.Data.IsUserNeedOnboarding)
            {
                // Only the rewards are stored here, not the status. Until FinishTutorialTournament
                // stores WelcomeTournament, each call asks the server again and returns
                // TutorialTournament.
                LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards = userOnboardingResponse.Response.Data.OnboardingSettings.PassOnboardingReward.Rewards;
                return GameplayOnboardingStatus.TutorialTournament;
            }
            else
            {
                // Storing Completed means every later call returns at the early exit without a
                // server request.
                LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingStatus = GameplayOnboardingStatus.Completed;

                return GameplayOnboardingStatus.Completed;
            }
        }

        public void SaveScoreForTutorialTournament(int score)
        {
            // Overwrites any earlier score. The tutorial leaderboard reads the value when it is
            // built.
            _tutorialTournamentScore = score;
        }

        public void SaveScoreForWelcomeTournament(int score)
        {
            _welcomeTournamentScore = score;
        }

        public async System.Threading.Tasks.Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTutorialTournamentWinnersAsync()
        {
            // The lookup ends in FileNotFoundException both when the resource is missing and when
            // it is not a TextAsset, because the "as" cast then yields null.
            TextAsset namesDataTextAsset = Resources.Load("guest-user-names") as TextAsset;

            var namesDataFileContent = namesDataTextAsset?.text;

            if (namesDataFileContent is null)
                throw new System.IO.FileNotFoundException("guest-user-names not found");

            // The list needs at least four names, since the opponents use indexes 0 to 3. With
            // fewer names, building Top throws.
            List<string> playerNames = Name.CreateFromJson(namesDataFileContent).Names;

            // Unity's integer Random.Range excludes its upper bound, so each opponent scores below
            // the one ranked above. For example, a saved score of 1000 might give 640, 210, 35 and
            // 8. Range returns the minimum when both bounds are 0, so a zero score gives zeros all
            // the way down.
            int score2 = UnityEngine.Random.Range(0, _tutorialTournamentScore);
            int score3 = UnityEngine.Random.Range(0, score2);
            int score4 = UnityEngine.Random.Range(0, score3);
            int score5 = UnityEngine.Random.Range(0, score4);

            // The tutorial prizes are all derived from the VirtualCurrency onboarding reward and
            // paid in its reward type.
            var tournamentReward = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards.Find(reward => reward.RewardType == RewardType.VirtualCurrency);

            var rewards = new List<Reward>();

            rewards.Add(new Reward
            {
                Rank = 1,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        // Rank 1, which is always the player, receives the full reward amount.
                        Amount = tournamentReward.Amount,
                        RewardType = tournamentReward.RewardType,
                    }
                }
            });

            rewards.Add(new Reward
            {
                Rank = 2,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        // Rank 2 gets half and rank 3 a quarter, so an amount of 100 pays 100, 50
                        // and 25.
                        Amount = tournamentReward.Amount / 2,
                        RewardType = tournamentReward.RewardType,
                    }
                }
            });

            rewards.Add(new Reward
            {
                Rank = 3,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        Amount = tournamentReward.Amount / 4,
                        RewardType = tournamentReward.RewardType,
                    }
                }
            });

            // The whole leaderboard is built on the device, with no server request, and returned
            // as a successful response with no error. The tournament and template IDs are random
            // numbers from 10000000 up to 19999998.
            return new ServerResponseMessage<LeaderboardWinnersResponse>()
            {
                InternalError = null,
                Response = new LeaderboardWinnersResponse()
                {
                    Data = new LeaderboardWinnersResponse.CommonData()
                    {
                        TournamentId = UnityEngine.Random.Range(10000000, 19999999).ToString(),
                        Settings = new LeaderboardWinnersResponse.TournamentSettings()
                        {
                            TemplateId = UnityEngine.Random.Range(10000000, 19999999).ToString(),
                            Name = "Tutorial",
                            EntryFees = new List<UserWalletDto>
                            {
                                new()
                                {
                                    // The tutorial is shown as free to enter: a zero balance of
                                    // virtual currency.
                                    Balance = 0,
                                    CurrencyType = CurrencyType.VirtualCurrency
                                }
                            },
                            Duration = 300,
                            NumberOfParticipants = 5,
                            Status = TournamentTemplateStatus.Active,
                            Rewards = rewards,
                        },
                        Self = new TournamentUser()
                        {
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 1,
                            Score = _tutorialTournamentScore,
                            TiedRank = 1,
                            User = LazySingleton<UserManager>.Instance.UserData,
                        },
                        Top = new List<TournamentUser>
                        {
                            new()
                            {
                                // The player always takes rank 1 with their saved score. The four
                                // entries that follow are invented opponents with no avatar.
                                GameSessionStatus = GameSessionStatus.Completed,
                                Rank = 1,
                                Score = _tutorialTournamentScore,
                                TiedRank = 1,
                                User = LazySingleton<UserManager>.Instance.UserData,
                            },
                            new()
                            {
                                GameSessionStatus = GameSessionStatus.Completed,
                                Rank = 2,
                                Score = score2,
                                TiedRank = 2,
                                User = new UserCommonData()
                                {
                                    Avatar = null,
                                    UserName = playerNames[0],
                                },
                            },
                            new()
                            {
                                GameSessionStatus = GameSessionStatus.Completed,
                                Rank = 3,
                                Score = score3,
                                TiedRank = 3,
                                User = new UserCommonData()
                                {
                                    Avatar = null,
                                    UserName = playerNames[1],
                                },
                            },
                            new()
                            {
                                GameSessionStatus = GameSessionStatus.Completed,
                                Rank = 4,
                                Score = score4,
                                TiedRank = 4,
                                User = new UserCommonData()
                                {
                                    Avatar = null,
                                    UserName = playerNames[2],
                                },
                            },
                            new()
                            {
                                GameSessionStatus = GameSessionStatus.Completed,
                                Rank = 5,
                                Score = score5,
                                TiedRank = 5,
                                User = new UserCommonData()
                                {
                                    Avatar = null,
                                    UserName = playerNames[3],
                                },
                            },
                        },
                    }
                }
            };
        }

        public async System.Threading.Tasks.Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetWelcomeTournamentWinnersAsync()
        {
            // Once generated, the welcome leaderboard is kept in preferences and returned on every
            // later call. Its opponents, IDs and score therefore stay fixed, even if a different
            // welcome score is saved afterwards.
            if (LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentSavedData is not null)
            {
                var savedData = new ServerResponseMessage<LeaderboardWinnersResponse>()
                {
                    InternalError = null,
                    Response = LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentSavedData,
                };

                return savedData;
            }

            // Same resource loading and four-name requirement as the tutorial leaderboard.
            TextAsset namesDataTextAsset = Resources.Load("guest-user-names") as TextAsset;

            var namesDataFileContent = namesDataTextAsset?.text;

            if (namesDataFileContent is null)
                throw new System.IO.FileNotFoundException("guest-user-names not found");

            List<string> playerNames = Name.CreateFromJson(namesDataFileContent).Names;

            // Same strictly decreasing random chain, this time bounded by the saved welcome score.
            int score2 = UnityEngine.Random.Range(0, _welcomeTournamentScore);
            int score3 = UnityEngine.Random.Range(0, score2);
            int score4 = UnityEngine.Random.Range(0, score3);
            int score5 = UnityEngine.Random.Range(0, score4);

            // Rank 1 in the welcome leaderboard is paid the Cash onboarding reward.
            var tournamentReward = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards.Find(reward => reward.RewardType is RewardType.Cash);

            var rewards = new List<Reward>();

            rewards.Add(new Reward
            {
                Rank = 1,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        // The amount is copied from the Cash reward, and the type is set
                        // explicitly to Cash.
                        Amount = tournamentReward.Amount,
                        RewardType = RewardType.Cash,
                    }
                }
            });

            rewards.Add(new Reward
            {
                Rank = 2,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        // Ranks 2 and 3 get fixed cash amounts of 0.3 and 0.2, whatever the
                        // onboarding reward is.
                        Amount = 0.3m,
                        RewardType = RewardType.Cash,
                    }
                }
            });

            rewards.Add(new Reward
            {
                Rank = 3,
                InnerRewards = new List<Reward.InnerReward>
                {
                    new()
                    {
                        Amount = .2m,
                        RewardType = RewardType.Cash,
                    }
                }
            });

            // Built first into a local variable so that the same object can be both stored and
            // returned.
            var savedRealData = new LeaderboardWinnersResponse()
            {
                Data = new LeaderboardWinnersResponse.CommonData()
                {
                    TournamentId = UnityEngine.Random.Range(10000000, 19999999).ToString(),
                    Settings = new LeaderboardWinnersResponse.TournamentSettings()
                    {
                        TemplateId = UnityEngine.Random.Range(10000000, 19999999).ToString(),
                        Name = "Welcome",
                        EntryFees = new List<UserWalletDto>
                        {
                            new()
                            {
                                // The entry shows the 20-unit virtual-currency fee from the class
                                // constant.
                                Balance = VirtualCurrencyEntryFeeForWelcomeTournament,
                                CurrencyType = CurrencyType.VirtualCurrency
                            }
                        },
                        Duration = 300,
                        NumberOfParticipants = 5,
                        Status = TournamentTemplateStatus.Active,
                        Rewards = rewards,
                    },
                    Self = new TournamentUser()
                    {
                        GameSessionStatus = GameSessionStatus.Completed,
                        Rank = 1,
                        Score = _welcomeTournamentScore,
                        TiedRank = 1,
                        User = LazySingleton<UserManager>.Instance.UserData,
                    },
                    Top = new List<TournamentUser>
                    {
                        new()
                        {
                            // As in the tutorial, the player is placed first with their own saved
                            // score and user data.
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 1,
                            Score = _welcomeTournamentScore,
                            TiedRank = 1,
                            User = LazySingleton<UserManager>.Instance.UserData,
                        },
                        new()
                        {
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 2,
                            Score = score2,
                            TiedRank = 2,
                            User = new UserCommonData()
                            {
                                Avatar = null,
                                UserName = playerNames[0],
                            },
                        },
                        new()
                        {
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 3,
                            Score = score3,
                            TiedRank = 3,
                            User = new UserCommonData()
                            {
                                Avatar = null,
                                UserName = playerNames[1],
                            },
                        },
                        new()
                        {
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 4,
                            Score = score4,
                            TiedRank = 4,
                            User = new UserCommonData()
                            {
                                Avatar = null,
                                UserName = playerNames[2],
                            },
                        },
                        new()
                        {
                            GameSessionStatus = GameSessionStatus.Completed,
                            Rank = 5,
                            Score = score5,
                            TiedRank = 5,
                            User = new UserCommonData()
                            {
                                Avatar = null,
                                UserName = playerNames[3],
                            },
                        },
                    },
                }
            };

            // Stored before returning, so the check at the top of this method replays this exact
            // object on the next call.
            LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentSavedData = savedRealData;

            return new ServerResponseMessage<LeaderboardWinnersResponse>()
            {
                InternalError = null,
                Response = savedRealData
            };
        }

        /// <summary>
        /// Adds an amount to one currency's balance. The new values go into a rebuilt list of
        /// copies, not into the existing wallet entries.
        /// </summary>
        public void UpdateUserWallet(CurrencyType walletType, decimal amount)
        {
            var wallets = new List<UserWalletDto>();

            // Every wallet is copied, matching or not, so the new list keeps the original order
            // and length.
            UserWalletManager.Instance.UserWallets.ForEach(dto =>
            {
                UserWalletDto copyDto = new UserWalletDto()
                {
                    Balance = dto.Balance,
                    CurrencyType = dto.CurrencyType
                };

                // Every entry whose currency matches gets the amount. For example, a balance of 50
                // with an amount of 20 becomes 70, and a negative amount subtracts. With no match,
                // the values stay the same.
                if (copyDto.CurrencyType == walletType)
                {
                    copyDto.Balance += amount;
                }

                wallets.Add(copyDto);
            });

            // Assigning a whole new list, rather than editing entries, routes the change through
            // the property's setter.
            UserWalletManager.Instance.UserWallets = wallets;
        }

        /// <summary>
        /// Reports onboarding completion to the server and returns whether it succeeded. False from
        /// the catch below stops FinishWelcomeTournament from marking the flow completed.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FinishUserOnboarding()
        {
            try
            {
                var onboardingRewards = LazySingleton<SolitairePreferences>.Instance.GameplayOnboardingRewards;
                // Before reporting, the entry fee of 20 is subtracted from the VirtualCurrency
                // entry inside the stored reward list itself, so 100 becomes 80. That modified
                // list is what gets sent.
                onboardingRewards.Find(reward => reward.RewardType == RewardType.VirtualCurrency).Amount -= VirtualCurrencyEntryFeeForWelcomeTournament;

                // The call sends the adjusted reward list together with a true flag.
                var response = await _onboardingService.FinishUserOnboarding(true, onboardingRewards);

                if (response.InternalError is not null)
                {
                    // A request error goes to the shared handler, with a callback that reruns this
                    // whole method. The handler's bool result becomes this method's result.
                    return await SolitaireErrorHandler.HandleErrorAndRetryAsync(response.InternalError.Value,
                        nameof(SolitaireGameplayManager),
                        () => FinishUserOnboarding());
                }
                else
                {
                    // The UTC completion time is stored only after a reply with no error.
                    LazySingleton<SolitairePreferences>.Instance.WelcomeTournamentFinishedAt = DateTime.UtcNow;

                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the reward lookup or the request, is
                // logged and turned into false.
                Debug.LogError(e);

                return false;
            }
        }
    }
}
