/*
 * Server calls for a solitaire game: joining a tournament's game, fetching stored results, sending
 * progress updates and submitting final results. Each method forwards to the base class's
 * SendRequestAsync with a route and an HTTP method, and returns its wrapped response.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Communication;
using IxbeLor.Core.Communication;

namespace Features.Gameplay.Communication
{
    public class GameplayService : BaseSolitaireService, IGameplayApi
    {
        public GameplayService(CancellationToken cancellationToken) : base(cancellationToken) { }
        
        public async Task<ServerResponseMessage<JoinGameResponse>> JoinGameAsync(string tournamentId)
        {
            return await SendRequestAsync<JoinGameRequest, JoinGameResponse>(new JoinGameRequest(tournamentId), "solitaire/game/join", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<GetGameResponse>> GetGameResultsAsync(string tournamentId)
        {
            // No body is sent. The tournament id is passed after the HTTP method, matching the {0}
            // placeholder in the route.
            return await SendRequestAsync<BaseServerRequest, GetGameResponse>(null, "solitaire/game/{0}/membership", HttpMethod.Get, tournamentId);
        }

        public async Task<ServerResponseMessage<BaseResponse>> UpdateGameResultsAsync(UpdateGameRequest updateGameRequest)
        {
            return await SendRequestAsync<UpdateGameRequest, BaseResponse>(updateGameRequest, "solitaire/game/membership", HttpMethod.Post);
        }

        /// <summary>
        /// Uses the same request type as UpdateGameResultsAsync but a different route, so the
        /// caller chooses between an update and a final submit.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> SubmitGameResultsAsync(UpdateGameRequest updateGameRequest)
        {
            return await SendRequestAsync<UpdateGameRequest, BaseResponse>(updateGameRequest, "solitaire/game/submit", HttpMethod.Post);
        }
    }
}
