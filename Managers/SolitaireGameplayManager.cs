/*
 * Loads a solitaire board from a game service, either by joining a new game or by resuming saved
 * results, and sends updated or final board states back. Both directions serialize the game
 * results to JSON with the same settings and sign that text through GetCheckSum, keyed by the
 * tournament id. Incoming results are accepted only when the locally computed checksum matches the
 * one the server sent. Init must run before any service call, and ResetDataForNewGame clears the
 * submitted flag that otherwise blocks later interim updates. A separate method asks the
 * tournaments manager for the user's status and either shows a popup or returns the active
 * tournament's remaining time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Extensions;
using Features.Gameplay.Communication;
using Features.Gameplay.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using CardData = Features.Gameplay.Data.CardData;

namespace Managers
{
    /// <summary>
    /// Reached through LazySingleton, so every caller shares one service instance and one submitted
    /// flag.
    /// </summary>
    public class SolitaireGameplayManager : LazySingleton<SolitaireGameplayManager>
    {
        /// <summary>
        /// Created only in Init; every request method dereferences it, so calling them before Init
        /// throws a NullReferenceException inside their try blocks.
        /// </summary>
        private GameplayService _gameplayService;
        /// <summary>
        /// Set once a final submit is sent and cleared only by ResetDataForNewGame; while set,
        /// UpdateGameResults refuses interim updates.
        /// </summary>
        private bool _isSubmitSent;

        public void Init(CancellationToken ctx)
        {
            _gameplayService = new GameplayService(ctx);
        }

        public void ResetDataForNewGame()
        {
            _isSubmitSent = false;
        }

        /// <summary>
        /// Builds a BoardData from the server's pile lists; every failure path hands the error and
        /// a retry delegate that re-runs this same call to SolitaireErrorHandler and returns
        /// whatever it yields.
        /// </summary>
        public async Task<BoardData> GetBoardData(string tournamentId, bool isNewGame)
        {
            try
            {
                BoardApiData gameResultsData;
                int score;

                // A new game joins the tournament and starts at score 0, while a resumed game
                // fetches the stored results and their score.
                if (isNewGame)
                {
                    var joinGameResponse = await _gameplayService.JoinGameAsync(tournamentId);

                    if (joinGameResponse.InternalError.HasValue)
                        return await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                            joinGameResponse.InternalError.Value,
                            nameof(SolitaireGameplayManager),
                            () => GetBoardData(tournamentId, isNewGame));

                    // A response without data is treated as an error and passed on with the
                    // internal code -1.
                    if (joinGameResponse.Response.Data == null)
                        return await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                            ErrorCodeHelper.GetHumanizedInternalError(-1),
                            nameof(SolitaireGameplayManager),
                            () => GetBoardData(tournamentId, isNewGame));

                    gameResultsData = joinGameResponse.Response.Data.SolitaireGame;
                    score = 0;
                }
                else
                {
                    var getGameResultsResponse = await _gameplayService.GetGameResultsAsync(tournamentId);

                    if (getGameResultsResponse.InternalError.HasValue)
                        return await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                            getGameResultsResponse.InternalError.Value,
                            nameof(SolitaireGameplayManager),
                            () => GetBoardData(tournamentId, isNewGame));

                    if (getGameResultsResponse.Response.Data == null)
                        return await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                            ErrorCodeHelper.GetHumanizedInternalError(-1),
                            nameof(SolitaireGameplayManager),
                            () => GetBoardData(tournamentId, isNewGame));

                    // These settings must match the ones in UpdateGameResults, because the
                    // checksum is computed over the exact serialized text and any formatting
                    // difference would change it.
                    var jsonSerializerSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    jsonSerializerSettings.Converters.Add(new StringEnumConverter());

                    var payloadData =
                        JsonConvert.SerializeObject(getGameResultsResponse.Response.Data.GameResults,
                            jsonSerializerSettings);
                    var checkSum = "";

                    // If the serialized text is empty, no checksum is computed and the empty value
                    // is compared as it is.
                    if (!payloadData.IsNullOrEmpty())
                    {
                        checkSum = GetCheckSum(getGameResultsResponse.Response.Data.GameResults.TournamentId, payloadData);
                    }

                    // A mismatch means the received results do not match their checksum, so they
                    // are rejected through the error handler with code 0 rather than used.
                    if (checkSum != getGameResultsResponse.Response.Data.CheckSum)
                        return await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                            ErrorCodeHelper.GetHumanizedInternalError(0),
                            nameof(SolitaireGameplayManager),
                            () => GetBoardData(tournamentId, isNewGame));

                    gameResultsData = getGameResultsResponse.Response.Data.GameResults;
                    score = getGameResultsResponse.Response.Data.GameResults.Score;
                }

                // Piles are copied in fixed order, so index 0 is Foundation1, index 1 is
                // Foundation2 and so on; BoardData receives them in this order.
                var foundationCards = new List<List<CardData>>()
                {
                    gameResultsData.FoundationCards.Foundation1,
                    gameResultsData.FoundationCards.Foundation2,
                    gameResultsData.FoundationCards.Foundation3,
                    gameResultsData.FoundationCards.Foundation4,
                };

                // Three hand piles, kept in order Hand1 to Hand3.
                var handsCards = new List<List<CardData>>()
                {
                    gameResultsData.HandCards.Hand1,
                    gameResultsData.HandCards.Hand2,
                    gameResultsData.HandCards.Hand3
                };

                // Seven tableau columns, kept in order Column1 to Column7.
                var columnsCards = new List<List<CardData>>()
                {
                    gameResultsData.ColumnCards.Column1,
                    gameResultsData.ColumnCards.Column2,
                    gameResultsData.ColumnCards.Column3,
                    gameResultsData.ColumnCards.Column4,
                    gameResultsData.ColumnCards.Column5,
                    gameResultsData.ColumnCards.Column6,
                    gameResultsData.ColumnCards.Column7
                };

                return new BoardData(foundationCards, gameResultsData.DeckCards, handsCards, columnsCards, score);
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the request succeeds or the error handler's retry reports success, and
        /// false on a skipped update or any exception.
        /// </summary>
        public async Task<bool> UpdateGameResults(string tournamentId,
            int score,
            List<CardData> deckCards,
            List<List<CardData>> columnCards,
            List<List<CardData>> foundationCards,
            List<List<CardData>> handCards,
            bool isFinialResult = false)
        {
            try
            {
                // Each list parameter is indexed through CardPlacementType.GetHumanizedIndex; a
                // list shorter than a requested index throws, which the catch below turns into
                // false.
                var gameResultsData = new GameResultsData
                {
                    Score = score,
                    TournamentId = tournamentId,
                    DeckCards = deckCards,
                    HandCards = new HandCards
                    {
                        Hand1 = handCards[CardPlacementType.Hand_1.GetHumanizedIndex()],
                        Hand2 = handCards[CardPlacementType.Hand_2.GetHumanizedIndex()],
                        Hand3 = handCards[CardPlacementType.Hand_3.GetHumanizedIndex()]
                    },
                    ColumnCards = new ColumnCards
                    {
                        Column1 = columnCards[CardPlacementType.Column_1.GetHumanizedIndex()],
                        Column2 = columnCards[CardPlacementType.Column_2.GetHumanizedIndex()],
                        Column3 = columnCards[CardPlacementType.Column_3.GetHumanizedIndex()],
                        Column4 = columnCards[CardPlacementType.Column_4.GetHumanizedIndex()],
                        Column5 = columnCards[CardPlacementType.Column_5.GetHumanizedIndex()],
                        Column6 = columnCards[CardPlacementType.Column_6.GetHumanizedIndex()],
                        Column7 = columnCards[CardPlacementType.Column_7.GetHumanizedIndex()]
                    },
                    FoundationCards = new FoundationCards
                    {
                        Foundation1 = foundationCards[CardPlacementType.Foundation_1.GetHumanizedIndex()],
                        Foundation2 = foundationCards[CardPlacementType.Foundation_2.GetHumanizedIndex()],
                        Foundation3 = foundationCards[CardPlacementType.Foundation_3.GetHumanizedIndex()],
                        Foundation4 = foundationCards[CardPlacementType.Foundation_4.GetHumanizedIndex()]
                    }
                };

                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                jsonSerializerSettings.Converters.Add(new StringEnumConverter());

                // The payload is signed before being wrapped in the request, so the server can
                // recompute the checksum from the same GameResults.
                var payloadData = JsonConvert.SerializeObject(gameResultsData, jsonSerializerSettings);
                var checkSum = GetCheckSum(tournamentId, payloadData);

                var updateGameRequest = new UpdateGameRequest
                {
                    CheckSum = checkSum,
                    GameResults = gameResultsData
                };

                ServerResponseMessage<BaseResponse> response;

                // A final result is always submitted, even after an earlier submit, and the flag
                // is set once the call returns, whatever the response.
                if (isFinialResult)
                {
                    response = await _gameplayService.SubmitGameResultsAsync(updateGameRequest);
                    _isSubmitSent = true;
                }
                else
                {
                    // Interim updates are checked first: the cards across the deck, four
                    // foundations, three hands and seven columns must add up to the board's total
                    // card count.
                    var results = updateGameRequest.GameResults;
                    var totalCardsCount = results.DeckCards.Count
                                          + results.FoundationCards.Foundation1.Count
                                          + results.FoundationCards.Foundation2.Count
                                          + results.FoundationCards.Foundation3.Count
                                          + results.FoundationCards.Foundation4.Count
                                          + results.HandCards.Hand1.Count
                                          + results.HandCards.Hand2.Count
                                          + results.HandCards.Hand3.Count
                                          + results.ColumnCards.Column1.Count
                                          + results.ColumnCards.Column2.Count
                                          + results.ColumnCards.Column3.Count
                                          + results.ColumnCards.Column4.Count
                                          + results.ColumnCards.Column5.Count
                                          + results.ColumnCards.Column6.Count
                                          + results.ColumnCards.Column7.Count;

                    // For example, a state missing a single card gives a sum one below
                    // AmountOfCardsInGame and is not sent; an update after a final submit is also
                    // skipped. Both return false without a network call.
                    if (totalCardsCount != Features.Gameplay.BoardView.AmountOfCardsInGame || _isSubmitSent)
                        return false;

                    response = await _gameplayService.UpdateGameResultsAsync(updateGameRequest);
                }

                // The retry delegate repeats the whole call with the same arguments, which
                // rebuilds and re-signs the payload.
                return !response.InternalError.HasValue || await SolitaireErrorHandler.HandleErrorAndRetryAsync(
                    response.InternalError.Value, 
                    nameof(SolitaireGameplayManager),
                    () => UpdateGameResults(tournamentId, score, deckCards, columnCards, foundationCards, handCards, isFinialResult)
                );
            }
            catch (Exception e)
            {
                // Any exception, including a tournament id that Guid.Parse rejects, is logged and
                // reported as a plain false.
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// The secret key is derived from the tournament id parsed as a GUID, so a non-GUID id
        /// throws FormatException here.
        /// </summary>
        private string GetCheckSum(string tournamentId, string payloadData)
        {
            var encryptKey = CheckSumHelper.CreateSecretKey(Guid.Parse(tournamentId));
            var checksum = CheckSumHelper.CreateCheckSum(payloadData, encryptKey);
            return checksum;
        }

        /// <summary>
        /// Returns the seconds or other units of TimeLeft exactly as the server reports them, or 0
        /// whenever no active game time applies.
        /// </summary>
        public async Task<long> TryToGetTimeLeftForActiveTournament()
        {
            try
            {
                // The response's Data is read directly; if the response itself is missing, the
                // resulting exception is caught and 0 is returned.
                var response = await TournamentsManager.Instance.GetUserTournamentStatusAsync();
                var status = response.Response.Data;

                if (status != null)
                {
                    // An expired tournament takes priority: the leaderboard popup opens for it and
                    // the refund and active checks are skipped.
                    if (!string.IsNullOrEmpty(status.ExpiredTournamentId))
                    {
                        PopupNavManager.Instance.ShowPopup<LeaderboardPopupController>(
                            new LeaderboardPopupIntent
                            {
                                TournamentId = status.ExpiredTournamentId,
                                ClaimReward = status.NeedToClaimExpiredRewards,
                                IsPostTournament = false
                            });
                        return 0;
                    }

                    if (!string.IsNullOrEmpty(status.RefundMessage))
                    {
                        // The refund popup's result is not awaited, so this method returns 0 at
                        // once while the popup stays open.
                        PopupNavManager.Instance.ShowPopupAndWaitResultAsync<EntryFeeRefundPopupController, bool>(
                            new EntryFeeRefundIntent
                            {
                                RefundMessage = status.RefundMessage,
                                TournamentId = status.ExpiredTournamentId
                            }).FireAndForget();
                        return 0;
                    }

                    // GameplayUserData is dereferenced without a null check once an active
                    // tournament exists.
                    if (status.ActiveTournament != null)
                    {
                        return status.GameplayUserData.TimeLeft;
                    }
                }

                // Reached when the status is null or no branch above applied.
                return 0;
            }
            catch (Exception e)
            {
                // Errors are logged and mapped to 0, the same value as "no active tournament".
                Debug.LogError(e);
                return 0;
            }
        }
    }
}
