/*
 * Reward currencies for a deposit; None is zero and so is the default.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum DepositRewardType
    {
        None,
        Cash,
        VirtualCurrency,
        BonusCash,
        Xp
    }
   
}
