/*
 * Wraps the onboarding server calls on top of BaseSolitaireService's SendRequestAsync: fetching
 * onboarding state, reporting its completion with rewards, and joining the welcome tournament. GET
 * and POST share one onboarding path, differing only in method and body, and the cancellation
 * token is handed to the base class.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Communication;
using Features.Gameplay.Communication;
using IxbeLor.Core.Communication;

namespace Features.GameplayOnboarding.Communication
{
	public class GameplayOnboardingService : BaseSolitaireService, IGameplayOnboardingApi
	{
		public GameplayOnboardingService(CancellationToken cancellationToken) : base(cancellationToken)
		{
		}

		public async Task<ServerResponseMessage<GetUserOnboardingResponse>> GetUserOnboarding()
		{
			return await SendRequestAsync<BaseServerRequest,GetUserOnboardingResponse>(null,
				"solitaire/user/onboarding",
				HttpMethod.Get);
		}

		public async Task<ServerResponseMessage<BaseResponse>> FinishUserOnboarding(bool isPassedOnboarding,
			List<GetUserOnboardingResponse.Reward> rewards)
		{
			return await SendRequestAsync<FinishUserOnboardingRequest,BaseResponse>(
				new FinishUserOnboardingRequest(isPassedOnboarding, rewards),
				"solitaire/user/onboarding",
				HttpMethod.Post);
		}

		public async Task<ServerResponseMessage<JoinGameResponse>> JoinWelcomeTournament(string tournamentId)
		{
			// The tournament id is passed after the method, alongside the path's {0} placeholder;
			// this GET sends no body.
			return await SendRequestAsync<BaseServerRequest, JoinGameResponse>(null,
				"solitaire/game/onboarding/?onboardingTournamentId={0}",
				HttpMethod.Get, tournamentId);
		}
	}
}
