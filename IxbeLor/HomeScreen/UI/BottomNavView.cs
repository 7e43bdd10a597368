/*
 * Owns the five bottom navigation buttons and the two red-dot badges. While the component is
 * enabled, button clicks are re-raised as C# events carrying a flag. For results and gifts the
 * flag is whether that tab's red dot is active; for the other tabs it is false. Tab animations
 * play on the button's animator together with the input blocker. The red-dot setters show or hide
 * a badge, set its counter, and log an alerted analytics event when it is shown.
 */
using System;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.HomeScreen.Extensions;
using IxbeLor.HomeScreen.Naviagtion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Analytics = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.HomeScreen.UI
{
    public class BottomNavView : MonoBehaviour
    {
        [SerializeField]
        private Button storeButton;

        [SerializeField] private Button resultsButton;
        [SerializeField] private Button homeButton;
        [SerializeField] private Button giftButton;
        [SerializeField] private Button profileButton;

        [SerializeField]
        private GameObject inputBlocker;

        [SerializeField]
        private GameObject resultsRedDot;

        [SerializeField] private TextMeshProUGUI resultsRedDotCounter;

        [SerializeField]
        private GameObject giftsRedDot;

        [SerializeField] private TextMeshProUGUI giftsRedDotCounter;

        /// <summary>
        /// Remembers the button of the most recent animation request and is overwritten on each
        /// call.
        /// </summary>
        private Button _tabButton;

        /// <summary>
        /// Each event starts with an empty handler, so the click methods below can Invoke it with
        /// no listeners.
        /// </summary>
        public event Action<bool> StoreClicked = _ => { };
        public event Action<bool> ResultsClicked = _ => { };
        public event Action<bool> HomeClicked = _ => { };
        public event Action<bool> GiftClicked = _ => { };
        public event Action<bool> ProfileClicked = _ => { };

        /// <summary>
        /// Button listeners are added on enable and removed on disable with the same methods, so
        /// each click is reported once per enabled period.
        /// </summary>
        private void OnEnable()
        {
            SubscribeToUiEvents();
        }

        private void OnDisable()
        {
            UnsubscribeFromUiEvents();
        }

        private void SubscribeToUiEvents()
        {
            storeButton.onClick.AddListener(OnStoreClicked);
            resultsButton.onClick.AddListener(OnResultsClicked);
            homeButton.onClick.AddListener(OnHomeClicked);
            giftButton.onClick.AddListener(OnGiftClicked);
            profileButton.onClick.AddListener(OnProfileClicked);
        }

        private void UnsubscribeFromUiEvents()
        {
            storeButton.onClick.RemoveListener(OnStoreClicked);
            resultsButton.onClick.RemoveListener(OnResultsClicked);
            homeButton.onClick.RemoveListener(OnHomeClicked);
            giftButton.onClick.RemoveListener(OnGiftClicked);
            profileButton.onClick.RemoveListener(OnProfileClicked);
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, and the caller cannot
        /// wait for the animation to end.
        /// </summary>
        public virtual async void ShowOpenTabAnimation(HomeScreenTab homeScreenTab)
        {
            _tabButton = GetTabButton(homeScreenTab);
            await _tabButton.animator.ShowOpenTabAnimation(inputBlocker, 100);
        }

        public virtual async void ShowHideTabAnimation(HomeScreenTab homeScreenTab)
        {
            _tabButton = GetTabButton(homeScreenTab);
            await _tabButton.animator.ShowHideTabAnimation(inputBlocker, 100);
        }

        /// <summary>
        /// Zero or a negative amount only hides the dot and leaves the counter text as it was. Any
        /// positive amount logs the alerted event again on every call; for example, calling with 3
        /// twice logs two events and shows 3.
        /// </summary>
        public void SetResultsRedDot(int amount)
        {
            if (amount <= 0)
            {
                resultsRedDot.SetActive(false);
                return;
            }

            MonoSingleton<Analytics>.Instance.LogEvent(AnalyticsEventType.alerted,
                AnalyticsItemBlockType.bottom_nav, null, AnalyticsItemType.results);

            resultsRedDotCounter.text = amount.ToString();
            resultsRedDot.SetActive(true);
        }

        /// <summary>
        /// Uses the same rule as the results dot: a positive count logs, shows the dot and writes
        /// the count, while zero or less hides it.
        /// </summary>
        public void SetGiftsRedDotCount(int bonusesCount)
        {
            if (bonusesCount > 0)
            {
                MonoSingleton<Analytics>.Instance.LogEvent(AnalyticsEventType.alerted,
                    AnalyticsItemBlockType.bottom_nav,null, AnalyticsItemType.gifts);
                
                giftsRedDot.SetActive(true);
                giftsRedDotCounter.text = bonusesCount.ToString();
                return;
            }

            giftsRedDot.SetActive(false);
        }

        private void OnStoreClicked()
        {
            StoreClicked.Invoke(false);
        }

        /// <summary>
        /// activeSelf is the dot's own active flag as last set by SetResultsRedDot, so after a
        /// count of 0 this reports false.
        /// </summary>
        private void OnResultsClicked()
        {
            ResultsClicked.Invoke(resultsRedDot.activeSelf);
        }

        private void OnHomeClicked()
        {
            HomeClicked.Invoke(false);
        }

        private void OnGiftClicked()
        {
            GiftClicked.Invoke(giftsRedDot.activeSelf);
        }

        private void OnProfileClicked()
        {
            ProfileClicked.Invoke(false);
        }

        /// <summary>
        /// Maps a tab to its serialized button. Any HomeScreenTab value without a case here throws
        /// ArgumentException.
        /// </summary>
        private Button GetTabButton(HomeScreenTab homeScreenTab)
        {
            switch (homeScreenTab)
            {
                case HomeScreenTab.Store:
                    return storeButton;

                case HomeScreenTab.Results:
                    return resultsButton;

                case HomeScreenTab.Home:
                    return homeButton;

                case HomeScreenTab.Gift:
                    return giftButton;

                case HomeScreenTab.Profile:
                    return profileButton;

                default:
                    throw new ArgumentException("Trying to get unknown homeScreenTab");
            }
        }
    }
}
