/*
 * Drives the home-screen floating icon for endless deposit packages. Show fills the icon from an
 * EndlessPacksData, sets a free-pack counter and collect button, and starts a countdown whose
 * expiry asks DepositPackageManager's endless helper to refresh its data. A click plays a sound,
 * reports the tap and asks the same helper to try showing the packages popup. The red-dot
 * notification view is subscribed and unsubscribed together with the base view's events.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.EndlessDepositPackages.Data;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.EndlessDepositPackages.UI
{
    public class EndlessDepositFloating : BaseDynamicFloatingView<EndlessPacksData>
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

        public override void Show(EndlessPacksData dynamicFloatingData, bool isNeedToUpdateFloatingUi = true)
        {
            // When the flag is false, the call leaves the icon exactly as it was.
            if (isNeedToUpdateFloatingUi)
            {
                redDotNotificationView.Initialize(dynamicFloatingData.Id);
                background.sprite = dynamicFloatingData.AssetsData.FloatingBackground;
                var freePacksCount = dynamicFloatingData.FreeAvailableCount;
                // The counter and the collect button follow one rule: both appear only when at
                // least one free pack is available. For example, 2 shows "2", and 0 hides both.
                var isNeedToShowCounter = freePacksCount > 0; 
                dotParent.gameObject.SetActive(isNeedToShowCounter);
                dotCounter.text = $"{freePacksCount}";
                collectButton.gameObject.SetActive(isNeedToShowCounter);

                // The timer starts only when the end date is still in the future. When it expires,
                // its callback refreshes the endless package data without awaiting it.
                if (dynamicFloatingData.EndDate > System.DateTime.UtcNow)
                {
                    timerView.Init(dynamicFloatingData.EndDate,
                        () => LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.UpdateData().FireAndForget(),
                        null);
                }
            }
        }

        protected override async Task OnRootClickTask()
        {
            MonoSingleton<Core.Sound.AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            LazySingleton<DepositPackageManager>.Instance.TrackFloatingIconClickEvent("endless");
            LazySingleton<DepositPackageManager>.Instance.EndlessDepositHelper.TryToShowPopup(false).FireAndForget();
        }
    }
}
