/*
 * Drives the VIP battle pass screen: it picks which progress snapshot to show, sizes the progress
 * bar, feeds a dynamic vertical scroll list and plays the open, fill, crown, collect, unlock and
 * progress-bar animations. The list holds one regular cell per pass progress entry, followed by a
 * single safe cell at index PassProgress.Count. When the intent carries update data, the view
 * first shows the previous progress, then the caller's animation methods move the bar and the
 * cells forward to the active progress. Button and cell clicks are turned into this view's own
 * events or into tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI.DynamicVerticalScrollRect;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.VIP.Controllers;
using IxbeLor.VIP.Data;
using IxbeLor.VIP.Managers;
using IxbeLor.VIP.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IxbeLor.VIP.Views
{
    /// <summary>
    /// Acts as its own scroll data source, so item count, height and type all come from
    /// _battlePassUserProgress; that field must be set before ReloadData is called.
    /// </summary>
    public class VipBattlePassView : NavView<VipBattlePassControllerIntent>, IDynamicScrollRectDataSource
    {
        /// <summary>
        /// Used when the pass is not activated, leaving room for the activate button beside the
        /// bar.
        /// </summary>
        private const float ShortProgressBarWidth = 495f;
        /// <summary>
        /// Used once the pass is activated and the activate button is hidden.
        /// </summary>
        private const float LongProgressBarWidth = 735f;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action OnCloseClicked = () => { };
        public event Action OnActionClicked = () => { };
        public event Action OnInfoClicked = () => { };
        public event Action OnTimerEnded = () => { };
        /// <summary>
        /// The int is the cell's DataIndex for a regular cell and null for the safe cell.
        /// </summary>
        public event Action<VipBattlePassItemType, int?> OnCollectClicked = (VipBattlePassItemType, _) => { };
        

        [Header("UI")] [SerializeField] private VipBattlePassTooltipsView tooltipsView;
        [SerializeField] private DynamicVerticalScrollRect scrollRect;
        [SerializeField] private VipBattlePassInfoView infoView;
        [SerializeField] private VipBattlePassProgressBar progressBar;
        [SerializeField] private GameObject parentProgressBar;
        [SerializeField] private GameObject parentActivateButton;
        [SerializeField] private TimerView timerView;
        [SerializeField] private RectTransform mockCrown;
        [SerializeField] private GameObject content;
        [SerializeField] private Button vipBattlePassProgressButton;
        [SerializeField] private Button infoButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button activateButton;
        [SerializeField] private Button vipPassButton;

        [Header("Config data")] [SerializeField] [Range(0.1f, 1.0f)]
        private float progressBarAnimationTime = 0.5f;
        [SerializeField] private Vector3 mockCrownStartScale = new Vector3(0.3042329f, 0.3042329f, 1f);
        [SerializeField] private AnimationCurve mockCrownMoveAnimationCurve;

        /// <summary>
        /// While true, newly configured cells are hidden and ShowItemsContent plays the staggered
        /// reveal instead of showing them at once.
        /// </summary>
        private bool _initialAnimation;
        /// <summary>
        /// Nullable so the designer's crown position and scale are captured on the first open only
        /// and reused as the animation target on later opens.
        /// </summary>
        private Vector3? _originalPositionMockCrown;
        private Vector3? _originalScaleMockCrown;
        private VipBattlePassUserProgressData _battlePassUserProgress;
        /// <summary>
        /// Indexes of cells already filled in the first animation pass; ConfigureItem uses it to
        /// restore their filled look when the scroll list rebinds them, and it is cleared before
        /// the second pass.
        /// </summary>
        private List<int> _tempItemFilledIndexes;
        

        private void OnDisable()
        {
            // Stops the countdown whenever the view is disabled, so no timer keeps running while
            // the view is hidden.
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            // Both the activate button and the VIP pass button raise the same action event.
            activateButton.onClick.AddListener(OnActionClick);
            vipPassButton.onClick.AddListener(OnActionClick);
            infoButton.onClick.AddListener(OnInfoClick);
            vipBattlePassProgressButton.onClick.AddListener(OnInfoClick);
            closeButton.onClick.AddListener(OnCloseClick);
        }

        public override void UnsubscribeFromUiEvents()
        {
            activateButton.onClick.RemoveListener(OnActionClick);
            vipPassButton.onClick.RemoveListener(OnActionClick);
            infoButton.onClick.RemoveListener(OnInfoClick);
            vipBattlePassProgressButton.onClick.RemoveListener(OnInfoClick);
            closeButton.onClick.RemoveListener(OnCloseClick);
        }

        /// <summary>
        /// Returns the view to its pre-open state, so the next Initialize and open animation begin
        /// with content hidden and the list at the top.
        /// </summary>
        public override void ResetState()
        {
            timerView.DisableTimerView();
            infoView.gameObject.SetActive(false);
            _initialAnimation = false;
            mockCrown.gameObject.SetActive(false);
            content.gameObject.SetActive(false);
            // Vector2.one.y is 1, the top of a Unity scroll rect's vertical range.
            scrollRect.SetVerticalNormalizedPosition(Vector2.one.y);
            _tempItemFilledIndexes = null;
        }

        public override void Initialize()
        {
            // With update data, the previous progress is shown first so the later animations can
            // move it to the active one; if no previous progress exists, the active progress is
            // used.
            _battlePassUserProgress = (Intent.UpdateData != null
                ? Intent.PrevBattlePassUserProgress
                : Intent.ActiveBattlePassUserProgress) ?? Intent.ActiveBattlePassUserProgress;

            // Must run after _battlePassUserProgress is set, since both the bar width and the
            // activate button depend on IsActivated.
            InitializeProgressBarSize();
            SetupProgress(_battlePassUserProgress);
            timerView.Init(Intent.EndAt, OnTimerEnded);
            // The data source is set before ReloadData so the reload queries this view for count,
            // heights and types.
            scrollRect.DataSource = this;
            scrollRect.ReloadData();
            // Not awaited: the crown flight and content reveal run while Initialize returns.
            ShowOpenAnimation().FireAndForget();
        }

        /// <summary>
        /// Plays in two passes: first the cells visible now, then, after scrolling to the current
        /// metagame, cells that became visible but were not filled in the first pass; finally the
        /// collect buttons of full metagames are animated. Does nothing unless both update data and
        /// previous progress exist.
        /// </summary>
        public async Task TryToAnimateItemsProgressAsync()
        {
            if (Intent.UpdateData == null || Intent.PrevBattlePassUserProgress == null)
            {
                return;
            }

            var currentMetagame = Intent.ActiveBattlePassUserProgress.GameNumber;
            var prevMetagame = Intent.PrevBattlePassUserProgress.GameNumber;

            // Metagames whose progress bar reached full in this update; the query is lazy and
            // re-evaluated on each Contains call.
            var fullGameNumbers = Intent.UpdateData.ProgressBarUpdateDataList
                .Where(data => data.IsFull)
                .Select(data => data.MetaGameNumber);

            // Metagames touched by the update other than the one the player was on before.
            var nextGameNumbers = Intent.UpdateData.ProgressBarUpdateDataList
                .Where(data => data.MetaGameNumber != prevMetagame)
                .Select(data => data.MetaGameNumber);

            var visibleItems = scrollRect.VisibleItems<VipBattlePassCell>()
                .Where(cell => nextGameNumbers.Contains(cell.DataIndex)).ToList();
            // Recorded so cells rebound during the scroll keep their fill instead of showing
            // empty.
            _tempItemFilledIndexes = visibleItems.Select(cell => cell.DataIndex).ToList();

            await AnimateItemsProgressAsync(visibleItems, fullGameNumbers);

            var scrollGameIndex = currentMetagame;
            // When the current metagame is the last regular cell, the scroll target is pushed two
            // indexes further; for example with 10 entries and current 9, the scroll goes to index
            // 11.
            if (currentMetagame == Intent.ActiveBattlePassUserProgress.PassProgress.Count - 1)
            {
                scrollGameIndex += 2;
            }

            await ScrollDownAsync(scrollGameIndex);
            visibleItems = scrollRect.VisibleItems<VipBattlePassCell>()
                .Where(cell => !_tempItemFilledIndexes.Contains(cell.DataIndex) && nextGameNumbers.Contains(cell.DataIndex)).ToList();
            // Cleared before the second pass, so cells rebound from now on no longer get the
            // instant fill from ConfigureFillAndCrownState.
            _tempItemFilledIndexes = null;
            
            await AnimateItemsProgressAsync(visibleItems, fullGameNumbers);
            
            // Only full metagames get the collect button animation, which depends on whether the
            // pass is activated.
            visibleItems = scrollRect.VisibleItems<VipBattlePassCell>().Where(cell => fullGameNumbers.Contains(cell.DataIndex)).ToList();
            await AnimateItemsCollectButtonsAsync(visibleItems);
        }

        /// <summary>
        /// Cells animate one after another; within a cell the fill and, for a full metagame, the
        /// crown run together. An empty or null list returns at once.
        /// </summary>
        private async Task AnimateItemsProgressAsync(List<VipBattlePassCell> visibleItems,
            IEnumerable<int> fullGameNumbers)
        {
            if (visibleItems.IsNullOrEmpty())
            {
                return;
            }

            foreach (var visibleItem in visibleItems)
            {
                var tasks = new List<Task>
                {
                    visibleItem.ShowFill(true, Intent.Ct)
                };

                if (fullGameNumbers.Contains(visibleItem.DataIndex))
                {
                    tasks.Add(visibleItem.ShowCrown(true, Intent.Ct));
                }

                await Task.WhenAll(tasks);
            }
        }

        private async Task AnimateItemsCollectButtonsAsync(List<VipBattlePassCell> visibleItems)
        {
            if (visibleItems.IsNullOrEmpty())
            {
                return;
            }

            // All collect button animations start together and the method finishes when the last
            // one does.
            await Task.WhenAll(visibleItems.Select(cell => cell.ShowCollectButtonAnimation(Intent.ActiveBattlePassUserProgress.IsActivated)).ToList());
        }

        /// <summary>
        /// Animates the bar from the previous to the active progress, then sets the final state
        /// from the active progress. Any exception is logged rather than passed to the caller.
        /// </summary>
        public async Task TryToAnimateProgressBarAsync()
        {
            try
            {
                if (Intent.UpdateData != null)
                {
                    await AnimateProgressBar(Intent.UpdateData);
                    SetupProgress(Intent.ActiveBattlePassUserProgress);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Updates the info view and the bar's metagame label and progress from the given snapshot;
        /// called with the previous snapshot at start and the active one after the bar animation.
        /// </summary>
        private void SetupProgress(VipBattlePassUserProgressData battlePassUserProgress)
        {
            infoView.Init(battlePassUserProgress, Intent.Ct);
            progressBar.SetMetaGameNumber(battlePassUserProgress.GameNumber, battlePassUserProgress.PassProgress.Count);
            progressBar.SetProgress(battlePassUserProgress);
        }

        /// <summary>
        /// If the intent gives a world position, a crown flies from that point to its layout
        /// position before the content is shown; without one, the content appears at once.
        /// </summary>
        private async Task ShowOpenAnimation()
        {
            _originalPositionMockCrown ??= mockCrown.transform.localPosition;
            _originalScaleMockCrown ??= mockCrown.transform.localScale;

            if (Intent.OpenPopupWorldPosition != null)
            {
                // Converts the world position into the crown's parent space, so it can be assigned
                // as localPosition.
                var mockCrownPosition = mockCrown.transform.parent.InverseTransformPoint(Intent.OpenPopupWorldPosition.Value);

                mockCrown.transform.localPosition = mockCrownPosition;
                mockCrown.transform.localScale = mockCrownStartScale;
                mockCrown.gameObject.SetActive(true);
                await TaskHelper.ProgressInTime(.25f, t =>
                {
                    // Each step lerps from the crown's current values, not from the start values,
                    // so each tick covers fraction t of the remaining gap and reaches the target
                    // at t = 1.
                    var lerpScale = Vector3.Lerp(mockCrown.transform.localScale, _originalScaleMockCrown.Value, t);
                    // The lerped position is scaled by the curve value, so curve values below 1
                    // pull the crown toward its parent's origin during the flight.
                    var lerpMoveValue = Vector3.Lerp(mockCrown.transform.localPosition, _originalPositionMockCrown.Value, t) *
                                     mockCrownMoveAnimationCurve.Evaluate(t);
                    mockCrown.transform.localScale = lerpScale;
                    mockCrown.transform.localPosition = lerpMoveValue;
                }, true, Intent.Ct);
                // The crown only covers the transition; it is hidden before the real content is
                // shown.
                mockCrown.gameObject.SetActive(false);
            }

            content.gameObject.SetActive(true);
        }

        private void InitializeProgressBarSize()
        {
            parentActivateButton.gameObject.SetActive(!_battlePassUserProgress.IsActivated);
            // The VIP pass button follows the activate button's parent, so both appear only while
            // the pass is not activated.
            vipPassButton.gameObject.SetActive(parentActivateButton.activeSelf);
            
            var width = _battlePassUserProgress.IsActivated
                ? LongProgressBarWidth
                : ShortProgressBarWidth;
            // Only the width changes; the current height is read back and kept.
            var height = ((RectTransform) parentProgressBar.transform).sizeDelta.y;

            ((RectTransform) parentProgressBar.transform).sizeDelta = new Vector2(width, height);
        }

        #region IDynamicScrollRectDataSource

        public int GetCountOfItems()
        {
            // One extra item for the safe cell at the end; with no progress data the list holds
            // just that item.
            return _battlePassUserProgress != null ? _battlePassUserProgress.PassProgress.Count + 1 : 1;
        }

        public void OnUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            // Subscribing before configuring means a rebound cell has its handlers attached by the
            // time it is shown.
            OnSubscribe(item, true);
            ConfigureItem(item, index);
        }

        public void OnResetUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            OnSubscribe(item, false);
        }

        /// <summary>
        /// On subscribe, each handler is removed before being added, so a cell bound many times
        /// still raises each event once; on unsubscribe, the handlers are only removed.
        /// </summary>
        private void OnSubscribe(IDynamicScrollRectItem item, bool isSubscribe)
        {
            if (isSubscribe)
            {
                switch (item)
                {
                    case VipBattlePassCell cell:
                        cell.OnCollectClicked -= OnItemCollectClicked;
                        cell.OnItemClicked -= OnItemClicked;
                        cell.OnCrownClicked -= OnCrownClicked;
                        cell.OnCollectClicked += OnItemCollectClicked;
                        cell.OnItemClicked += OnItemClicked;
                        cell.OnCrownClicked += OnCrownClicked;
                        break;
                    case VipBattlePassSafeCell safeCell:
                        safeCell.OnItemClicked -= OnSafeItemClicked;
                        safeCell.OnSafeCollectClicked -= OnItemCollectClicked;
                        safeCell.OnItemClicked += OnSafeItemClicked;
                        safeCell.OnSafeCollectClicked += OnItemCollectClicked;
                        break;
                }

                return;
            }

            switch (item)
            {
                case VipBattlePassCell cell:
                    cell.OnCollectClicked -= OnItemCollectClicked;
                    cell.OnItemClicked -= OnItemClicked;
                    cell.OnCrownClicked -= OnCrownClicked;
                    break;
                case VipBattlePassSafeCell safeCell:
                    safeCell.OnItemClicked -= OnSafeItemClicked;
                    safeCell.OnSafeCollectClicked -= OnItemCollectClicked;
                    break;
            }
        }

        private void ConfigureItem(IDynamicScrollRectItem item, int index)
        {
            switch (item)
            {
                // Regular cells use their index directly into PassProgress, which matches
                // GetTypeForItem giving the safe cell only the last index.
                case VipBattlePassCell battlePassCell:
                    battlePassCell.Configure(_battlePassUserProgress.PassProgress[index],
                        _battlePassUserProgress.GameNumber, _battlePassUserProgress.IsActivated);
                    ConfigureFillAndCrownState(battlePassCell);
                    if (_initialAnimation)
                    {
                        battlePassCell.HideItems();
                    }
                    else
                    {
                        battlePassCell.ShowItems();
                    }

                    break;
                case VipBattlePassSafeCell safeCell:
                    safeCell.Configure(_battlePassUserProgress.IsActivated,
                        _battlePassUserProgress.GrandPrize.Status, _battlePassUserProgress.PassId);

                    break;
            }
        }

        /// <summary>
        /// Only for cells recorded in the first animation pass: their fill is set again with false
        /// as the first argument, and the crown too when the cell's index is below the active
        /// metagame. The tasks are not awaited.
        /// </summary>
        private void ConfigureFillAndCrownState(VipBattlePassCell item)
        {
            if (_tempItemFilledIndexes.IsNullOrEmpty() || !_tempItemFilledIndexes.Contains(item.DataIndex))
            {
                return;
            }

            var tasks = new List<Task>
            {
                item.ShowFill(false, Intent.Ct)
            };
            if (item.DataIndex < Intent.ActiveBattlePassUserProgress.GameNumber)
            {
                tasks.Add(item.ShowCrown(false, Intent.Ct));
            }

            Task.WhenAll(tasks).FireAndForget();
        }

        private void OnItemClicked(
            (VipBattlePassItemType, VipBattlePassTooltipType, Vector3) data,
            IDynamicScrollRectItem dynamicScrollRectItem)
        {
            Debug.Log("OnItemClicked" + data);
            // Item2 selects the tooltip type and Item3 gives its position; the item type is only
            // logged.
            tooltipsView.ShowTooltip(data.Item2, data.Item3);
        }

        private void OnItemCollectClicked(VipBattlePassItemType vipBattlePassItemType,
            IDynamicScrollRectItem dynamicScrollRectItem)
        {
            switch (dynamicScrollRectItem)
            {
                case VipBattlePassCell battlePassCell:
                    // The cell index is passed so the receiver knows which metagame's reward to
                    // collect; the safe cell sends null instead.
                    OnCollectClicked(vipBattlePassItemType, battlePassCell.DataIndex);
                    break;
                case VipBattlePassSafeCell safeCell:
                    OnCollectClicked(vipBattlePassItemType, null);
                    break;
            }
        }

        private void OnSafeItemClicked(
            (VipBattlePassTooltipType, Vector3) data,
            IDynamicScrollRectItem dynamicScrollRectItem)
        {
            // The safe tooltip also receives the grand prize data from the current progress.
            tooltipsView.ShowSafeTooltip(data.Item1, data.Item2, _battlePassUserProgress.GrandPrize);
        }

        private void OnCrownClicked(Vector3 targetPosition, IDynamicScrollRectItem dynamicScrollRectItem)
        {
            // Crowns at or below the current metagame show nothing; only crowns of later metagames
            // show the collect-more tooltip.
            if (dynamicScrollRectItem.DataIndex <= _battlePassUserProgress.GameNumber)
            {
                return;
            }

            tooltipsView.ShowTooltip(VipBattlePassTooltipType.CollectMoreTopCenter, targetPosition);
        }

        private void OnInfoClick()
        {
            OnInfoClicked();
        }

        private void OnCloseClick()
        {
            OnCloseClicked();
        }

        private void OnActionClick()
        {
            OnActionClicked();
        }

        /// <summary>
        /// Destroyed items are unsubscribed so no handlers stay attached to them.
        /// </summary>
        public void OnDestroyItem(IDynamicScrollRectItem item)
        {
            OnSubscribe(item, false);
        }

        public float GetHeightForItem(int index)
        {
            // The safe cell at index PassProgress.Count is 543 high; each regular cell is 390.5.
            return index == _battlePassUserProgress.PassProgress.Count
                ? 543f
                : 390.5f;
        }

        public Type GetTypeForItem(int index)
        {
            return index == _battlePassUserProgress.PassProgress.Count
                ? typeof(VipBattlePassSafeCell)
                : typeof(VipBattlePassCell);
        }

        #endregion

        public void ShowVipBattlePassInfo()
        {
            infoView.gameObject.SetActive(true);
        }

        public async Task ScrollDownAsync(int dataIndex, float duration = 0.5f)
        {
            await scrollRect.ScrollContentDown(dataIndex, duration);
        }

        /// <summary>
        /// With _initialAnimation set, it clears the flag and reveals the visible cells with delays
        /// based on their index; otherwise it just shows them. Does nothing if no regular cell is
        /// visible.
        /// </summary>
        public async Task ShowItemsContent()
        {
            var visibleItems = scrollRect.VisibleItems<VipBattlePassCell>();
            if (visibleItems.IsNullOrEmpty())
            {
                return;
            }

            if (_initialAnimation)
            {
                _initialAnimation = false;
                // Scrolling is off while cells animate, so the visible set cannot change
                // mid-reveal.
                scrollRect.ScrollRect.enabled = false;
                var tasks = new List<Task>();
                visibleItems.ForEach(cell =>
                {
                    // Delays grow by 100 per index; cell 3 starts at 300 and ends at 325, so lower
                    // cells appear later.
                    var startAnimationDelay = cell.DataIndex * 100;
                    var endAnimationDelay = cell.DataIndex * 100 + 25;
                    tasks.Add(cell.ShowItemsAnimationAsync(startAnimationDelay, endAnimationDelay, Intent.Ct));
                });
                try
                {
                    await Task.WhenAll(tasks);
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation is logged and not rethrown, so scrolling is always turned back
                    // on.
                    Debug.LogWarning(ex);
                }
                scrollRect.ScrollRect.enabled = true;
                return;
            }

            visibleItems.ForEach(cell => cell.ShowItems());
        }

        /// <summary>
        /// Marks the held progress as activated and resizes the bar before animating, so the long
        /// bar and hidden activate button appear at once; the early return happens after that
        /// change.
        /// </summary>
        public async Task ShowUnlockAnimation(CancellationToken cancellationToken)
        {
            _battlePassUserProgress.IsActivated = true;
            InitializeProgressBarSize();
            var visibleItems = scrollRect.VisibleItems<VipBattlePassCell>();
            if (visibleItems.IsNullOrEmpty())
            {
                return;
            }

            var delay = 0;
            var tasks = new List<Task>();
            foreach (var cell in visibleItems)
            {
                tasks.Add(ShowUnlockAnimationForCell(cell, delay, cancellationToken));
                // Each visible cell starts 200 later than the one before: 0, 200, 400 and so on.
                delay += 200;
            }

            // Tasks are already running here; scrolling is blocked until every cell has finished.
            scrollRect.ScrollRect.enabled = false;
            await Task.WhenAll(tasks);
            scrollRect.ScrollRect.enabled = true;
        }

        /// <summary>
        /// Waits for its stagger delay, then unlocks the cell; cancellation is logged here, so one
        /// cancelled cell does not fault the WhenAll in ShowUnlockAnimation.
        /// </summary>
        private async Task ShowUnlockAnimationForCell(VipBattlePassCell cell, int delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken);
                await cell.ShowUnlockAnimation(cancellationToken);
            }
            catch (OperationCanceledException ex)
            {
                Debug.LogWarning(ex);
            }
        }

        private async Task AnimateProgressBar(VipBattlePassUpdateData updateData)
        {
            // The total animation time is split evenly across the entries; with 0.5 and two
            // entries each gets 0.25, and an empty list divides by 1 instead of 0.
            var metaGameAnimationTime =
                progressBarAnimationTime / (updateData.ProgressBarUpdateDataList.Count == 0 ? 1 : updateData.ProgressBarUpdateDataList.Count);
            var prevMetagameNumber = Intent.PrevBattlePassUserProgress.GameNumber;
            // The metagame number the walk starts from before counting full bars; for example
            // active 4 with two entries gives 3.
            var tempMetagameNumber = Intent.ActiveBattlePassUserProgress.GameNumber - (updateData.ProgressBarUpdateDataList.Count - 1);

            try
            {
                foreach (var barUpdateData in updateData.ProgressBarUpdateDataList)
                {
                    await AnimateMetaGameProgressProgress(barUpdateData, metaGameAnimationTime, Intent.Ct);

                    if (barUpdateData.IsFull)
                    {
                        tempMetagameNumber++;
                    }

                    // A place animation plays only when a full bar moves the counter off the
                    // previous metagame; with previous 3, active 4 and entries [full, partial],
                    // the counter goes 3→4 and AnimatePlace(4) plays once.
                    if (prevMetagameNumber != tempMetagameNumber && barUpdateData.IsFull)
                    {
                        await progressBar.AnimatePlace(tempMetagameNumber, false, Intent.Ct);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                Debug.LogWarning(ex);
            }
            
        }

        /// <summary>
        /// Lerps from start to final amount over the given time; for start 20, final 60, max 100 at
        /// t = 0.5 the amount is 40, the label shows the ceiling 40 against 100, and the fill is
        /// 0.4.
        /// </summary>
        private async Task AnimateMetaGameProgressProgress(ProgressBarUpdateData updateData, float time, CancellationToken ct)
        {
            await TaskHelper.ProgressInTime(time, t =>
            {
                var amount = Mathf.Lerp(updateData.StartAmount, updateData.FinalAmount, t);
                var progressString = string.Format(progressBar.ProgressBarFormat, Mathf.CeilToInt(amount), updateData.MaxAmount);
                var percent = amount / updateData.MaxAmount;
                progressBar.SetProgress(progressString, percent);
            }, true, ct);
        }

        /// <summary>
        /// Replaces the data shown and reloads the list, so every visible cell is configured again
        /// from the new progress.
        /// </summary>
        public void UpdateContent(VipBattlePassUserProgressData vipBattlePassUserProgressData)
        {
            _battlePassUserProgress = vipBattlePassUserProgressData;
            scrollRect.ReloadData();
        }
    }
}
