/*
 * JSON model for a wallet transactions reply, plus helpers used by the profile rows. Raw strings
 * for entry type, direction and type are deserialized into internal fields and turned into enums
 * by getters on every read. The extensions give the sign, the absolute amount and a label, and
 * they merge two same-type items into a new transaction.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Payment.Communication;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace IxbeLor.UserWallet.Communication
{
    public sealed class TransactionsResponse
    {
        [JsonProperty("paging")] public Paging.PagingData PagingData;
        
        [JsonProperty("data")] public TransactionData Data;

        public sealed class TransactionData
        {
            [JsonProperty("items")] public List<Transaction> Items;
        }

        public sealed class Transaction
        {
            [JsonProperty("id")] public int Id;
            
            [JsonProperty("created_at")] public DateTime CreatedAt;

            /// <summary>
            /// Internal, so code outside this assembly cannot set it; Json.NET still fills it
            /// because of the JsonProperty attribute.
            /// </summary>
            [JsonProperty("entry_type")] internal string EntryTypeRaw;

            /// <summary>
            /// Any value other than "CASH", including null, maps to BonusCash.
            /// </summary>
            public CurrencyType EntryType => EntryTypeRaw == "CASH" ? CurrencyType.Cash : CurrencyType.BonusCash;
            
            [JsonProperty("amount")] public decimal Amount;

            [JsonProperty("direction")] internal string DirectionRaw;

            /// <summary>
            /// An unknown or missing direction maps to None.
            /// </summary>
            public TransactionDirection Direction => DirectionRaw switch
            {
                "PLUS" => TransactionDirection.Plus,
                "MINUS" => TransactionDirection.Minus,
                _ => TransactionDirection.None
            };
            
            [JsonProperty("type")] internal string TypeRaw;

            /// <summary>
            /// An unlisted raw type throws when Type is read, not during deserialization.
            /// </summary>
            public TransactionType Type => TypeRaw switch
            {
                "tournament_winner" => TransactionType.TournamentWinner,
                "tournament_entry_fee" => TransactionType.TournamentEntryFee,
                "deposit" => TransactionType.Deposit,
                "withdrawal" => TransactionType.Withdrawal,
                "entry_fee_refund" => TransactionType.EntryFeeRefund,
                "add_asset" => TransactionType.AddAsset,
                "subtract_asset" => TransactionType.SubtractAsset,
                "daily_reward" => TransactionType.DailyReward,
                "trophy_royale" => TransactionType.TrophyRoyale,
                "referral_reward" => TransactionType.ReferralReward,
                "deeplink_reward" => TransactionType.DeepLinkReward,
                "activation_vip_battle_pass" => TransactionType.ActivationVipBattlePass,
                "battle_pass_reward" => TransactionType.BattlePassReward,
                _ => throw new Exception("No such transaction type " + TypeRaw)
            };
        }
    }
    
    public static class TransactionExtensions
    {
        /// <summary>
        /// The sign is dropped here; the direction carries it.
        /// </summary>
        public static decimal GetAmountAbs(this TransactionsResponse.Transaction transaction)
        {
            return Math.Abs(transaction.Amount);
        }
        
        /// <summary>
        /// A None direction throws, so only PLUS or MINUS items can be formatted.
        /// </summary>
        public static string GetDirectionAsString(this TransactionsResponse.Transaction transaction)
        {
            return transaction.Direction switch
            {
                TransactionDirection.Minus => "-",
                TransactionDirection.Plus => "+",
                _ => throw new Exception("Unknown direction transaction type: " + transaction.Direction)
            };
        }
        
        /// <summary>
        /// Types with no label give an empty string instead of throwing.
        /// </summary>
        public static string GetVerboseTransactionType(this TransactionsResponse.Transaction transaction)
        {
            return transaction.Type switch
            {
                TransactionType.Deposit => "deposit",
                TransactionType.Withdrawal => "withdraw",
                TransactionType.EntryFeeRefundExternal => "entry fee refund",
                TransactionType.CompletionReward => "challenge complete reward",
                TransactionType.AddAsset => "asset bonus",
                TransactionType.SubtractAsset => "asset fee",
                TransactionType.TournamentEntryFee => "tournament entry",
                TransactionType.UserReward => "user bonus winnings",
                TransactionType.TournamentWinner => "tournament winnings",
                TransactionType.BigWin => "tournament winnings",
                TransactionType.DailyReward => "daily reward",
                TransactionType.EntryFeeRefund => "entry fee refund",
                TransactionType.TrophyRoyale => "trophy royale",
                TransactionType.ReferralReward => "referral reward",
                TransactionType.DeepLinkReward => "deep link reward",
                TransactionType.ActivationVipBattlePass => "activation vip battle pass",
                TransactionType.BattlePassReward => "battle pass reward",
                _ => string.Empty
            };
        }
        
        /// <summary>
        /// Throws if the types differ. The result takes the later of the two times, the first
        /// item's entry type, direction and raw type, and the absolute value of the summed amounts;
        /// Id stays at its default. For example, -3 and -2 give 5, and 3 and -5 give 2.
        /// </summary>
        public static TransactionsResponse.Transaction SumSameTypeTransactions(
            this TransactionsResponse.Transaction transaction,
            TransactionsResponse.Transaction transactionToAdd)
        {
            if (transaction.Type != transactionToAdd.Type)
            {
                throw new Exception("transactions types dont equal!");
            }

            var newTransaction = new TransactionsResponse.Transaction
            {
                CreatedAt = transaction.CreatedAt < transactionToAdd.CreatedAt
                    ? transactionToAdd.CreatedAt
                    : transaction.CreatedAt,
                EntryTypeRaw = transaction.EntryTypeRaw,
                Amount = Math.Abs(transaction.Amount + transactionToAdd.Amount),
                DirectionRaw = transaction.DirectionRaw,
                TypeRaw = transaction.TypeRaw
            };
            return newTransaction;
        }
    }
}
