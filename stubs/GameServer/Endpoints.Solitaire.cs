// Game server stand-in: Solitaire deals (52 cards shuffled here), saved games checked with CheckSumHelper's checksum, onboarding.
using System;
using System.Collections.Generic;
using System.Linq;
using Features.Gameplay.Communication;
using Features.Gameplay.Data;
using Features.GameplayOnboarding.Communication;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;
using Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public partial class GameServer
    {
        /// <summary>A Klondike deal: column i holds i+1 cards, the last one face up; the other 24 cards are the deck.</summary>
        private GameResultsData Deal(string tournamentId)
        {
            var cards = (from CardType type in Enum.GetValues(typeof(CardType))
                         from CardValue value in Enum.GetValues(typeof(CardValue))
                         select new CardData(type, value)).OrderBy(c => State.Random.Next()).ToList();
            var columns = new ColumnCards();
            var lists = new[] { columns.Column1, columns.Column2, columns.Column3, columns.Column4, columns.Column5, columns.Column6, columns.Column7 };
            var next = 0;
            for (var i = 0; i < lists.Length; i++)
            {
                for (var j = 0; j <= i; j++)
                {
                    var card = cards[next++];
                    card.IsOpened = j == i;
                    lists[i].Add(card);
                }
            }
            return new GameResultsData
            {
                TournamentId = tournamentId,
                Score = 0,
                DeckCards = cards.Skip(next).ToList(),
                ColumnCards = columns,
                FoundationCards = new FoundationCards(),
                HandCards = new HandCards()
            };
        }

        /// <summary>The checksum the client computes: HMAC-SHA256 of the game serialized with enum names and no nulls.</summary>
        public static string CheckSum(GameResultsData game)
        {
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            settings.Converters.Add(new StringEnumConverter());
            var payload = JsonConvert.SerializeObject(game, settings);
            return CheckSumHelper.CreateCheckSum(payload, CheckSumHelper.CreateSecretKey(Guid.Parse(game.TournamentId)));
        }

        private JoinGameResponse JoinGameResponseOf(BoardApiData board) => new JoinGameResponse
        {
            Data = new JoinGameResponse.CommonData
            {
                SolitaireGame = new BoardApiData
                {
                    DeckCards = board.DeckCards,
                    ColumnCards = board.ColumnCards,
                    FoundationCards = board.FoundationCards,
                    HandCards = board.HandCards
                },
                GamePlaySettings = State.Seed.Get<JoinGameResponse.GamePlaySettings>("gamePlaySettings")
            }
        };

        /// <summary>Reads a save: the game must be the user's and carry the right checksum; a save in play must hold the 52 cards.</summary>
        private (TournamentRun Run, GameResultsData Game) ReadSave(Call call, bool whole)
        {
            var request = call.Read<UpdateGameRequest>();
            var game = request?.GameResults;
            if (game == null || string.IsNullOrEmpty(game.TournamentId) || !Guid.TryParse(game.TournamentId, out _))
            {
                throw new ApiError(100, "Game results are required.");
            }
            var run = Run(call.User, game.TournamentId);
            if (run.Game == null)
            {
                throw new ApiError(100, "The game was not started.");
            }
            if (CheckSum(game) != request.CheckSum)
            {
                throw new ApiError(100, "Invalid checksum.");
            }
            var count = game.DeckCards.Count
                        + new[] { game.ColumnCards.Column1, game.ColumnCards.Column2, game.ColumnCards.Column3, game.ColumnCards.Column4, game.ColumnCards.Column5, game.ColumnCards.Column6, game.ColumnCards.Column7 }.Sum(c => c.Count)
                        + new[] { game.FoundationCards.Foundation1, game.FoundationCards.Foundation2, game.FoundationCards.Foundation3, game.FoundationCards.Foundation4 }.Sum(c => c.Count)
                        + new[] { game.HandCards.Hand1, game.HandCards.Hand2, game.HandCards.Hand3 }.Sum(c => c.Count);
            if (whole && count != 52)
            {
                throw new ApiError(100, "Invalid game: 52 cards expected.");
            }
            return (run, game);
        }

        private void MapSolitaire()
        {
            Api("POST", "solitaire/game/join", call =>
            {
                var tournamentId = call.Read<JoinGameRequest>()?.TournamentId;
                var run = Run(call.User, tournamentId);
                if (run.Submitted)
                {
                    throw new ApiError(100, "The tournament is already over.");
                }
                run.Game ??= Deal(run.Id);
                return JoinGameResponseOf(run.Game);
            });

            Api("GET", "solitaire/game/{id}/membership", call =>
            {
                var run = Run(call.User, call.Route("id"));
                if (run.Game == null)
                {
                    throw new ApiError(100, "The game was not started.");
                }
                return new GetGameResponse
                {
                    Data = new GetGameResponse.CommonData { GameResults = run.Game, CheckSum = CheckSum(run.Game) }
                };
            });

            Api("POST", "solitaire/game/membership", call =>
            {
                var (run, game) = ReadSave(call, true);
                if (run.Submitted || run.GameSubmitted)
                {
                    throw new ApiError((int)IxbeLor.Core.Utils.ServerResponseErrorCode.TournamentSaveScoreDuplicate, "The game is already over.");
                }
                run.Game = game;
                run.Score = game.Score;
                return new BaseResponse();
            });

            Api("POST", "solitaire/game/submit", call =>
            {
                var (run, game) = ReadSave(call, false);
                if (run.GameSubmitted)
                {
                    throw new ApiError((int)IxbeLor.Core.Utils.ServerResponseErrorCode.TournamentSaveScoreDuplicate, "The game was already submitted.");
                }
                run.Game = game;
                run.GameSubmitted = true;
                if (!run.Submitted)
                {
                    run.Score = game.Score;
                }
                return new BaseResponse();
            });

            Api("GET", "solitaire/user/onboarding", call => new GetUserOnboardingResponse
            {
                Data = new GetUserOnboardingResponse.CommonData
                {
                    IsUserNeedOnboarding = !call.User.SolitaireOnboardingDone,
                    OnboardingSettings = new GetUserOnboardingResponse.OnboardingSettings
                    {
                        PassOnboardingReward = new GetUserOnboardingResponse.PassOnboardingReward { Rewards = OnboardingRewards() }
                    }
                }
            });

            Api("POST", "solitaire/user/onboarding", call =>
            {
                var passed = call.ReadObject().Value<bool?>("isPassedOnboarding") ?? false;
                if (call.User.SolitaireOnboardingDone)
                {
                    return new BaseResponse();
                }
                call.User.SolitaireOnboardingDone = true;
                foreach (var reward in passed ? OnboardingRewards() : new List<GetUserOnboardingResponse.Reward>())
                {
                    State.Pay(call.User, reward.RewardType, reward.Amount, IxbeLor.UserWallet.Data.TransactionType.OnboardingReward);
                }
                return new BaseResponse();
            });

            Api("GET", "solitaire/game/onboarding", call =>
            {
                var id = call.Query("onboardingTournamentId") ?? "WelcomeTournament";
                call.User.WelcomeGames[id] = Deal(Guid.Empty.ToString());
                return JoinGameResponseOf(call.User.WelcomeGames[id]);
            });
        }

        private List<GetUserOnboardingResponse.Reward> OnboardingRewards() =>
            State.Seed.Get<List<GetUserOnboardingResponse.Reward>>("solitaireOnboardingRewards") ?? new List<GetUserOnboardingResponse.Reward>();
    }
}
