/*
 * Tooltip variants with implicit values, from CollectMoreTopLeft at 0 to SafeTopRight at 7.
 */
namespace IxbeLor.VIP.UI
{
    public enum VipBattlePassTooltipType
    {
        CollectMoreTopLeft,
        CollectedBottomLeft,
        CollectedBottomRight,
        CollectMoreTopCenter,
        ActivateVipBottomRight,
        CollectMoreTopRight,
        UnlockTopRight,
        SafeTopRight
    }
}
