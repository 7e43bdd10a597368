/*
 * Identifies the popups that can be ordered at app launch, with explicit codes from None at 0 to
 * VipBattlePass at 16; IAppLaunchFloatingStatusUpdateTrigger.TypeToNotify returns this type.
 */
namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    public enum AppLaunchPopupType
    {
        None = 0,
        LevelUp = 1,
        DailyReward = 2,
        TrophyRoyale = 3,
        CustomOffer = 4,
        InviteFriends = 5,
        DynamicDepositPackages = 6,
        Quests = 7,
        Challenges = 8,
        LevelUpBonusMetagame = 9,
        StreakBonus = 10,
        StarterPack = 11,
        EndlessPack = 12,
        BuyToUnlockOffer = 13,
        PickOneOffer = 14,
        DepositWheelOffer = 15,
        VipBattlePass = 16
    }
}
