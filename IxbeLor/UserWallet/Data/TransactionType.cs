/*
 * Numbers wallet transaction kinds with explicit codes; these are the values
 * IUserWalletApi.GetUserTransactionsAsync takes as its filter.
 */
namespace IxbeLor.UserWallet.Data
{
    /// <summary>
    /// Describes the transaction type.
    /// </summary>
    public enum TransactionType
    {
        None = 0,
        TournamentEntryFee = 1,
        TournamentWinner = 2,
        Deposit = 3,
        Withdrawal = 4,
        WithdrawalFee = 5,
        WithdrawalRefund = 6,
        ProgressionReward = 7,
        DailyBonus = 8,
        AdBonus = 9,
        EntryFeeRefund = 10,
        AddAsset = 11,
        SubtractAsset = 12,
        DepositRefund = 13,
        SkipOnboardingReward = 14,
        OnboardingReward = 15,
        DailyReward = 16,
        TrophyRoyale = 17,
        QuestReward = 18,
        ChallengeReward = 19,
        ReferralReward = 20,
        /// <summary>
        /// Codes jump from 20 to 25, leaving 21 to 24 unnamed, so keep every code explicit; a new
        /// member added without a value after BattlePassReward would get 28.
        /// </summary>
        DeepLinkReward = 25,
        ActivationVipBattlePass = 26,
        BattlePassReward = 27,
    }
}
