/*
 * Hosts the home screen's top bar, bottom navigation and swipeable tab scroller, relays their
 * events outward as its own, and passes outside commands down to them. OnEnable wires the relays
 * and OnDisable unwires them, so events arrive only while the object is active. Tabs map to
 * scroller positions by the enum's integer value. ResetState sets the bottom bar's red-dot
 * counters to zero.
 */
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.UI;
using System;
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.HomeScreen.Views
{
    public class HomeScreenView : NavView<EmptyIntent>
    {
        [SerializeField] private ScrollSwipeController scrollSwipeController;
        [SerializeField] private HomeScreenNavigation homeScreenTabsNavigation;
        [SerializeField] private BottomNavController bottomNavController;
        [SerializeField] private TopBarController topBarController;

        /// <summary>
        /// Each event starts as an empty delegate, so relaying it with no subscribers does not
        /// throw.
        /// </summary>
        public event Action<BottomNavHomeScreenTabClickData> BottomNavClicked = delegate {};
        /// <summary>
        /// Both swipe events carry the scroller's integer tab index, not a HomeScreenTab value.
        /// </summary>
        public event Action<int> MoveToNewTabFinished = delegate {};
        public event Action<int> MoveToNewTabStarted = delegate {};

        public event Action VirtualCurrencyClicked = delegate {};
        public event Action CashClicked = delegate {};
        public event Action MenuClicked = delegate {};
        public event Action ProgressClicked = delegate {};

        public HomeScreenNavigation Navigation => homeScreenTabsNavigation;

        /// <summary>
        /// Subscribing here rather than in SubscribeToUiEvents ties the relays to the GameObject's
        /// active state. Each += here needs a matching -= in OnDisable, or handlers pile up across
        /// enable cycles.
        /// </summary>
        private void OnEnable()
        {
            topBarController.VirtualCurrencyClicked += OnVirtualCurrencyClicked;
            topBarController.CashClicked += OnCashClicked;
            topBarController.MenuClicked += OnMenuClicked;
            topBarController.ProgressClicked += OnProgressClicked;
            bottomNavController.OnBottomNavTabClicked += OnOpenTabRequested;
            scrollSwipeController.MoveToTabStarted += OnMoveToNewTabStarted;
            scrollSwipeController.MoveToTabFinished += OnMoveToNewTabFinished;
        }

        private void OnDisable()
        {
            topBarController.VirtualCurrencyClicked -= OnVirtualCurrencyClicked;
            topBarController.CashClicked -= OnCashClicked;
            topBarController.MenuClicked -= OnMenuClicked;
            topBarController.ProgressClicked -= OnProgressClicked;
            bottomNavController.OnBottomNavTabClicked -= OnOpenTabRequested;
            scrollSwipeController.MoveToTabStarted -= OnMoveToNewTabStarted;
            scrollSwipeController.MoveToTabFinished -= OnMoveToNewTabFinished;
        }

        public override void ResetState()
        {
            base.ResetState();
            // Zero clears both badges, so a reused view does not show counts from its previous
            // use.
            SetResultsRedDot(0);
            SetGiftsRedDotCount(0);
        }

        public override void Initialize()
        {
            // This runs on each initialize: the swipe positions are set up first, and then the
            // scroll click blocker is switched off.
            scrollSwipeController.InitSwipePositions();
            scrollSwipeController.EnableScrollClickBlocker(false);
        }
        
        /// <summary>
        /// Shows or hides the top bar and bottom bar together by toggling their GameObjects, and
        /// leaves the scroller as it is.
        /// </summary>
        public void SetPanelState(bool setEnabled)
        {
            topBarController.gameObject.SetActive(setEnabled);
            bottomNavController.gameObject.SetActive(setEnabled);
        }

        public void ScrollToTab(HomeScreenTab homeScreenTab)
        {
            // Casts the enum to its integer, so the HomeScreenTab order must match the scroller's
            // page order; for example, a tab with value 2 scrolls to position 2.
            scrollSwipeController.SetPosition((int)homeScreenTab);
        }

        public void ShowOpenTabAnimation(HomeScreenTab homeScreenTab)
        {
            bottomNavController.ShowOpenTabAnimation(homeScreenTab);
        }

        public void ShowHideTabAnimation(HomeScreenTab homeScreenTab)
        {
            bottomNavController.ShowHideTabAnimation(homeScreenTab);
        }

        /// <summary>
        /// forceSet is passed unchanged to both the cash update and the virtual currency update.
        /// </summary>
        public void SetCurrencyAmount(bool forceSet)
        {
            topBarController.SetCashAmount(forceSet);
            topBarController.SetVirtualCurrencyAmount(forceSet);
        }

        public void SetProgression(bool forceSet)
        {
            topBarController.SetProgress(forceSet);
        }

        public void EnableScrollSwipe(bool value)
        {
            scrollSwipeController.EnableScrollSwipe(value);
        }

        private void OnVirtualCurrencyClicked()
        {
            VirtualCurrencyClicked.Invoke();
        }

        private void OnCashClicked()
        {
            CashClicked.Invoke();
        }

        private void OnMenuClicked()
        {
            MenuClicked.Invoke();
        }

        private void OnProgressClicked()
        {
            ProgressClicked.Invoke();
        }

        private void OnOpenTabRequested(BottomNavHomeScreenTabClickData data)
        {
            BottomNavClicked.Invoke(data);
        }

        private void OnMoveToNewTabStarted(int index)
        {
            MoveToNewTabStarted.Invoke(index);
        }
        
        private void OnMoveToNewTabFinished(int index)
        {
            MoveToNewTabFinished.Invoke(index);
        }

        public void SetResultsRedDot(int amount)
        {
            bottomNavController.SetResultsRedDot(amount);
        }

        public void SetGiftsRedDotCount(int bonusesCount)
        {
            bottomNavController.SetGiftsRedDotCount(bonusesCount);
        }

    }
}
