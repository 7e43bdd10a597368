/*
 * Five tip kinds; TrophyRoyaleTip is zero and so is the default.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum WinnerTipType
    {
        TrophyRoyaleTip,
        CashTournamentTip,
        EntryFeeTip,
        ScoreTip,
        LevelUpTip
    }
}
