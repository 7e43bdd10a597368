/*
 * Shows the home tab's tournament list as a recycled vertical scroll list, acting as its data
 * source and binding each visible item controller to a view model in Intent.TournamentModels.
 * Scroll changes start unlock animations on fully visible items, and challenge-manager events
 * refresh item headers. Public notify methods change the shared view models first and then raise
 * private events that only currently bound controllers listen to. Initialize must set the item
 * count before ReloadData, and subscriptions made in SubscribeToUiEvents are undone one for one in
 * UnsubscribeFromUiEvents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI.DynamicVerticalScrollRect;
using IxbeLor.Challenges.Managers;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.HomeScreen.Home.UI;

namespace IxbeLor.HomeScreen.Home.Views
{
    /// <summary>
    /// Implements IDynamicScrollRectDataSource, so the scroll rect asks this view for item count,
    /// heights and types, and calls back when an item is shown, reset or destroyed.
    /// </summary>
    public class HomeTabView : HomeScreenTabNavView<HomeViewIntent>, IDynamicScrollRectDataSource
    {
        [SerializeField] private HomeTabFloatingsContainer homeTabTopBar;
        [SerializeField] private DynamicVerticalScrollRect dynamicVerticalScrollRect;
        
        #region Events

        /// <summary>
        /// Every event starts with an empty handler, so Invoke can be called without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event Action OnScrollBegin = () => { };
        public event Action OnScrollEnd = () => { };
        public event Action OnPotentialDrag = () => { };
        public event Action<int, DateTime> TrophyFloatingLockedStateClicked = (_, _) => { };
        public event Action<DateTime, bool> TrophyFloatingActiveStateClicked = (_, _) => { };
        public event Action<DateTime, bool> TrophyFloatingInactiveStateClicked = (_, _) => { };
        public event Action<bool, bool> TrophyFloatingTimerEnded = (_, _) => { };
        private event Action<TournamentItemViewModel> NotifyJoined = (vm) => { };
        private event Action<DateTime> NotifyTRActivated = (endDate) => { };

        #endregion

        /// <summary>
        /// Delay between starting two bounce animations; with four visible items the last one
        /// starts 900 ms after the first.
        /// </summary>
        private const int TimeBetweenEachBounceAnimationMS = 300;
        /// <summary>
        /// Every row uses this one height, whatever its index or content.
        /// </summary>
        private const float TournamentItemHeight = 363.6701f;
        /// <summary>
        /// Row count reported to the scroll rect; it is set in Initialize and ResetState and does
        /// not follow later changes to the model list.
        /// </summary>
        private int _itemsCount;

        private HashSet<string> _lastDynamicChallengeTournamentIds = new();

        /// <summary>
        /// Shortcut to the inner ScrollRect; its velocity, viewport and enabled flag drive the
        /// animation logic below.
        /// </summary>
        private ScrollRect TournamentsScrollRect => dynamicVerticalScrollRect.ScrollRect;

        #region Subscribe to UI Events

        /// <summary>
        /// Call base first, then attach the top bar, scroll and challenge-manager listeners;
        /// UnsubscribeFromUiEvents removes the same set.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            homeTabTopBar.SubscribeToEvents();

            // Fires on every scroll position change, which is what lets unlock animations start
            // once the list slows down.
            TournamentsScrollRect.onValueChanged.AddListener(OnScrollValueChanged);

            ChallengesManager.Instance.OnDynamicChallengesUpdated += OnDynamicChallengesUpdated;
            ChallengesManager.Instance.OnChallengeClaimed += OnChallengeClaimed;
        }

        /// <summary>
        /// Mirrors SubscribeToUiEvents exactly, so a second subscribe after this does not double
        /// the handlers.
        /// </summary>
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            homeTabTopBar.UnsubscribeFromEvents();

            TournamentsScrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);

            ChallengesManager.Instance.OnDynamicChallengesUpdated -= OnDynamicChallengesUpdated;
            ChallengesManager.Instance.OnChallengeClaimed -= OnChallengeClaimed;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Scrolls until the row at tournamentIndex is in view, then plays the tournament unlock
        /// animation on rows that are now fully visible.
        /// </summary>
        public async Task ScrollContentDown(int tournamentIndex)
        {
            await dynamicVerticalScrollRect.ScrollContentDownToElement(tournamentIndex, 4f);
            await ShowTournamentUnblockAnimation();
        }

        public void StopScroll()
        {
            dynamicVerticalScrollRect.ScrollRect.velocity = Vector2.zero;
        }

        /// <summary>
        /// Runs unlock animations only when scrolling is slow; the task is fire-and-forget, so
        /// calls from many scroll frames can overlap.
        /// </summary>
        private void OnScrollValueChanged(Vector2 position)
        {
            // Convert.ToInt32 rounds the float to the nearest integer, so a magnitude of 2.4
            // becomes 2 and passes, while 2.6 becomes 3 and is skipped.
            if (Convert.ToInt32(TournamentsScrollRect.velocity.magnitude) > 2)
                return;

            ShowUnblockAnimations().FireAndForget();
        }

        private async Task ShowUnblockAnimations()
        {
            await ShowVipUnblockAnimation();
        }

        /// <summary>
        /// Queues an unlock animation for each visible row whose model is pending and whose rect
        /// lies fully inside the viewport, then waits for all of them.
        /// </summary>
        private async Task ShowTournamentUnblockAnimation()
        {
            var tasksToDo = new List<Task>();

            foreach (var item in dynamicVerticalScrollRect.VisibleItems<TournamentItemController>())
            {
                if (item.DataIndex >= 0 && item.DataIndex < Intent.TournamentModels.Count)
                {
                    var model = Intent.TournamentModels[item.DataIndex];
                    // Rows only partly on screen keep their pending flag, so they animate later
                    // when scrolled fully into view.
                    if (model.PendingUnblock && item.RectTransform.IsFullyVisibleInsideParent(TournamentsScrollRect.viewport))
                    {
                        tasksToDo.Add(item.ShowUnblockAnimation());
                        // Clearing the flag as soon as the animation is queued stops later scroll
                        // events from queuing it again.
                        model.PendingUnblock = false;
                    }
                }
            }

            // Scrolling is turned off only while at least one animation runs, and turned back on
            // after all of them finish.
            if (tasksToDo.Count > 0)
            {
                TournamentsScrollRect.enabled = false;
                await Task.WhenAll(tasksToDo);
                TournamentsScrollRect.enabled = true;
            }
        }

        /// <summary>
        /// Same flow as ShowTournamentUnblockAnimation, but for the VIP pending flag and the VIP
        /// animation.
        /// </summary>
        private async Task ShowVipUnblockAnimation()
        {
            var tasksToDo = new List<Task>();

            foreach (var item in dynamicVerticalScrollRect.VisibleItems<TournamentItemController>())
            {
                if (item.DataIndex >= 0 && item.DataIndex < Intent.TournamentModels.Count)
                {
                    var model = Intent.TournamentModels[item.DataIndex];
                    if (model.PendingVipUnblock && item.RectTransform.IsFullyVisibleInsideParent(TournamentsScrollRect.viewport))
                    {
                        tasksToDo.Add(item.ShowVipUnblockAnimation());
                        model.PendingVipUnblock = false;
                    }
                }
            }

            if (tasksToDo.Count > 0)
            {
                TournamentsScrollRect.enabled = false;
                await Task.WhenAll(tasksToDo);
                TournamentsScrollRect.enabled = true;
            }
        }

        #endregion

        #region Dynamic Challenges

        /// <summary>
        /// Rebuilds the set of challenge tournament ids, then refreshes the header of every visible
        /// row: a challenge header if the manager maps the template id to a challenge, otherwise
        /// the model's special header loaded asynchronously.
        /// </summary>
        private void OnDynamicChallengesUpdated(List<DynamicChallengeData> dynamicChallenges, bool isNeedToUpdateUi = false)
        {
            var visibleControllers = dynamicVerticalScrollRect.VisibleItems<TournamentItemController>();
            var challengeTournamentIds = new HashSet<string>();
            foreach (var dynamicChallenge in dynamicChallenges)
            {
                if (dynamicChallenge.HeaderTournament != null)
                {
                    challengeTournamentIds.Add(dynamicChallenge.TournamentId);
                }
                _lastDynamicChallengeTournamentIds.Remove(dynamicChallenge.TournamentId);
            }
            _lastDynamicChallengeTournamentIds = challengeTournamentIds;

            // Only visible controllers are refreshed; off-screen rows get the right header when
            // OnUpdateDisplay binds them again.
            visibleControllers.ForEach((item) =>
            {
                if (item.DataIndex < 0 || item.DataIndex >= Intent.TournamentModels.Count)
                    return;

                if (ChallengesManager.Instance.IsChallengeTournament(
                    Intent.TournamentModels[item.DataIndex].TournamentTemplateId,
                    out var dynamicChallenge))
                {
                    item.SetChallengeHeaderImage(dynamicChallenge.HeaderTournament);
                }
                else
                {
                    var model = Intent.TournamentModels[item.DataIndex];
                    item.SetSpecialHeaderImageAsync(model.SpecialHeaderImageURL, model.DisplayTimer, model.EndDate).FireAndForget();
                }
            });
        }

        /// <summary>
        /// Plays the header show/hide animation on the visible row for the claimed template id; if
        /// that row is not on screen, nothing happens.
        /// </summary>
        private void OnChallengeClaimed(string tournamentTemplateId)
        {
            var visibleControllers = dynamicVerticalScrollRect.VisibleItems<TournamentItemController>();
            var controller = visibleControllers.Find(x => x.TournamentTemplateId == tournamentTemplateId);
            // Null when no model has this template id, and that null is passed to the animation.
            var headerImageUrl = Intent.TournamentModels.Find(x => x.TournamentTemplateId == tournamentTemplateId)?.SpecialHeaderImageURL;
            if (controller != null)
            {
                controller.ShowHideHeaderImageAnimation(headerImageUrl).FireAndForget();
            }
        }

        #endregion

        #region IHomeScreenTabView

        /// <summary>
        /// With the count set to zero, ReloadData empties the list; a normalized position of
        /// Vector2.up puts the scroll at the top.
        /// </summary>
        public override void ResetState()
        {
            _itemsCount = 0;
            homeTabTopBar.ResetState();
            dynamicVerticalScrollRect.DataSource = this;
            dynamicVerticalScrollRect.ReloadData();
            
            TournamentsScrollRect.normalizedPosition = Vector2.up;
        }

        /// <summary>
        /// Wires the top bar's trophy callbacks to the public events, takes the row count from the
        /// intent, with null giving 0, and rebuilds the list.
        /// </summary>
        public override void Initialize()
        {
            homeTabTopBar.Initialize(
                OnTrophyFloatingLockedStateClicked, 
                OnTrophyFloatingActiveStateClicked, 
                OnTrophyFloatingInactiveStateClicked, 
                OnTrophyFloatingTimerEnded);
            _itemsCount = Intent.TournamentModels?.Count ?? 0;
            
            dynamicVerticalScrollRect.DataSource = this;
            dynamicVerticalScrollRect.ReloadData();
            
            // Raised once after loading so listeners run their end-of-scroll handling for the
            // first layout without a drag.
            OnScrollEnd.Invoke();
        }

        /// <summary>
        /// These four forwarders pass top bar callbacks unchanged to the matching public events.
        /// </summary>
        private void OnTrophyFloatingLockedStateClicked(int lockedUntilLevel, DateTime endDate) => TrophyFloatingLockedStateClicked.Invoke(lockedUntilLevel, endDate);

        private void OnTrophyFloatingActiveStateClicked(DateTime endDate, bool isVip) => TrophyFloatingActiveStateClicked.Invoke(endDate, isVip);

        private void OnTrophyFloatingInactiveStateClicked(DateTime endDate, bool isVip) => TrophyFloatingInactiveStateClicked.Invoke(endDate, isVip);

        private void OnTrophyFloatingTimerEnded(bool isNeedToReveal, bool isVip) => TrophyFloatingTimerEnded.Invoke(isNeedToReveal, isVip);

        public void OnBeginDrag() => OnScrollBegin.Invoke();

        public void OnEndDrag() => OnScrollEnd.Invoke();

        public void OnInitializePotentialDrag() => OnPotentialDrag.Invoke();

        /// <summary>
        /// Sets the pending unlock flag on the model with this template id; the animation plays
        /// later, when that row is fully visible.
        /// </summary>
        public void NotifyPendingUnlock(string id, bool isPending)
        {
            var viewModel = Intent.TournamentModels.Find(vm => vm.TournamentTemplateId == id);
            viewModel.PendingUnblock = isPending;
        }

        /// <summary>
        /// Updates the joined tournament's model and then notifies bound rows so they can refresh
        /// their replay state.
        /// </summary>
        public void NotifyTournamentJoined(string id)
        {
            var viewModel = Intent.TournamentModels.Find(vm => vm.TournamentTemplateId == id);

            // Decrements only positive counts; for example 3 becomes 2, and 0 stays 0.
            if(viewModel != null && viewModel.AvailableLimitGames > 0)
                viewModel.AvailableLimitGames--;

            // The first join after replay becomes available unlocks the replay, and each later
            // join uses up one remaining entry; entry fees are then recomputed.
            if(viewModel?.Replay?.IsReplayAvailable == true)
            {
                if (viewModel.Replay.IsReplayUnlocked)
                    viewModel.Replay.RemainingEntries--;
                else
                    viewModel.Replay.IsReplayUnlocked = true;

                viewModel.RefreshEntryFees();
            }

            // Raised even when no model matched, so subscribers can receive null.
            NotifyJoined.Invoke(viewModel);
        }

        /// <summary>
        /// Every model gets the new booster end date, so rows bound later see it; rows already
        /// bound are told through the event.
        /// </summary>
        public void NotifyTrophyRoyaleActivated(DateTime endDate)
        {
            Intent.TournamentModels.ForEach(vm => vm.TRBoosterEndDate = endDate);
            NotifyTRActivated.Invoke(endDate);
        }

        /// <summary>
        /// Plays a bounce animation on each visible row in visible order, waiting
        /// TimeBetweenEachBounceAnimationMS after each one.
        /// </summary>
        public async Task ShowBounceAnimationsForVisibleTournaments(CancellationToken cancellationToken)
        {
            // Cancellation before the start throws, while cancellation inside the loop returns
            // quietly or throws from Task.Delay.
            cancellationToken.ThrowIfCancellationRequested();

            var tournamentsForBounce = new List<BounceTournamentItem>();
            var visibleRectTransformItems = dynamicVerticalScrollRect.VisibleItems<TournamentItemController>();
            for (int i = 0; i < visibleRectTransformItems.Count; i++) // order collection by position in InitialList
            {
                tournamentsForBounce.Add(new BounceTournamentItem(visibleRectTransformItems[i], i));
            }
            if (tournamentsForBounce.Count > 0 && tournamentsForBounce[0].PositionInInitialList != 0) // add previous tournament to animation
            {
                var tournamentToBeginBounce = tournamentsForBounce[0].PositionInInitialList - 1;
                tournamentsForBounce.Insert(0, new BounceTournamentItem(visibleRectTransformItems[tournamentToBeginBounce], tournamentToBeginBounce));
            }

            foreach (var bounceTournament in tournamentsForBounce)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                bounceTournament.ItemController.ShowBounceAnimation();
                // The delay also runs after the last row, so four rows take about 1200 ms in
                // total.
                await Task.Delay(TimeBetweenEachBounceAnimationMS, cancellationToken);
            }
        }

        #endregion

        /// <summary>
        /// Pairs a row controller with the index it was given when the bounce list was built.
        /// </summary>
        private class BounceTournamentItem
        {
            public TournamentItemController ItemController { get; private set; }
            public int PositionInInitialList { get; private set; }

            public BounceTournamentItem(TournamentItemController itemController, int positionInInitialList)
            {
                ItemController = itemController;
                PositionInInitialList = positionInInitialList;
            }
        }

        #region IDynamicScrollRectDataSource

        /// <summary>
        /// Reports the cached count, not the live model list count.
        /// </summary>
        public int GetCountOfItems() => _itemsCount;

        /// <summary>
        /// Called whenever a recycled controller is bound to the row at index: it rebinds the
        /// controller's event handlers and initializes it with that row's model.
        /// </summary>
        public void OnUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            var itemController = (TournamentItemController)item;
            var viewModel = Intent.TournamentModels[index];

            // Removing before adding keeps a recycled controller subscribed once; removing a
            // handler that is not attached does nothing.
            NotifyJoined -= itemController.SetReplayState;
            NotifyTRActivated -= itemController.InitTrophyRoyaleBooster;
            OnPotentialDrag -= itemController.OnPotentialDragRequested;

            NotifyJoined += itemController.SetReplayState;
            NotifyTRActivated += itemController.InitTrophyRoyaleBooster;
            OnPotentialDrag += itemController.OnPotentialDragRequested;

            // The challenge header is passed only for challenge tournaments; other rows get null.
            var isChallengeTournament = ChallengesManager.Instance.IsChallengeTournament(viewModel.TournamentTemplateId, out var dynamicChallenge);
            itemController.Init(viewModel, isChallengeTournament ? dynamicChallenge.HeaderTournament : null);
        }

        /// <summary>
        /// Unhooks the controller when its row stops being displayed, so notifications stop
        /// reaching rows it no longer shows.
        /// </summary>
        public void OnResetUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            var itemController = (TournamentItemController)item;
            NotifyJoined -= itemController.SetReplayState;
            NotifyTRActivated -= itemController.InitTrophyRoyaleBooster;
            OnPotentialDrag -= itemController.OnPotentialDragRequested;
        }

        /// <summary>
        /// Does the same unhooking as OnResetUpdateDisplay and also resets the controller before it
        /// is destroyed.
        /// </summary>
        public void OnDestroyItem(IDynamicScrollRectItem item)
        {
            var itemController = (TournamentItemController)item;
            NotifyJoined -= itemController.SetReplayState;
            NotifyTRActivated -= itemController.InitTrophyRoyaleBooster;
            OnPotentialDrag -= itemController.OnPotentialDragRequested;
            itemController.ResetItem();
        }

        /// <summary>
        /// Fixed height for every index; the list has a single row type, below.
        /// </summary>
        public float GetHeightForItem(int index)
        {
            return TournamentItemHeight;
        }

        public Type GetTypeForItem(int index)
        {
            return typeof(TournamentItemController);
        }

        #endregion
    }
}
