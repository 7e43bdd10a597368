/*
 * Onboarding data for the level-up step, built through the shared onboarding base.
 */
using IxbeLor.User.Data;

namespace IxbeLor.LevelUpBonus.Data
{
	public class LevelUpBonusOnboardingData : BaseOnboardingData
	{
		public override UserOnboardingStep CurrentStep => UserOnboardingStep.LevelUp;

		public LevelUpBonusOnboardingData(int level, bool isLocked, bool isAvailable) : base(level, isLocked, isAvailable)
		{
		}
		
		/// <summary>
		/// Level 0, locked and unavailable.
		/// </summary>
		public static LevelUpBonusOnboardingData NotAvailableData() => new LevelUpBonusOnboardingData(0, true, false);
	}
}
