using System;
using System.Threading.Tasks;
using IxbeLor.BonusGift.Communication;
using IxbeLor.BonusGift.Data;
using IxbeLor.BonusGift.Managers;
using IxbeLor.BonusGift.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Popups;
using IxbeLor.CurrenciesContainers.Controllers;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Controllers;
using IxbeLor.UserWallet.Managers;
using IxbeLor.UserWallet.Views;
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
