/*
 * Holds the inputs a bonus gift popup controller receives: the gift type to show, a completion
 * source for reporting the outcome, and a callback to run on closing.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.BonusGift.Managers;
using IxbeLor.BonusGift.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.BonusGift.Controllers
{
    public class BonusGiftPopupControllerIntent
    {
        public TaskCompletionSource<bool> tcs;
        public BonusGiftType BonusGiftType;
        public Action OnClose;
    }
}
