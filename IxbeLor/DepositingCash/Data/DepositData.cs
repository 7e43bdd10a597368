/*
 * Immutable value record of one deposit: the product and transaction ids plus the deposit, bonus
 * and token amounts, all set once in the constructor.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Data
{
    /// <summary>
    /// As a struct, default(DepositData) has null ids and all amounts zero.
    /// </summary>
    public struct DepositData
    {
        public DepositData(string productId, string transactionId, decimal depositAmount, decimal bonusAmount, decimal tokensAmount)
        {
            TransactionId = transactionId;
            DepositAmount = depositAmount;
            BonusAmount = bonusAmount;
            TokensAmount = tokensAmount;
            ProductId = productId;
        }

        public string ProductId { get; }
        public string TransactionId { get; }
        public decimal DepositAmount { get; }
        public decimal BonusAmount { get; }
        public decimal TokensAmount { get; }
    }
}
