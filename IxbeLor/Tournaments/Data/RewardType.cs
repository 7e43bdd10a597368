/*
 * Reward kinds, with All at -1, below Nothing at zero.
 */
namespace IxbeLor.Tournaments.Data
{
    public enum RewardType
    {
        All = -1,
        Nothing = 0,
        Cash = 1,
        VirtualCurrency = 2,
        BonusCash = 3,
        Xp = 4
    }
}
