/*
 * Request body reporting the onboarding outcome; the constructor wraps the reward list in
 * InnerRewards so it serializes as onboardingReward.rewards next to isPassedOnboarding.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace Features.GameplayOnboarding.Communication
{
	[DataContract]
	public class FinishUserOnboardingRequest : BaseServerRequest
	{
		[DataMember(Name = "isPassedOnboarding")]
		public bool IsPassedOnboarding;
		[DataMember(Name = "onboardingReward")]
		public InnerRewards Rewards;

		public FinishUserOnboardingRequest(bool isPassedOnboarding, List<GetUserOnboardingResponse.Reward> rewards)
		{
			IsPassedOnboarding = isPassedOnboarding;
			Rewards = new InnerRewards(rewards);
		}
	}
}
