/*
 * Shows the buy-to-unlock floating icon on the home screen and opens the buy-to-unlock popup when
 * it is tapped. Show fills the background, the free-count badge, the collect button and the
 * countdown from a BuyToUnlockData. The red-dot notification view subscribes and unsubscribes
 * together with the base view's events. When the countdown ends, the deposit helper is asked to
 * reload its data.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.BuyToUnlockOffer.UI;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.BuyToUnlockOffer.UI
{
    public class BuyToUnlockFloating : BaseDynamicFloatingView<BuyToUnlockData>
    {
        [SerializeField] private GameObject dotParent;
        [SerializeField] private TextMeshProUGUI dotCounter;
        
        [SerializeField] private Image collectButton;
        [SerializeField] private AppLaunchFloatingNotificationView redDotNotificationView;

        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            
            redDotNotificationView.SubscribeToEvents();
        }

        public override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            
            redDotNotificationView.UnsubscribeFromEvents();
        }

        protected override void OnRootClick()
        {
            OnRootClickTask().FireAndForget();
        }

        public override void Show(BuyToUnlockData dynamicFloatingData, bool isNeedToUpdateFloatingUi = true)
        {
            // With false, the call leaves every visual as it was; nothing else happens.
            if (isNeedToUpdateFloatingUi)
            {
                background.sprite = dynamicFloatingData.AssetsData.FloatingBackground;

                int freeAvailableCount = dynamicFloatingData.FreeAvailableCount;
                // The badge and the collect button appear only when at least one free unlock is
                // left. For example, a count of 2 shows both, and 0 hides both.
                bool isFree = freeAvailableCount > 0;

                dotParent.gameObject.SetActive(isFree);
                // The counter text is written even when its parent is hidden, so it is already
                // current when the badge next appears.
                dotCounter.text = $"{freeAvailableCount}";

                redDotNotificationView.Initialize(dynamicFloatingData.Id);
                collectButton.gameObject.SetActive(isFree);

                // An offer whose end date has already passed gets no timer, so its expiry callback
                // never runs.
                if (dynamicFloatingData.EndDate > DateTime.UtcNow)
                {
                    timerView.Init(dynamicFloatingData.EndDate, () =>
                    {
                        LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.UpdateData().FireAndForget();
                    });
                }
            }
        }

        protected override async Task OnRootClickTask()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<DepositPackageManager>.Instance.TrackFloatingIconClickEvent("buy_to_unlock");
            // The popup request runs fire-and-forget, so the tap handler returns without waiting
            // for the popup.
            LazySingleton<DepositPackageManager>.Instance.BuyToUnlockDepositHelper.TryToShowPopup(false).FireAndForget();
        }
    }
}
