/*
 * Shows a dynamic deposit pack icon from DynamicPackData. Its timer's expiry asks
 * DepositPackageManager's DynamicDepositHelper to refresh pack data. A click creates a deposit
 * session GUID, logs it with the pack's cash, bonus cash and virtual currency amounts, and plays
 * the popup sound. It then opens DynamicDepositPackPopupController with the same GUID and waits
 * for a PurchaseStatus. A Bought or DepositExpired result triggers another refresh through the
 * same helper.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Analytics = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class DynamicDepositFloatingView : BaseDynamicFloatingView<DynamicPackData>
    {
        /// <summary>
        /// Initialized with the pack Id on each Show, and subscribed and unsubscribed along with
        /// this view.
        /// </summary>
        [SerializeField] private AppLaunchFloatingNotificationView appLaunchNotification;
        
        private DynamicPackData _data;
        
        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            appLaunchNotification.SubscribeToEvents();
        }
        
        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            appLaunchNotification.UnsubscribeFromEvents();
        }
        
        /// <summary>
        /// Unlike the challenge view, this ignores isNeedToUpdateFloatingUi and has no completed
        /// state or red dot.
        /// </summary>
        public override void Show(DynamicPackData dynamicFloatingData, bool isNeedToUpdateFloatingUi = true)
        {
            _data = dynamicFloatingData;
            appLaunchNotification.Initialize(dynamicFloatingData.Id);
            background.sprite = _data.FloatingSprite;
            timerView.Init(_data.EndDate, ()=> {
                var helper = LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper;
                helper.UpdateData().FireAndForget();
            });
            gameObject.SetActive(true);
        }

        protected override void OnRootClick()
        {
            OnRootClickTask().FireAndForget();
        }

        protected override async Task OnRootClickTask()
        {
            // One GUID per click is shared by the analytics event and the popup intent, so events
            // from both can be tied to one deposit session.
            var guid = Guid.NewGuid().ToString();
            
            MonoSingleton<Analytics>.Instance.LogEvent(
                "clicked",
                "floating_icon",
                "home",
                "dynamic_pack",
                "deposit_package",
                null,
                null,
                $"{_data.CashAmount}",
                $"{_data.BonusCashAmount}",
                $"{_data.VirtualCurrencyAmount}",
                null,
                new StringBuilder()
                    .Append(Analytics.ToKvpFormat("deposit_id", guid))
                    .Append(Analytics.ToKvpFormat("VIP_Only", LazySingleton<UserManager>.Instance.UserData.IsVip))
                    .ToString());
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            var screenResult = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DynamicDepositPackPopupController, PurchaseStatus>(
                new DynamicDepositPopupControllerIntent()
                {
                    PackData = _data, 
                    NewBalanceAmount = LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    DepositSessionGuid = guid,
                    SourceForEvents = "home",
                });
            // Any other status, such as a closed popup, leaves pack data untouched. The refresh
            // runs without being awaited, so this task ends as soon as the popup returns.
            if(screenResult==PurchaseStatus.Bought ||
               screenResult==PurchaseStatus.DepositExpired)
                LazySingleton<DepositPackageManager>.Instance.DynamicDepositHelper.UpdateData().FireAndForget();
        }
    }
}
