/*
 * Item tracks, with Free at 0 and Vip implicitly 1.
 */
namespace IxbeLor.VIP.UI
{
    public enum VipBattlePassItemType
    {
        Free = 0,
        Vip,
    }
}
