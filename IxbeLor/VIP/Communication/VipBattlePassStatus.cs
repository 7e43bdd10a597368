/*
 * Implicit values: Locked is 0, InProgress 1, Completed 2 and Revealed 3.
 */
namespace IxbeLor.VIP.Communication
{
    public enum VipBattlePassStatus
    {
        Locked,
        InProgress ,
        Completed,
        Revealed,
    }
}
