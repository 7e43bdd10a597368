/*
 * Shows or hides the VIP icon image to match the user's VIP flag and plays an unlock animation
 * when VIP status turns on. Enabling reads the current user data and subscribes to two static
 * events, and disabling unsubscribes from both. User-info updates only sync the image. Only the
 * VIP-activated event compares the old flag with the new one, so the animation plays only on a
 * not-VIP to VIP change.
 */
using IxbeLor.Core.Common;
using IxbeLor.User.Communication;
using IxbeLor.User.Managers;
using IxbeLor.VIP.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.UI
{
    public class VipFloatingIconView : MonoBehaviour
    {
        private const string UnlockingVipIconAnimationName = "UnlockingVipIcon";

        [SerializeField] private Image vipImage;
        [SerializeField] private Animation vipAnimation;

        private bool _isVip;
        
        private void OnEnable()
        {
            // Syncing before subscribing makes the icon correct straight away, even if neither
            // event fires while the component is enabled.
            UpdateVipStatus(LazySingleton<UserManager>.Instance.UserData);
            UserManager.OnUserInfoUpdated += OnUserInfoUpdated;
            VipManager.OnVipStatusActivated += OnVipStatusActivated;
        }

        private void OnDisable()
        {
            UserManager.OnUserInfoUpdated -= OnUserInfoUpdated;
            VipManager.OnVipStatusActivated -= OnVipStatusActivated;
        }

        private void OnUserInfoUpdated(UserCommonData userCommonData)
        {
            UpdateVipStatus(userCommonData);
        }

        private void UpdateVipStatus(UserCommonData userCommonData)
        {
            // Null user data or a null IsVip value counts as not VIP, because only an exact true
            // passes the comparison.
            var isVip = userCommonData?.IsVip == true;
            UpdateVipStatus(isVip);
        }

        private void UpdateVipStatus(bool isVip)
        {
            vipImage.enabled = isVip;
            _isVip = isVip;
        }

        private void OnVipStatusActivated(bool isVip)
        {
            // The previous flag has to be read before UpdateVipStatus overwrites _isVip. Otherwise
            // the false-to-true check below could never succeed. An event that reports true while
            // the icon already shows VIP does not replay the animation.
            var prevIsVipValue = _isVip;
            UpdateVipStatus(isVip);

            if (prevIsVipValue == false && _isVip)
            {
                PlayUnlockingAnimation();
            }
        }

        private void PlayUnlockingAnimation()
        {
            // The Animation reference is optional. Without it, activation still shows the image
            // but plays nothing.
            if (vipAnimation == null)
            {
                return;
            }
            
            vipAnimation.Play(UnlockingVipIconAnimationName);
        }
    }
}
