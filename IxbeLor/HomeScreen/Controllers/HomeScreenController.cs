/*
 * Runs the home screen: a scrolling row of Store, Results, Home, Gift and Profile tabs, a top bar
 * with currency and progression, popups opened from that bar, and a background poll for unclaimed
 * tournament results. After the view loads, CurrentTab comes from the intent and the view scrolls
 * to it. StartLoadingData then refreshes user data, preloads the other tabs, and shows the start
 * tab. Once that tab has initialized, the launch sequence runs and polling begins. All later tab
 * changes go through View.ScrollToTab, and the view's move-started and move-finished events close
 * the old tab and show the new one. CommandManager start and finish events toggle a flag that
 * blocks bottom-nav clicks and swiping while a command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.DailyBonus.Managers;
using IxbeLor.HomeScreen.Gifts.Controllers;
using IxbeLor.HomeScreen.Home.Controllers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Profile.Controllers;
using IxbeLor.HomeScreen.Results.Controllers;
using IxbeLor.HomeScreen.Store.Controllers;
using IxbeLor.HomeScreen.UI;
using IxbeLor.HomeScreen.Views;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.RateUs.Managers;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Managers;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Controllers
{
    public class HomeScreenController : NavViewController<HomeScreenView, HomeScreenControllerIntent, EmptyIntent>
    {
        /// <summary>
        /// Wait before each poll, in milliseconds: 10000 ms is 10 seconds, so the first update
        /// comes 10 s after polling starts.
        /// </summary>
        private const int PeriodOfUpdateUnclaimedTournamentResultsMilisec = 10000;
        /// <summary>
        /// Set at load and when a tab move finishes, not when it starts, so during a swipe it still
        /// holds the tab being left.
        /// </summary>
        public HomeScreenTab CurrentTab { get; private set; }
        /// <summary>
        /// Ensures the hide animation and CloseTab run once per move, even if move-started fires
        /// several times before move-finished clears it.
        /// </summary>
        private bool _moveToTabStarted;
        /// <summary>
        /// Cancelled on view unload. It is linked with the app-close token, so either one stops the
        /// polling loop.
        /// </summary>
        private CancellationTokenSource _tournamentResultsCTS = null;
        /// <summary>
        /// A single flag rather than a count: any finish event clears it, whichever command started
        /// last.
        /// </summary>
        private bool _isAnyCommandInProgress;
        /// <summary>
        /// The first move-finished after creation or logout skips ShowTab and only updates
        /// CurrentTab and the open animation.
        /// </summary>
        private bool _isFirstMoveToNewTab = true;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.VirtualCurrencyClicked += OnVirtualCurrencyClicked;
            View.CashClicked += OnCashClicked;
            View.MenuClicked += OnMenuClicked;
            View.ProgressClicked += OnProgressClicked;
            View.MoveToNewTabFinished += OnMoveToNewTabFinished;
            View.MoveToNewTabStarted += OnMoveToNewTabStarted;
            View.BottomNavClicked += OnBottomNavClicked;

            LazySingleton<CommandManager>.Instance.OnStartExecuteCommand += OnStartExecuteCommand;
            LazySingleton<CommandManager>.Instance.OnFinishExecuteCommand += OnFinishExecuteCommand;

            HomeTabEvents.OpenTabRequested += OnOpenTabRequested;
            UserWalletManager.OnUserWalletUpdated += OnUserWalletUpdated;
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated += OnUserProgressionUpdated;
            LazySingleton<DailyBonusManager>.Instance.OnDailyBonusStatusUpdated += OnRequestToCheckPendingDailyBonuses;
            GameServiceManager.OnLogout += OnLogout;
            LazySingleton<TournamentsManager>.Instance.OnUnclaimedTournamentResultsCountUpdated += OnUnclaimedTournamentResultsCountUpdated;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.VirtualCurrencyClicked -= OnVirtualCurrencyClicked;
            View.CashClicked -= OnCashClicked;
            View.MenuClicked -= OnMenuClicked;
            View.ProgressClicked -= OnProgressClicked;
            View.MoveToNewTabFinished -= OnMoveToNewTabFinished;
            View.MoveToNewTabStarted -= OnMoveToNewTabStarted;
            View.BottomNavClicked -= OnBottomNavClicked;

            LazySingleton<CommandManager>.Instance.OnStartExecuteCommand -= OnStartExecuteCommand;
            LazySingleton<CommandManager>.Instance.OnFinishExecuteCommand -= OnFinishExecuteCommand;

            HomeTabEvents.OpenTabRequested -= OnOpenTabRequested;
            UserWalletManager.OnUserWalletUpdated -= OnUserWalletUpdated;
            LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated -= OnUserProgressionUpdated;
            LazySingleton<DailyBonusManager>.Instance.OnDailyBonusStatusUpdated -= OnRequestToCheckPendingDailyBonuses;
            GameServiceManager.OnLogout -= OnLogout;
            LazySingleton<TournamentsManager>.Instance.OnUnclaimedTournamentResultsCountUpdated -= OnUnclaimedTournamentResultsCountUpdated;
        }

        protected override void OnViewLoadStarted()
        {
            View.Navigation.Init(GameServiceManager.Instance.AppCloseCT);
            base.OnViewLoadStarted();
            View.SetPanelState(true);
        }

        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();

            // LoadTabs skips this tab, and ShowStartupTab shows it with its own preload settings.
            CurrentTab = Intent.StartTab;

            View.ScrollToTab(CurrentTab);
            StartLoadingData();
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            // Closing every tab and cancelling the poll here stops both when the home screen
            // unloads.
            View.Navigation.CloseAll();
            View.SetPanelState(false);
            _tournamentResultsCTS?.Cancel();
        }

        protected virtual async Task StartAppLaunchSequence()
        {
            await LazySingleton<AppStartupManager>.Instance.ShowAppLaunchSequence(GameServiceManager.Instance.AppCloseCT, null);
        }

        /// <summary>
        /// Declared async void, so it returns at the first await and handles its own exceptions.
        /// Cancellation surfaces as OperationCanceledException from Task.Delay and is logged as
        /// info. Any other exception is logged as an error and ends the loop.
        /// </summary>
        protected virtual async void StartUpdateUnclaimedTournamentResults()
        {
            try
            {
                _tournamentResultsCTS = new CancellationTokenSource();

                var mainCancellationToken = CancellationTokenSource
                   .CreateLinkedTokenSource(_tournamentResultsCTS.Token, GameServiceManager.Instance.AppCloseCT).Token;

                while (true)
                {
                    // The delay comes before each check. When the user is inside a tournament,
                    // that round is skipped and the next check is 10 s later.
                    await Task.Delay(PeriodOfUpdateUnclaimedTournamentResultsMilisec, mainCancellationToken);
                    if (!LazySingleton<TournamentsManager>.Instance.IsUserInsideTournament)
                    {
                        await LazySingleton<TournamentsManager>.Instance.UpdateUnclaimedTournamentsResults();
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                Debug.Log(ex);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// The order matters: data is prepared first, then the other tabs are preloaded, then the
        /// start tab is shown. If PrepareInitialData throws, no tabs are loaded.
        /// </summary>
        private async void StartLoadingData()
        {
            await PrepareInitialData();
            LoadTabs();
            ShowStartupTab(CurrentTab);
        }

        /// <summary>
        /// Preloads each tab except the start tab with PreloadTabStatus(false, true). A new intent
        /// is built for every tab, so no intent object is shared between them.
        /// </summary>
        private void LoadTabs()
        {
            HomeScreenTabIntent GetDefaultTabIntent()
            {
                return new HomeScreenTabIntent
                {
                    PreloadTabStatus = new PreloadTabStatus(false, true)
                };
            }

            if (Intent.StartTab != HomeScreenTab.Store)
            {
                View.Navigation.ShowTab<StoreController>(GetDefaultTabIntent());
            }

            if (Intent.StartTab != HomeScreenTab.Results)
            {
                View.Navigation.ShowTab<ResultsController>(GetDefaultTabIntent());
            }

            if (Intent.StartTab != HomeScreenTab.Home)
            {
                View.Navigation.ShowTab<HomeTabController>(GetDefaultTabIntent());
            }

            if (Intent.StartTab != HomeScreenTab.Gift)
            {
                View.Navigation.ShowTab<GiftsTabController>(GetDefaultTabIntent());
            }

            if (Intent.StartTab != HomeScreenTab.Profile)
            {
                View.Navigation.ShowTab<ProfileController>(GetDefaultTabIntent());
            }
        }
        
        protected virtual async Task PrepareInitialData()
        {
            // Fills the top bar before any network call, passing true to the view setters.
            RestoreTopBarValues();

            // User info is awaited first. Wallet, progression and the rate-us check then run
            // concurrently, and WhenAll rethrows if any of them fails.
            await LazySingleton<UserManager>.Instance.UpdateUserInfo("home");
            await Task.WhenAll(LazySingleton<UserWalletManager>.Instance.UpdateUserWallet(false, "home"),
                LazySingleton<ProgressionManager>.Instance.UpdateUserProgression(false, "home"),
                LazySingleton<RateUsManager>.Instance.EarlyRateUsDataCheck());
        }

        #region Subscriptions

        private void OnVirtualCurrencyClicked()
        {
            // The token field is the virtual currency balance formatted as a string.
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "token_balance",
                GetEventScreenFromTab(CurrentTab), token: $"{LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.VirtualCurrency)}");

            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            PopupNavManager.Instance.ShowPopup<VirtualCurrencyInfoPopupController>(new VirtualCurrencyInfoPopupControllerIntent
            {
                OpenStoreAction = () => OnOpenTabRequested(HomeScreenTab.Store),
                SourceForEvents = GetEventScreenFromTab(CurrentTab),
            });
        }

        /// <summary>
        /// Logs the balance event, identifies the user, logs a deposit event, then scrolls to Store
        /// without a click sound.
        /// </summary>
        private void OnCashClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent( "clicked", "cash_balance",
                GetEventScreenFromTab(CurrentTab), realCash: $"{LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.Cash)}",
                bonusCash: $"{LazySingleton<UserWalletManager>.Instance.GetUserWallet(CurrencyType.BonusCash)}");
            MonoSingleton<Analytics>.Instance.IdentifyUserInsideApp();
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "deposit",
                GetEventScreenFromTab(CurrentTab), value1: "wallet_icon");
            OnOpenTabRequested(HomeScreenTab.Store);
        }

        private void OnMenuClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent( "clicked", "side_nav",
                GetEventScreenFromTab(CurrentTab));
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // The menu calls these back so help and settings analytics are logged with the current
            // tab as the screen.
            PopupNavManager.Instance.ShowPopup<HamburgerMenuPopupController>(new HamburgerMenuPopupControllerIntent
            {
                OnHelpClicked = HelpClicked,
                OnSettingsClicked = SettingsClicked
            });
        }

        private void OnProgressClicked()
        {
            // xp is the remaining amount, NextLevelXp minus CurrentXp. For example, 500 and 320
            // give "180".
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "xp_balance",
                GetEventScreenFromTab(CurrentTab), xp: $"{LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelXp - LazySingleton<ProgressionManager>.Instance.UserProgression.CurrentXp}");
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();

            PopupNavManager.Instance.ShowPopup<ProgressionMenuPopupController>(new ProgressionMenuPopupControllerIntent
            {
                Tooltip = ProgressionMenuPopupTooltip.NextLevelXp,
                RewardType = LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelReward?.RewardType ?? RewardType.Nothing,
                RewardAmount = LazySingleton<ProgressionManager>.Instance.UserProgression.NextLevelReward?.Amount ?? 0
            });
        }

        private void OnFinishExecuteCommand(CommandType commandType)
        {
            _isAnyCommandInProgress = false;

            // Swiping is re-enabled, mirroring the disable when a command starts.
            View.EnableScrollSwipe(true);
        }

        private void OnStartExecuteCommand(CommandType commandType)
        {
            _isAnyCommandInProgress = true;

            View.EnableScrollSwipe(false);
        }

        private void OnOpenTabRequested(HomeScreenTab homeScreenTab)
        {
            View.ScrollToTab(homeScreenTab);
        }

        private void OnBottomNavClicked(BottomNavHomeScreenTabClickData data)
        {
            // Clicks are dropped while a command runs, so no analytics event is logged for them
            // either.
            if (_isAnyCommandInProgress)
                return;

            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "bottom_nav",
                GetEventScreenFromTab(CurrentTab), value1: GetEventScreenFromTab(data.HomeScreenTab),
                misc: Analytics.ToKvpFormat("alerted", data.IsRedDotActive ? "on" : "off"));

            OnOpenTabRequested(data.HomeScreenTab);
        }

        private void OnMoveToNewTabFinished(int index)
        {
            _moveToTabStarted = false;

            // The view's page index is cast straight to the enum, so page order must match the
            // HomeScreenTab values.
            var openedTab = (HomeScreenTab)index;

            CurrentTab = openedTab;
            View.ShowOpenTabAnimation(openedTab);

            if (_isFirstMoveToNewTab)
            {
                _isFirstMoveToNewTab = false;
            }
            else
            {
                // The new tab is shown only after the scroll completes, because the old one was
                // closed when the move started.
                ShowTab(openedTab);
            }
        }
        
        private void OnMoveToNewTabStarted(int index)
        {
            // This is invoked on every move-started event, before the same-tab check.
            HomeTabController.PotentialDragRequestedExternally.Invoke();

            var openedTab = (HomeScreenTab)index;

            // Compared with CurrentTab, which is still the old tab during a move. A move back to
            // the same tab returns early, with no close and no sound.
            if (CurrentTab == openedTab)
            {
                Debug.LogWarning($"trying to open the same homeScreenTab after swipe {openedTab}");
                return;
            }

            if (!_moveToTabStarted)
            {
                _moveToTabStarted = true;

                View.ShowHideTabAnimation(CurrentTab);
                CloseTab(CurrentTab);
            }

            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
        }
        
        private void ShowStartupTab(HomeScreenTab homeScreenTab)
        {
            // Unlike swipe-opened tabs, the startup tab gets PreloadTabStatus(true, true) and a
            // startup callback. That callback starts the launch sequence without awaiting it.
            var intent = new HomeScreenTabIntent
            {
                PreloadTabStatus = new PreloadTabStatus(true, true),
                OnPostInitializeOnStartup = () => OnStartupTabPostInitialize(homeScreenTab).FireAndForget("no name")
            };

            ShowTabByType(homeScreenTab, intent);
        }

        /// <summary>
        /// OnTabLoad fires first, then the launch sequence is awaited. Polling starts only if that
        /// sequence completes without throwing.
        /// </summary>
        private async Task OnStartupTabPostInitialize(HomeScreenTab homeScreenTab)
        {
            Intent.OnTabLoad?.Invoke(homeScreenTab);
            await StartAppLaunchSequence();

            StartUpdateUnclaimedTournamentResults();
        }

        private void ShowTab(HomeScreenTab homeScreenTab)
        {
            // Tabs opened by swiping get only an OnPostInitialize that reports OnTabLoad, with no
            // PreloadTabStatus set.
            var intent = new HomeScreenTabIntent
            {
                OnPostInitialize = () => Intent.OnTabLoad?.Invoke(homeScreenTab)
            };
            ShowTabByType(homeScreenTab, intent);
        }

        private void ShowTabByType(HomeScreenTab homeScreenTab, HomeScreenTabIntent tabIntent)
        {
            switch (homeScreenTab)
            {
                // A value with no case returns without showing anything. CloseTab below behaves
                // the same way.
                default:
                    return;
                case HomeScreenTab.Store:
                    View.Navigation.ShowTab<StoreController>(tabIntent);
                    break;
                case HomeScreenTab.Results:
                    View.Navigation.ShowTab<ResultsController>(tabIntent);
                    break;
                case HomeScreenTab.Home:
                    View.Navigation.ShowTab<HomeTabController>(tabIntent);
                    break;
                case HomeScreenTab.Gift:
                    View.Navigation.ShowTab<GiftsTabController>(tabIntent);
                    break;
                case HomeScreenTab.Profile:
                    View.Navigation.ShowTab<ProfileController>(tabIntent);
                    break;
            }
        }

        private void CloseTab(HomeScreenTab homeScreenTab)
        {
            switch (homeScreenTab)
            {
                default:
                    return;
                case HomeScreenTab.Store:
                    View.Navigation.CloseTab<StoreController>();
                    break;
                case HomeScreenTab.Results:
                    View.Navigation.CloseTab<ResultsController>();
                    break;
                case HomeScreenTab.Home:
                    View.Navigation.CloseTab<HomeTabController>();
                    break;
                case HomeScreenTab.Gift:
                    View.Navigation.CloseTab<GiftsTabController>();
                    break;
                case HomeScreenTab.Profile:
                    View.Navigation.CloseTab<ProfileController>();
                    break;
            }
        }

        private void OnUserWalletUpdated()
        {
            View.SetCurrencyAmount(false);
        }

        /// <summary>
        /// All arguments are ignored, and the progression display is refreshed with false, as on
        /// wallet updates.
        /// </summary>
        private void OnUserProgressionUpdated(bool valueChanged, bool levelUp, UserProgressionResponse.UserProgression userProgression, bool isUserProgressionWasCached)
        {
            View.SetProgression(false);
        }

        protected void RestoreTopBarValues()
        {
            View.SetCurrencyAmount(true);
            View.SetProgression(true);
        }

        private void OnRequestToCheckPendingDailyBonuses(int bonusesCount)
        {
            View.SetGiftsRedDotCount(bonusesCount);
        }

        private void OnLogout()
        {
            _isFirstMoveToNewTab = true;
        }

        private void OnUnclaimedTournamentResultsCountUpdated(List<string> unclaimedTournamentResultsIds, bool isNeedToShowModal)
        {
            // The results red dot always reflects the full unclaimed count, whether or not a modal
            // is wanted.
            View.SetResultsRedDot(unclaimedTournamentResultsIds.Count);

            if (!isNeedToShowModal)
            {
                // Without a modal request, the stored ids are replaced, so later updates compare
                // only against this list.
                LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds = unclaimedTournamentResultsIds;
                return;
            }
                
            // Ids not yet stored count as new. For example, stored {a, b} and incoming {b, c} give
            // {c}.
            var newUnclaimedTournamentResultsIds = unclaimedTournamentResultsIds.Except(LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds).ToList();

            if (newUnclaimedTournamentResultsIds.Count > 0 && CurrentTab != HomeScreenTab.Results)
            {
                if (PopupNavManager.Instance.IsAnyPopupVisibleOnScreen() ||
                    CurrencyAnimationNavManager.Instance.IsAnyAnimationsVisibleOnScreen() ||
                    IsGameplayVisibleOnScreen())
                {
                    // Returning here skips saving the list, so the same ids stay new and can
                    // trigger the modal on a later update.
                    return;
                }

                PopupNavManager.Instance.ShowPopup<InAppModalResultsPopupController>();
            }

            // Reached when the modal was shown, no ids were new, or the Results tab is open. In
            // each case the list becomes the new baseline.
            LazySingleton<Preferences>.Instance.UnclaimedTournamentResultsIds = unclaimedTournamentResultsIds;
        }

        private void HelpClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "help",
                GetEventScreenFromTab(CurrentTab));
        }

        private void SettingsClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "settings",
                GetEventScreenFromTab(CurrentTab));
        }

        /// <summary>
        /// Always false here; subclasses can override it to hold back the results modal during
        /// gameplay.
        /// </summary>
        protected virtual bool IsGameplayVisibleOnScreen()
        {
            return false;
        }
        
        /// <summary>
        /// Maps a tab to its analytics screen name. Any value without a case throws
        /// ArgumentException, including CurrentTab passed in from the click handlers.
        /// </summary>
        private string GetEventScreenFromTab(HomeScreenTab homeScreenTab)
        {
            switch (homeScreenTab)
            {
                case HomeScreenTab.Store:
                    return "store";
                case HomeScreenTab.Results:
                    return "results";
                case HomeScreenTab.Home:
                    return "home";
                case HomeScreenTab.Gift:
                    return "gift";
                case HomeScreenTab.Profile:
                    return "profile";
                default:
                    throw new ArgumentException("No such homeScreenTab homeScreenTab");
            }
        }

        #endregion
    }
}
