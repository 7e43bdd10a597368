/*
 * Sits between the bottom navigation view and the rest of the home screen. Each tab click raised
 * by the view comes with whether that tab's red dot was showing. It is turned into one
 * BottomNavHomeScreenTabClickData tagged with its HomeScreenTab and re-raised through
 * OnBottomNavTabClicked. Animation and red-dot calls go the other way and are forwarded straight
 * to the view.
 */
using System;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.HomeScreen.Naviagtion;
using UnityEngine;
using UnityEngine.UI;
using Analytics = IxbeLor.Core.Analytics.Analytics;

namespace IxbeLor.HomeScreen.UI
{
    [RequireComponent(typeof(ToggleGroup))]
    public class BottomNavController : MonoBehaviour
    {
        [SerializeField] protected BottomNavView view;

        /// <summary>
        /// Starts with an empty handler, so Invoke runs without a null check when nothing outside
        /// has subscribed.
        /// </summary>
        public event Action<BottomNavHomeScreenTabClickData> OnBottomNavTabClicked = _ => { };

        /// <summary>
        /// Handlers are attached here and removed in OnDisable with the same method groups, so
        /// disabling and re-enabling the component does not attach them twice.
        /// </summary>
        private void OnEnable()
        {
            view.StoreClicked += OnStoreClicked;
            view.ResultsClicked += OnResultsClicked;
            view.HomeClicked += OnHomeClicked;
            view.GiftClicked += OnGiftClicked;
            view.ProfileClicked += OnProfileClicked;
        }

        private void OnDisable()
        {
            view.StoreClicked -= OnStoreClicked;
            view.ResultsClicked -= OnResultsClicked;
            view.HomeClicked -= OnHomeClicked;
            view.GiftClicked -= OnGiftClicked;
            view.ProfileClicked -= OnProfileClicked;
        }

        /// <summary>
        /// Passes the tab through unchanged; the view throws for a tab it has no button for.
        /// </summary>
        public void ShowOpenTabAnimation(HomeScreenTab homeScreenTab)
        {
            view.ShowOpenTabAnimation(homeScreenTab);
        }

        public void ShowHideTabAnimation(HomeScreenTab homeScreenTab)
        {
            view.ShowHideTabAnimation(homeScreenTab);
        }
        
        /// <summary>
        /// Each click handler maps one view event to a fixed tab. The red-dot flag is passed
        /// through exactly as the view reported it.
        /// </summary>
        private void OnStoreClicked(bool isRedDotActive)
        {
            OnBottomNavTabClicked.Invoke(new BottomNavHomeScreenTabClickData(HomeScreenTab.Store, isRedDotActive));
        }

        private void OnResultsClicked(bool isRedDotActive)
        {
            OnBottomNavTabClicked.Invoke(new BottomNavHomeScreenTabClickData(HomeScreenTab.Results, isRedDotActive));
        }

        private void OnHomeClicked(bool isRedDotActive)
        {
            OnBottomNavTabClicked.Invoke((new BottomNavHomeScreenTabClickData(HomeScreenTab.Home, isRedDotActive)));
        
        }

        private void OnGiftClicked(bool isRedDotActive)
        {
            OnBottomNavTabClicked.Invoke(new BottomNavHomeScreenTabClickData(HomeScreenTab.Gift, isRedDotActive));
        }

        private void OnProfileClicked(bool isRedDotActive)
        {
            OnBottomNavTabClicked.Invoke(new BottomNavHomeScreenTabClickData(HomeScreenTab.Profile, isRedDotActive));
        }

        /// <summary>
        /// The count goes to the view unchanged, and the view hides the dot for zero or less.
        /// </summary>
        public void SetResultsRedDot(int amount)
        {
            view.SetResultsRedDot(amount);
        }

        public void SetGiftsRedDotCount(int bonusesCount)
        {
            view.SetGiftsRedDotCount(bonusesCount);
        }
    }
}
