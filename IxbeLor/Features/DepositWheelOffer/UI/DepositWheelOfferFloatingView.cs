/*
 * Floating home-screen icon for the deposit wheel offer. Show sets the notification badge to the
 * deposit id and starts the countdown timer with the caller's end callback, then activates the
 * object. Enabling subscribes the root button and badge; disabling unsubscribes them. A click
 * plays a sound, tracks a "deposit_wheel" event and asks the deposit wheel helper to show the
 * popup.
 */
using UnityEngine;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.Features.DepositWheelOffer.Data;
using IxbeLor.HomeScreen.Home.UI;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;

namespace IxbeLor.Features.DepositWheelOffer.UI
{
    public class DepositWheelOfferFloatingView : BaseFloatingView
    {
        [SerializeField] private AppLaunchFloatingNotificationView appLaunchNotification;

        private void OnEnable()
        {
            SubscribeToEvents();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnsubscribeFromEvents();
        }

        public override void SubscribeToEvents()
        {
            rootButton.onClick.AddListener(OnRootClick);
            appLaunchNotification.SubscribeToEvents();
        }

        public override void UnsubscribeFromEvents()
        {
            rootButton.onClick.RemoveListener(OnRootClick);
            appLaunchNotification.UnsubscribeFromEvents();
        }

        /// <summary>
        /// The badge and timer are set before activation, so OnEnable subscribes a configured view.
        /// If the object is already active, OnEnable does not run again.
        /// </summary>
        public void Show(DepositWheelOfferData offerData, System.Action timerEnded)
        {
            appLaunchNotification.Initialize(offerData.DepositId);
            timerView.Init(offerData.EndAt, timerEnded);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The popup request is started unawaited with false, so the click handler returns right
        /// away.
        /// </summary>
        protected override void OnRootClick()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            
            LazySingleton<DepositPackageManager>.Instance.TrackFloatingIconClickEvent("deposit_wheel");

            LazySingleton<DepositPackageManager>.Instance.DepositWheelHelper.TryToShowPopup(false).FireAndForget();
        }
    }
}
