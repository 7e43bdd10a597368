/*
 * Holds what a deposit flow needs about one chosen product: the amounts, a new-balance function,
 * Amex availability, package name, allowed payment systems, an optional tournament template id and
 * a random-bonus flag.
 */
using System;
using System.Collections.Generic;

namespace IxbeLor.DepositingCash.Data
{
    public class DepositInformationData
    {
        /// <summary>
        /// The only member writable after construction, so a session guid can be attached later;
        /// every other value is get-only.
        /// </summary>
        public string DepositSessionGuid;
        public string ProductId { get; }
        public decimal DepositAmount { get; }
        public decimal BonusAmount { get; }
        public decimal TokensAmount { get; }
        /// <summary>
        /// The caller supplies a decimal-to-decimal function; this class only stores it and never
        /// calls it.
        /// </summary>
        public Func<decimal, decimal> NewBalanceAmount { get; }
        public bool IsAmexAvailable { get; }
        public string DepositPackageName { get; }
        /// <summary>
        /// Null when the caller omits it, so readers must check before iterating.
        /// </summary>
        public List<DepositPaymentSystemType> AvailablePaymentSystemTypes { get; }
        public string TournamentTemplateId { get; }
        public bool IsRandomBonus { get; }

        public DepositInformationData(string productId, decimal depositAmount, decimal bonusAmount, decimal tokensAmount,
            Func<decimal, decimal> newBalanceAmount, bool isAmexAvailable, string depositPackageName,
            List<DepositPaymentSystemType> availablePaymentSystemTypes = null, string depositSessionGuid = null,
            string tournamentTemplateId = null, bool isRandomBonus = false)
        {
            ProductId = productId;
            DepositAmount = depositAmount;
            BonusAmount = bonusAmount;
            TokensAmount = tokensAmount;
            NewBalanceAmount = newBalanceAmount;
            IsAmexAvailable = isAmexAvailable;
            DepositPackageName = depositPackageName;
            AvailablePaymentSystemTypes = availablePaymentSystemTypes;
            DepositSessionGuid = depositSessionGuid;
            TournamentTemplateId = tournamentTemplateId;
            IsRandomBonus = isRandomBonus;
        }
    }
}
