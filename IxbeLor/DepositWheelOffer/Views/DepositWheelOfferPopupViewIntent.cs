/*
 * Passes a deposit wheel offer popup its end time, cash and reward amounts, spin state, winning
 * index and wheel items.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Features.DepositWheelOffer.Data;

namespace IxbeLor.DepositWheelOffer.Views
{
    public class DepositWheelOfferPopupViewIntent
    {
        public DateTime EndAt;
        public decimal CashAmount;
        public decimal RewardAmount;
        
        public bool IsWheelSpined;
        public int WinItemIndex;
        public List<DepositWheelItemData> DepositWheelItems;
    }
}
