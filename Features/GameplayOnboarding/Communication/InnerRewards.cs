/*
 * Gives the reward list its own "rewards" key; it keeps the caller's list reference rather than a
 * copy.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Features.GameplayOnboarding.Communication
{
	[DataContract]
	public class InnerRewards
	{
		[DataMember(Name = "rewards")]
		public List<GetUserOnboardingResponse.Reward> Rewards;

		public InnerRewards(List<GetUserOnboardingResponse.Reward> rewards)
		{
			Rewards = rewards;
		}
	}
}
