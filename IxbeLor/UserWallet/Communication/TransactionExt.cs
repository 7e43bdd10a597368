/*
 * Extension methods on TransactionsResponse.Transaction that turn raw transaction fields into
 * display values: a text label for the type, a sign character for the direction, an unsigned
 * amount, and a merge of two entries into one. Each method reads only the transactions passed in
 * and none of them changes its inputs. A display row can pair GetDirectionAsString with
 * GetAmountAbs, so the shown sign comes only from Direction and never from the sign stored in
 * Amount.
 */
using System;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.UserWallet.Communication
{
    public static class TransactionExtensions
    {
        /// <summary>
        /// Labels returned by GetVerboseTransactionType. Several differ from their enum names, for
        /// example AddAsset shows as "Gift" and SubtractAsset as "Fix".
        /// </summary>
        private const string TournamentEntered = "Tournament Entered";
        private const string TournamentWon = "Tournament Won";
        private const string Deposit = "Deposit";
        private const string BonusCash = "Bonus Cash";
        private const string Withdraw = "Withdraw";
        private const string EntryFeeRefund = "Entry Fee Refund";
        private const string AddAsset = "Gift";
        private const string SubtractAsset = "Fix";
        private const string TrophyRoyale = "Trophy Royale";
        private const string DailyReward = "Daily Reward";
        private const string Referral = "Invite Referral";
        private const string Unknown = "Unknown";
        private const string DeepLinkReward = "Bonus Gift";
        private const string VipBattlePass = "VIP Battle Pass";

        public static string GetVerboseTransactionType(this global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction transaction)
        {
            switch (transaction.Type)
            {
                case TransactionType.TournamentEntryFee:
                    return TournamentEntered;
                case TransactionType.TournamentWinner:
                    return TournamentWon;
                case TransactionType.Deposit:
                    // A deposit is labelled by its currency: a Cash entry reads "Deposit" and any
                    // other EntryType, such as BonusCash, reads "Bonus Cash".
                    return transaction.EntryType == CurrencyType.Cash ? Deposit : BonusCash;
                case TransactionType.Withdrawal:
                    return Withdraw;
                case TransactionType.EntryFeeRefund:
                    return EntryFeeRefund;
                case TransactionType.AddAsset:
                    return AddAsset;
                case TransactionType.SubtractAsset:
                    return SubtractAsset;
                case TransactionType.DailyReward:
                    return DailyReward;
                case TransactionType.TrophyRoyale:
                    return TrophyRoyale;
                case TransactionType.ReferralReward:
                    return Referral;
                case TransactionType.DeepLinkReward:
                    return DeepLinkReward;
                // Battle pass activation and battle pass rewards share a single label.
                case TransactionType.ActivationVipBattlePass
                    or TransactionType.BattlePassReward:
                    return VipBattlePass;
                // Any type without its own case here shows as "Unknown" instead of throwing.
                default:
                    return Unknown;
            }
        }

        public static string GetDirectionAsString(this global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction transaction)
        {
            // A direction that is neither Plus nor Minus yields an empty string, so no sign is
            // shown.
            return transaction.Direction switch
            {
                TransactionDirection.Plus => "+",
                TransactionDirection.Minus => "-",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Drops any sign stored in Amount so the sign comes from Direction alone; for example an
        /// Amount of -25 gives 25.
        /// </summary>
        public static decimal GetAmountAbs(this global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction transaction)
        {
            return Math.Abs(transaction.Amount);
        }

        /// <summary>
        /// Returns a new transaction and leaves both inputs unchanged. Type and Direction come from
        /// the first, EntryType and CreatedAt from the second, and the amounts are added, e.g. 10 +
        /// 15 = 25. The second entry's Type and Direction are dropped, so callers should pass
        /// matching entries.
        /// </summary>
        public static global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction SumSameTypeTransactions(this global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction transaction,
            global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction transactionToSum)
        {
            return new global::IxbeLor.UserWallet.Communication.TransactionsResponse.Transaction()
            {
                Type = transaction.Type,
                Direction = transaction.Direction,
                EntryType = transactionToSum.EntryType,
                CreatedAt = transactionToSum.CreatedAt,
                Amount = transaction.Amount + transactionToSum.Amount
            };
        }
    }
}
