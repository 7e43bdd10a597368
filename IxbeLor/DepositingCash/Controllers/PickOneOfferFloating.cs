/*
 * Drives the floating pick-one offer icon. Show sets its background and, for an offer that has not
 * ended, a countdown that reloads the pick-one helper's data when it expires. A click plays a
 * sound, tracks the click and asks the helper to show the popup. A `_isPopupOpened` flag stops
 * repeated clicks from opening it twice. The flag is cleared when the popup call returns or after
 * a 3-second fallback, whichever comes first.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.HomeScreen.Home.UI;
using System;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace IxbeLor.DepositingCash.Controllers
{
    public class PickOneOfferFloating : BaseDynamicFloatingView<PickOneOfferData>
    {
        private bool _isPopupOpened;
        /// <summary>
        /// With isNeedToUpdateFloatingUi false this does nothing, and a past end date leaves the
        /// timer unset.
        /// </summary>
        public override void Show(PickOneOfferData pickOneOfferData, bool isNeedToUpdateFloatingUi = true)
        {
            if (isNeedToUpdateFloatingUi)
            {
                background.sprite = pickOneOfferData.AssetsData.FloatingBackground;
                if (pickOneOfferData.EndDate > DateTime.UtcNow)
                {
                    timerView.Init(pickOneOfferData.EndDate,
                        () => LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.UpdateData().FireAndForget()); 
                }
            }
        }

        protected override void OnRootClick()
        {
            // Clicks are ignored while a popup request is still in progress or the fallback has
            // not yet run out.
            if (_isPopupOpened)
            {
                return;
            }

            _isPopupOpened = true;
            OnRootClickTask().FireAndForget();
        }

        protected override async Task OnRootClickTask()
        {
            // This token cancels the 3-second fallback once the popup call has returned, so the
            // fallback does not reset the flag a second time.
            var cts = new CancellationTokenSource(); 
            PopupCheckCancel(cts.Token);
            
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            LazySingleton<DepositPackageManager>.Instance.TrackFloatingIconClickEvent("pick_one");
            await LazySingleton<DepositPackageManager>.Instance.PickOneDepositHelper.TryToShowPopup();
            cts.Cancel();
            _isPopupOpened = false;
        }
        
        /// <summary>
        /// Clears the click guard after 3000 ms even if TryToShowPopup is still pending. If it is
        /// cancelled first, it only logs.
        /// </summary>
        async void PopupCheckCancel(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(3000, cancellationToken);
                _isPopupOpened = false;
            }
            catch (OperationCanceledException)
            {
                Debug.Log("Operation cancelled by user");
            }
        }
    }
}
