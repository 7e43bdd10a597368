/*
 * Maps the onboarding GET reply, whose JSON nests as
 * data.onboardingSettings.passOnboardingReward.rewards, each reward carrying a rewardType and a
 * decimal amount. The same Reward type is sent back in FinishUserOnboardingRequest.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;

namespace Features.GameplayOnboarding.Communication
{
	[DataContract]
	public class GetUserOnboardingResponse : BaseResponse
	{
		/// <summary>
		/// Marked CanBeNull, so callers must check it before reading the settings or the
		/// isUserNeedOnboarding flag.
		/// </summary>
		[DataMember(Name = "data")]
		[CanBeNull]
		public CommonData Data { get; set; }
		
		[DataContract]
		public class CommonData
		{
			[DataMember(Name = "onboardingSettings")]
			public OnboardingSettings OnboardingSettings { get; set; }
			
			[DataMember(Name = "isUserNeedOnboarding")]
			public bool IsUserNeedOnboarding { get; set; }
		}
		
		[DataContract]
		public class OnboardingSettings
		{
			[DataMember(Name = "passOnboardingReward")]
			public PassOnboardingReward PassOnboardingReward { get; set; }
		}
		
		[DataContract]
		public class PassOnboardingReward
		{
			[DataMember(Name = "rewards")]

			public List<Reward> Rewards { get; set; }
		}
		
		[DataContract]
		public class Reward
		{
			[DataMember(Name = "rewardType")]

			public RewardType RewardType { get; set; }
			[DataMember(Name = "amount")]

			public decimal Amount { get; set; }
		}
	}
}
