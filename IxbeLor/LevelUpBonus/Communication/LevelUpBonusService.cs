/*
 * Sends the two level-up bonus requests through the shared BaseService pipeline. Both requests
 * carry no body and return a LevelUpBonusResponse.
 */
using IxbeLor.Core.Communication;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeLor.LevelUpBonus.Communication
{
	public class LevelUpBonusService : BaseService, ILevelUpBonusApi
	{
		public LevelUpBonusService(CancellationToken cancellationToken) : base(ServerCommunicatorType.LevelUpBonusService, cancellationToken)
		{
		}

		public async Task<ServerResponseMessage<LevelUpBonusResponse>> GetLevelUpBonusData(bool isOnboarding = false)
		{
			// Onboarding players are sent to a separate endpoint. The manager passes the
			// onboarding manager's IsLevelUpAvailable flag here.
			var url = isOnboarding ? "levels-up/onboarding" : "levels-up/user-progress";
			return await SendRequestAsync<BaseServerRequest, LevelUpBonusResponse>(null, url,
				HttpMethod.Get);
		}

		public async Task<ServerResponseMessage<LevelUpBonusResponse>> ClaimLevelUpBonusRewards(string levelUpId)
		{
			// The id is passed alongside a path with a {0} placeholder, which the base request
			// method receives.
			return await SendRequestAsync<BaseServerRequest, LevelUpBonusResponse>(null, "levels-up/{0}/rewards",
				HttpMethod.Post, levelUpId);
		}
	}
}
