/*
 * Shows or hides a badge image for one AppLaunchPopupType, following the floating-icon state held
 * by AppLaunchPopupOrderingManager. With uniqueIdRequired off, the view reads the state and
 * subscribes by itself in OnEnable and OnDisable. With it on, the owner supplies the id through
 * Initialize and calls SubscribeToEvents and UnsubscribeFromEvents, and only updates for that id
 * are applied.
 */
using IxbeLor.Core.Common;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    public class AppLaunchFloatingNotificationView : MonoBehaviour
    {
        [SerializeField] private RawImage notificationImage;
        [SerializeField] private AppLaunchPopupType notificationType;
        [SerializeField] private bool uniqueIdRequired;
        
        /// <summary>
        /// Keeps its initial value unless uniqueIdRequired is on and Initialize is called.
        /// </summary>
        private string _notificationId = string.Empty;
        
        private void OnEnable()
        {
            if (!uniqueIdRequired)
            {
                UpdateNotificationStatus(LazySingleton<AppLaunchPopupOrderingManager>.Instance.GetFloatingState(notificationType, _notificationId));
                LazySingleton<AppLaunchPopupOrderingManager>.Instance.FloatingIconNotificationStatusUpdated += OnNotificationStatusUpdated;
            }
        }
    
        private void OnDisable()
        {
            if (!uniqueIdRequired)
            {
                LazySingleton<AppLaunchPopupOrderingManager>.Instance.FloatingIconNotificationStatusUpdated -= OnNotificationStatusUpdated;
            }
        }
        
        public void Initialize(string uniqueId)
        {
            if (uniqueIdRequired)
            {
                _notificationId = uniqueId;
                // Reads the current state right away so the badge is correct before any update
                // event arrives.
                UpdateNotificationStatus(LazySingleton<AppLaunchPopupOrderingManager>.Instance.GetFloatingState(notificationType, _notificationId));
            }
        }

        public void SubscribeToEvents()
        {
            if (uniqueIdRequired)
            {
                LazySingleton<AppLaunchPopupOrderingManager>.Instance.FloatingIconNotificationStatusUpdated += OnNotificationStatusUpdated;
            }
        }
        
        public void UnsubscribeFromEvents()
        {
            if (uniqueIdRequired)
            {
                LazySingleton<AppLaunchPopupOrderingManager>.Instance.FloatingIconNotificationStatusUpdated -= OnNotificationStatusUpdated;
            }
        }
        
        private void OnNotificationStatusUpdated(AppLaunchPopupType updatedType, string id, bool isEnabled)
        {
            if (notificationType == updatedType)
            {
                // In id mode, updates for other instances of the same type are ignored; without
                // it, every update of the type applies.
                if (uniqueIdRequired && _notificationId != id)
                {
                    return;
                }

                UpdateNotificationStatus(isEnabled);
            }
        }

        private void UpdateNotificationStatus(bool isEnabled)
        {
            notificationImage.gameObject.SetActive(isEnabled);
        }
    }
}
