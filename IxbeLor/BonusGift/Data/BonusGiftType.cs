/*
 * Enumerates bonus gift kinds; Undefined is the default zero value.
 */
namespace IxbeLor.BonusGift.Data
{
    public enum BonusGiftType
    {
        Undefined,
        FirstTournamentAsNonDepositorGift,
        ChurnPreventionAsDepositorGift,
        OnboardingCashBoxGift
    }
}
