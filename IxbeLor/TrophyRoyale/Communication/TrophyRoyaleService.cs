/*
 * Client for the event's HTTP endpoints, built on BaseService with the TrophyRoyaleService
 * communicator type and a cancellation token. Each method sends one request to a fixed path and
 * returns the wrapped typed response. Status, results and booster are GETs, while activation and
 * claim are POSTs.
 */
using System.Threading;
using System.Net.Http;
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.TrophyRoyale.Communication
{
    public class TrophyRoyaleService : BaseService, ITrophyRoyaleApi
    {
        public TrophyRoyaleService(CancellationToken cancellationToken) : base(ServerCommunicatorType.TrophyRoyaleService, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<TrophyRoyaleStatusResponse>> GetTrophyRoyaleStatusAsync()
        {
            // GETs pass a null body and use BaseServerRequest only as the request type argument.
            return await SendRequestAsync<BaseServerRequest, TrophyRoyaleStatusResponse>(null, "trophy-royale/status", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<TrophyRoyaleResultsResponse>> GetTrophyRoyaleResultsAsync()
        {
            return await SendRequestAsync<BaseServerRequest, TrophyRoyaleResultsResponse>(null, "trophy-royale/results", HttpMethod.Get);
        }

        public async Task<ServerResponseMessage<TrophyRoyaleBoosterResponse>> GetTrophyRoyaleBoosterAsync(string trophyRoyaleId)
        {
            // The event id is passed after the method so that it can fill the {0} placeholder in
            // the path.
            return await SendRequestAsync<BaseServerRequest, TrophyRoyaleBoosterResponse>(null, "trophy-royale-booster/trophy-royales/{0}", HttpMethod.Get, trophyRoyaleId);
        }

        public async Task<ServerResponseMessage<TrophyRoyaleBoosterResponse>> PostActivateTrophyRoyaleBoosterAsync(string trophyRoyaleId, DateTime endDate)
        {
            var request = new ActivateTrophyRoyaleBoosterRequest(endDate);
            // The only call with a body: the end date is wrapped in an activation request.
            return await SendRequestAsync<ActivateTrophyRoyaleBoosterRequest, TrophyRoyaleBoosterResponse>(request, "trophy-royale-booster/trophy-royales/{0}/activate", HttpMethod.Post, trophyRoyaleId);
        }
        
        public async Task<ServerResponseMessage<TrophyRoyaleClaimResponse>> PostTrophyRoyaleClaimAsync()
        {
            // Claim posts with no body, since the server decides what is granted.
            return await SendRequestAsync<BaseServerRequest, TrophyRoyaleClaimResponse>(null, "trophy-royale/results/claim", HttpMethod.Post);
        }
    }
}
