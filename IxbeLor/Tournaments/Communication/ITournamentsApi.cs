/*
 * Declares the asynchronous tournament calls, each returning a task of a ServerResponseMessage
 * around a typed response. Joining selects a tournament by template id and user id, while scores,
 * submission, winners, claim, pause and resume select it by a string tournament id; the remaining
 * calls take no tournament id.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace IxbeLor.Tournaments.Communication
{
    public interface ITournamentsApi
    {
        Task<ServerResponseMessage<TournamentTemplatesResponse>> GetTournamentsAsync();

        /// <summary>
        /// Coordinates are passed as float latitude and longitude, the same pair
        /// ValidateLocationAsync accepts; isPlayAgain is also a parameter of TournamentSubmitAsync.
        /// </summary>
        Task<ServerResponseMessage<JoinTournamentResponse>> JoinTournamentAsync(string tournamentTemplateId,
            string userId, float latitude, float longitude, bool isPlayAgain);

        /// <summary>
        /// The get and post score calls both return UpdateUserScoreResponse; the post sends an
        /// integer score.
        /// </summary>
        Task<ServerResponseMessage<UpdateUserScoreResponse>> GetTournamentScoreAsync(string tournamentId);

        Task<ServerResponseMessage<UpdateUserScoreResponse>> PostTournamentScoreAsync(string tournamentId, int score);

        Task<ServerResponseMessage<SubmitTournamentScoreResponse>> TournamentSubmitAsync(string tournamentId,
            bool isPlayAgain, string streakId);

        Task<ServerResponseMessage<UserStatusResponse>> GetUserTournamentStatusAsync();

        Task<ServerResponseMessage<UserResultsResponse>> GetTournamentsResultsAsync();

        Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTournamentWinnersAsync(string tournamentId);

        Task<ServerResponseMessage<ClaimTournamentResponse>> ClaimTournamentAsync(string tournamentId);

        Task<ServerResponseMessage<ValidateLocationResponse>> ValidateLocationAsync(float latitude, float longitude);

        Task<ServerResponseMessage<BaseResponse>> DeleteActiveTournamentsAsync();

        Task<ServerResponseMessage<UnclaimedTournamentsResponse>> GetUnclaimedResults();

        Task<ServerResponseMessage<BaseResponse>> PauseTournamentAsync(string tournamentId);

        Task<ServerResponseMessage<ResumeTournamentResponse>> ResumeTournamentAsync(string tournamentId);
    }
}
