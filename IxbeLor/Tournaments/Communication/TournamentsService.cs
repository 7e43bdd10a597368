/*
 * Client for the tournament endpoints. Each method builds a request body when the call needs one,
 * sends it through the base SendRequestAsync with a relative path and HTTP method, and returns the
 * wrapped reply unchanged. Calls with no body pass null typed as BaseServerRequest. Paths holding
 * {0} get the tournament id given after the method. The constructor binds the service to the
 * tournament communicator type and the given cancellation token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
     public class TournamentsService : BaseService, ITournamentsApi
     {
          /// <summary>
          /// The token is handed to the base together with the communicator type; this class keeps
          /// no state of its own.
          /// </summary>
          public TournamentsService(CancellationToken cancellationToken) 
               : base(ServerCommunicatorType.TournamentService, cancellationToken)
          { }

          public async Task<ServerResponseMessage<TournamentTemplatesResponse>> GetTournamentsAsync()
          {
               // Reads all templates; there is no body, so null is sent.
               var result =
                    await SendRequestAsync<BaseServerRequest, TournamentTemplatesResponse>(null, "tournaments", HttpMethod.Get);
               
               return result;
          }
          
          public async Task<ServerResponseMessage<JoinTournamentResponse>> JoinTournamentAsync(
               string tournamentTemplateId, string userId, float latitude, float longitude, bool isPlayAgain)
          {
               // The coordinates are wrapped in a UserLocation and sent with the template id, user
               // id and play-again flag.
               var request = new JoinTournamentRequest(tournamentTemplateId, userId, new UserLocation(latitude, longitude), isPlayAgain);
               var result = 
                    await SendRequestAsync<JoinTournamentRequest, JoinTournamentResponse>(request, "tournaments/join", HttpMethod.Post);
               
               return result;
          }

          /// <summary>
          /// Same path as PostTournamentScoreAsync; GET reads the player's membership and score,
          /// POST updates it.
          /// </summary>
          public async Task<ServerResponseMessage<UpdateUserScoreResponse>> GetTournamentScoreAsync(string tournamentId)
          {
               // The trailing tournamentId fills the {0} placeholder in the path.
               var result = await 
                    SendRequestAsync<BaseServerRequest, UpdateUserScoreResponse>(null, "tournaments/{0}/membership", HttpMethod.Get, tournamentId);

               return result;
          }

          public async Task<ServerResponseMessage<UpdateUserScoreResponse>> PostTournamentScoreAsync(string tournamentId, int score)
          {
               // Only the score goes in the body; the tournament is chosen by the path.
               var request = new UpdateUserScoreRequest(score);
               
               var result = await 
                    SendRequestAsync<UpdateUserScoreRequest, UpdateUserScoreResponse>(request, "tournaments/{0}/membership", HttpMethod.Post, tournamentId);

               return result;
          }
          
          public async Task<ServerResponseMessage<SubmitTournamentScoreResponse>> TournamentSubmitAsync(
               string tournamentId, bool isPlayAgain, string streakId)
          {
               // The streak id and play-again flag travel in the body; the tournament is chosen by
               // the path.
               var request = new SubmitTournamentRequest(isPlayAgain, streakId);
               var result = await 
                    SendRequestAsync<SubmitTournamentRequest, SubmitTournamentScoreResponse>(request, "tournaments/{0}/submit", HttpMethod.Post, tournamentId);

               return result;
          }
          
          public async Task<ServerResponseMessage<UserStatusResponse>> GetUserTournamentStatusAsync()
          {
               // Returns the player's active tournament and status flags, with no id needed.
               var result = await SendRequestAsync<BaseServerRequest, UserStatusResponse>(null, "tournaments/status", HttpMethod.Get);

               return result;
          }
          
          public async Task<ServerResponseMessage<UserResultsResponse>> GetTournamentsResultsAsync()
          {
               // Returns the player's current and completed tournament lists.
               var result = await SendRequestAsync<BaseServerRequest, UserResultsResponse>(null, "tournaments/results", HttpMethod.Get);

               return result;
          }
          
          public async Task<ServerResponseMessage<LeaderboardWinnersResponse>> GetTournamentWinnersAsync(string tournamentId)
          {
               // Returns the leaderboard top, the player's own entry and the tournament settings.
               var result = await 
                    SendRequestAsync<BaseServerRequest, LeaderboardWinnersResponse>(null, "tournaments/{0}/results/winners", HttpMethod.Get, tournamentId);

               return result;
          }
          
          /// <summary>
          /// Claims one tournament by id; ClaimAllTournamentAsync uses the path without an id.
          /// </summary>
          public async Task<ServerResponseMessage<ClaimTournamentResponse>> ClaimTournamentAsync(string tournamentId)
          {
               var result = await 
                    SendRequestAsync<BaseServerRequest, ClaimTournamentResponse>(null, "tournaments/{0}/results/claim", HttpMethod.Post, tournamentId);

               return result;
          }
          
          public async Task<ServerResponseMessage<ValidateLocationResponse>> ValidateLocationAsync(float latitude, float longitude)
          {
               // Coordinates go in the body; the reply says whether the location is approved and
               // gives its country code.
               var request = new ValidateLocationRequest(latitude, longitude);
               
               var result = await SendRequestAsync<ValidateLocationRequest, ValidateLocationResponse>(request, "tournaments/location/validate", HttpMethod.Post);
               
               return result;
          }
          
          public async Task<ServerResponseMessage<ClaimTournamentResponse>> ClaimAllTournamentAsync()
          {
               // Claims every pending result at once and returns the same reply type as the single
               // claim.
               var result = await SendRequestAsync<BaseServerRequest, ClaimTournamentResponse>(null, "tournaments/results/claim", HttpMethod.Post);

               return result;
          }
          
          public async Task<ServerResponseMessage<BaseResponse>> DeleteActiveTournamentsAsync()
          {
               // Uses DELETE, passed by parameter name.
               var result = await SendRequestAsync<BaseServerRequest, BaseResponse>(null, "tournaments/activetournaments", httpMethod: System.Net.Http.HttpMethod.Delete);

               return result;
          }
          
          public async Task<ServerResponseMessage<UnclaimedTournamentsResponse>> GetUnclaimedResults()
          {
               // Returns the unclaimed tournament ids, grouped by reward kind.
               var result = await SendRequestAsync<BaseServerRequest, UnclaimedTournamentsResponse>(null, "tournaments/results/unclaimed", HttpMethod.Get);

               return result;
          }
          
          public async Task<ServerResponseMessage<BaseResponse>> PauseTournamentAsync(string tournamentId)
          {
               // Pause returns only the base reply; its timings come back from
               // ResumeTournamentAsync.
               var result = await SendRequestAsync<BaseServerRequest, BaseResponse>(null, "tournaments/{0}/pause", HttpMethod.Post, tournamentId);

               return result;
          }
          
          public async Task<ServerResponseMessage<ResumeTournamentResponse>> ResumeTournamentAsync(string tournamentId)
          {
               // Returns the session and pause time left and their durations.
               var result = await SendRequestAsync<BaseServerRequest, ResumeTournamentResponse>(null, "tournaments/{0}/resume", HttpMethod.Post, tournamentId);

               return result;
          }
     }
}
