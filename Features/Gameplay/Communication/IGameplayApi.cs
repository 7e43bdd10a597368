/*
 * Asynchronous gameplay server calls for a tournament: join a game, read its results, and update
 * or submit results, each wrapped in a ServerResponseMessage.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace Features.Gameplay.Communication
{
    public interface IGameplayApi
    {
        Task<ServerResponseMessage<JoinGameResponse>> JoinGameAsync(string tournamentId);
        Task<ServerResponseMessage<GetGameResponse>> GetGameResultsAsync(string tournamentId);
        Task<ServerResponseMessage<BaseResponse>> UpdateGameResultsAsync(UpdateGameRequest updateGameRequest);
        /// <summary>
        /// Takes the same request type as UpdateGameResultsAsync.
        /// </summary>
        Task<ServerResponseMessage<BaseResponse>> SubmitGameResultsAsync(UpdateGameRequest updateGameRequest);
    }
}
