/*
 * Reward tracks with codes 1 to 3, so zero has no name.
 */
namespace IxbeLor.VIP.Communication
{
    public enum BattlePassRewardType
    {
        Free = 1,
        Vip = 2,
        VipSafe = 3
    }
}
