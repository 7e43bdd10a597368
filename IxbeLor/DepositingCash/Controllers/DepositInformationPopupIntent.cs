/*
 * Holds the input for a deposit information popup: amounts, a balance function, the allowed
 * payment systems, Amex availability, session details and display flags.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Views;
using System.Collections.Generic;

namespace IxbeLor.DepositingCash.Controllers
{
    public class DepositInformationPopupIntent
    {
        public string ProductId;
        public decimal DepositAmount;
        public decimal BonusAmount;
        public decimal TokensAmount;
        public Func<decimal, decimal> NewBalanceAmount;
        public List<DepositPaymentSystemType> AvailablePaymentSystemTypes;
        public bool IsAmexAvailable;
        public string DepositSessionGuid;
        public string DepositPackageName;
        /// <summary>
        /// Typed to DepositPaymentSystemType, so this popup's outcome is a chosen payment system
        /// rather than card data.
        /// </summary>
        public TaskCompletionSource<DepositPaymentSystemType> Tcs;
        public bool IsPlayAgain;
        public bool IsRandomBonus;
    }
}
