/*
 * Shows or hides a bonus stamp icon based on two things: the active stamps status and the
 * onboarding state, each read from its manager singleton. On enable it draws the current state
 * once and then listens to both managers, since a change in either can flip visibility; on disable
 * it removes both handlers.
 */
using IxbeLor.Core.Common;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Managers;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Stamps.UI
{
    public class BonusStampIcon : MonoBehaviour
    {
        [SerializeField] private Image iconImage;

        private void OnEnable()
        {
            // The icon is drawn before subscribing because the events only report later changes.
            UpdateActiveStampIcon(LazySingleton<StampsManager>.Instance.ActiveStampsData);
            LazySingleton<StampsManager>.Instance.ActiveStampsUpdated += OnActiveStampsUpdated;
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated += OnOnboardingDataUpdated;
        }
        
        private void OnDisable()
        {
            LazySingleton<StampsManager>.Instance.ActiveStampsUpdated -= OnActiveStampsUpdated;
            LazySingleton<UserOnboardingManager>.Instance.OnboardingDataUpdated -= OnOnboardingDataUpdated;
        }

        private void UpdateActiveStampIcon(ActiveUserStampsData data)
        {
            // The icon is visible only when data is non-null, its status lies strictly between
            // Created and Revealed in enum order, and onboarding is completed; a null data fails
            // the property pattern and hides the icon.
            iconImage.gameObject.SetActive(data is { Status: > StampMetagameStatus.Created and < StampMetagameStatus.Revealed } && LazySingleton<UserOnboardingManager>.Instance.IsOnboardingCompleted);
        }

        private void OnOnboardingDataUpdated(BaseOnboardingData data)
        {
            UpdateActiveStampIcon(LazySingleton<StampsManager>.Instance.ActiveStampsData);
        }

        private void OnActiveStampsUpdated(ActiveUserStampsData data)
        {
            UpdateActiveStampIcon(data);
        }
    }
}
