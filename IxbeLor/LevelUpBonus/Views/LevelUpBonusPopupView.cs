/*
 * Builds and animates the level-up bonus popup. Initialize places a top item and then one item per
 * reward into the scroll content, from the highest reward down to reward 0, so _levelUpBonusItems
 * holds rewards in reverse order: reward i sits at list index Count-1-i. ShowAsync sets the
 * starting scroll position two frames later. AnimateProgress, awaited by the controller after
 * load, plays each item's progress animation from the bottom up, scrolls one level per callback
 * and then moves the lucky man onto the current node. ResetState destroys every item it created,
 * so the view can be filled again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.LevelUpBonus.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace IxbeLor.LevelUpBonus.Views
{
    /// <summary>
    /// Plays one particle system after its own delay; the delay counts from the moment Play is
    /// called.
    /// </summary>
    [Serializable]
    public class ParticlesWithDelay
    {
        [SerializeField] private ParticleSystem particleSystem;
        [SerializeField] private float delayInSeconds;

        public async Task Play(CancellationToken ct)
        {
            await Task.Delay(TimeSpan.FromSeconds(delayInSeconds), ct);
            particleSystem.Play();
        }
    }

    public class LevelUpBonusPopupView : NavView<LevelUpBonusViewIntent>
    {
        /// <summary>
        /// Clip played on the main button once progress has finished, and only when a level was
        /// gained.
        /// </summary>
        private const string ButtonPopAnimation = "ButtonPopAnimation";
        /// <summary>
        /// Ordered from the highest reward (index 0) down to reward 0 (last index), which is the
        /// order the items are created in.
        /// </summary>
        private readonly List<LevelUpBonusItem> _levelUpBonusItems = new List<LevelUpBonusItem>();

        /// <summary>
        /// Its normalized position is copied from the main scroll rect on every change.
        /// </summary>
        [SerializeField] private ScrollRect cloudsScrollRect;
        [SerializeField] private ScrollRect mainScrollRect;
        [SerializeField] private VerticalLayoutGroup mainContentLayoutGroup;
        [SerializeField] private RectTransform mainScrollRectTransform;
        [SerializeField] private Button closeButton;
        [SerializeField] private TimerView timerView;
        [SerializeField] private Button mainButton;
        [SerializeField] private Image mainButtonImage;
        [SerializeField] private TextMeshProUGUI mainButtonText;
        [SerializeField] private Animation mainButtonPopAnimation;
        
        [Space]
        [Header("LevelUp items")]
        [SerializeField] private RectTransform levelUpBonusItemTopRectTransform;
        /// <summary>
        /// This item's height serves as the standard row height in the scroll math. The top and
        /// bottom rects are used only for their height differences from it.
        /// </summary>
        [SerializeField] private RectTransform levelUpBonusItemCenterRectTransform;
        [SerializeField] private RectTransform levelUpBonusItemBottomRectTransform;
        
        [Space, Header("Prefabs")]
        [SerializeField] private LevelUpBonusTopItem levelUpBonusItemTop;
        /// <summary>
        /// Prefab used only for the highest reward, the item directly below the top item.
        /// </summary>
        [SerializeField] private LevelUpBonusItem levelUpBonusItemCenterLast;
        [SerializeField] private LevelUpBonusItem levelUpBonusItemCenter;
        [SerializeField] private LevelUpBonusItem levelUpBonusItemBottom;

        [Space, Header("Res")]
        [SerializeField] private Sprite mainButtonCollectSprite;
        [SerializeField] private Sprite mainButtonContinueSprite;

        [Space, Header("Mr Lucky")] [SerializeField]
        private LuckyManItem activeLuckyMan;

        [SerializeField] private RectTransform luckyManStartTransform;

        [Space, Header("Fireworks")] 
        [SerializeField] private ParticlesWithDelay onLevelParticles;
        [SerializeField] private List<ParticlesWithDelay> levelUpParticles;
        [SerializeField] private List<ParticlesWithDelay> finalParticles;

        private LevelUpBonusTopItem _levelUpBonusTopItem;
        /// <summary>
        /// Counts down once per scroll callback during AnimateProgress, so only that many node
        /// animations move the content.
        /// </summary>
        private int _levelsToScroll;
        /// <summary>
        /// True when the current node index is greater than the previous one. It gates the
        /// fireworks, the idle animation and the button pop, and it shifts the start node by one.
        /// </summary>
        private bool _withLevelUp;

        /// <summary>
        /// Both events start with an empty handler, so Invoke needs no null check.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action MainButtonClicked = () => { };

        #region LifeCycle

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseClicked);
            mainButton.onClick.AddListener(OnMainButtonClicked);
            mainScrollRect.onValueChanged.AddListener(MainScrollRectValueChanged);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            mainButton.onClick.RemoveListener(OnMainButtonClicked);
            mainScrollRect.onValueChanged.RemoveListener(MainScrollRectValueChanged);
        }

        /// <summary>
        /// Each object is deactivated before Destroy because Unity destroys objects only at the end
        /// of the frame. The list is cleared after the loop, since it cannot change while it is
        /// being enumerated.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            timerView.DisableTimerView();
            activeLuckyMan.gameObject.SetActive(false);
            SetLuckyManParentTransform(luckyManStartTransform);
            _withLevelUp = false;

            foreach (var bonusItem in _levelUpBonusItems)
            {
                var bonusItemGameObject = bonusItem.gameObject;
                bonusItemGameObject.SetActive(false);
                Destroy(bonusItemGameObject);
            }

            // Unity's overloaded null check also treats an already destroyed top item as null,
            // which keeps a second reset from touching it.
            if (_levelUpBonusTopItem != null && _levelUpBonusTopItem.gameObject != null)
            {
                var topNodeGameObject = _levelUpBonusTopItem.gameObject;
                topNodeGameObject.SetActive(false);
                Destroy(topNodeGameObject);
            }

            _levelUpBonusItems.Clear();
            _levelUpBonusTopItem = null;
        }

        public override void Initialize()
        {
            base.Initialize();

            _withLevelUp = Intent.CurrentProgressNodeIndex - Intent.PrevProgressNodeIndex > 0;
            
            // When the timer runs out it raises the same CloseClicked event as the close button,
            // so the controller closes the popup.
            timerView.Init(Intent.EndDate, OnCloseClicked);

            mainButtonImage.sprite = Intent.IsReadyToCollect ? mainButtonCollectSprite : mainButtonContinueSprite;
            mainButtonText.text = Intent.IsReadyToCollect ? "Collect" : "Continue";

            _levelUpBonusTopItem = Instantiate(levelUpBonusItemTop, mainScrollRect.content);
            _levelUpBonusTopItem.Initialize();
            
            var nodeItem = InitBonusItem(Instantiate(levelUpBonusItemCenterLast, mainScrollRect.content), 
                Intent.Rewards.Count - 1, _levelUpBonusTopItem.RewardImageForNext);
           
            _levelUpBonusItems.Add(nodeItem);

            // With two rewards this loop is skipped. With exactly one reward, both the last-center
            // item and the bottom item are built for reward 0.
            if (Intent.Rewards.Count > 2)
            {
                for (var i = Intent.Rewards.Count - 2; i > 0; i--)
                {
                    // Each item gets the reward image of the item created just before it, which is
                    // the one above it in the content.
                    nodeItem = InitBonusItem(Instantiate(levelUpBonusItemCenter, mainScrollRect.content), 
                        i, nodeItem.RewardImageForNext);
                    _levelUpBonusItems.Add(nodeItem);
                }
            }

            _levelUpBonusItems.Add(InitBonusItem(Instantiate(levelUpBonusItemBottom, mainScrollRect.content), 
                0, nodeItem.RewardImageForNext));

            activeLuckyMan.Initialize(!Intent.InitAsCompleted);
            // Temporary placement. AnimateProgress first moves the lucky man back to its start
            // transform. With prev 1 and current 3, it sits on reward 2's item.
            SetLuckyManSafeParentItem(_withLevelUp ? Intent.PrevProgressNodeIndex + 1 : Intent.PrevProgressNodeIndex);
        }

        /// <summary>
        /// SetStartScrollPosition is async void and is not awaited, so its two-frame wait overlaps
        /// with the show animation.
        /// </summary>
        public override async Task ShowAsync()
        {
            TriggerViewLoadStarted();
            gameObject.SetActive(true);
            
            SetStartScrollPosition(_withLevelUp ? Intent.PrevProgressNodeIndex + 1 : Intent.PrevProgressNodeIndex);

            if (animator != null)
                await ShowAnimation();

            TriggerViewLoadFinished();
        }

        #endregion

        /// <summary>
        /// Node animations are awaited one at a time, starting at the last list index (reward 0)
        /// and moving up. Each one receives ScrollToPosition as a callback. Fireworks run
        /// concurrently.
        /// </summary>
        public async Task AnimateProgress()
        {
            SetLuckyManParentTransform(luckyManStartTransform);
            _levelsToScroll = Intent.CurrentProgressNodeIndex - Intent.PrevProgressNodeIndex;

            if (_withLevelUp)
            {
                AnimateFireworks().FireAndForget();
            }

            if (_withLevelUp)
                activeLuckyMan.PlayIdleAnimation();

            //reverse loop to start from first item
            for (int i = _levelUpBonusItems.Count - 1; i >= 0; i--)
            {
                await _levelUpBonusItems[i].ProgressAnimationNode.ShowAnimation(CancellationToken.None, ScrollToPosition);
            }

            // A current index equal to or above the item count places the lucky man on the top
            // item.
            SetLuckyManSafeParentItem(Intent.CurrentProgressNodeIndex);
            
            if (_withLevelUp)
                mainButtonPopAnimation.Play(ButtonPopAnimation);
        }

        private void SetLuckyManParentTransform(Transform parentTransform)
        {
            var luckyManTransform = activeLuckyMan.transform;
            luckyManTransform.SetParent(parentTransform);
            // A zero local position snaps the lucky man to its new parent's origin.
            luckyManTransform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Converts a reward index to a list index. With 4 items, parentIndex 1 maps to list index
        /// 2, and parentIndex 4 or more maps to the top item.
        /// </summary>
        private void SetLuckyManSafeParentItem(int parentIndex)
        {
            var itemReference = parentIndex >= _levelUpBonusItems.Count
                ? _levelUpBonusTopItem.LuckyManObjectRoot
                : _levelUpBonusItems[_levelUpBonusItems.Count - 1 - parentIndex].LuckyManObjectRoot;

            SetLuckyManParentTransform(itemReference);
        }

        /// <summary>
        /// Every Play is awaited in turn, so the delays add up: onLevelParticles first, then each
        /// entry of finalParticles when InitAsCompleted is set, otherwise each entry of
        /// levelUpParticles.
        /// </summary>
        private async Task AnimateFireworks()
        {
            await onLevelParticles.Play(CancellationToken.None);
            if (Intent.InitAsCompleted)
            {
                foreach (var finalParticle in finalParticles)
                {
                    await finalParticle.Play(CancellationToken.None);
                }
            }
            else
            {
                foreach (var levelUpParticle in levelUpParticles)
                {
                    await levelUpParticle.Play(CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Only the first _levelsToScroll calls move the content. With prev 1 and current 3, the
        /// first call scrolls to level 2, the second to level 3, and any later call returns at
        /// once.
        /// </summary>
        private void ScrollToPosition(float time)
        {
            if (_levelsToScroll <= 0)
                return;

            _levelsToScroll--;
            ScrollToFollowProgressAsync(time, Intent.CurrentProgressNodeIndex - _levelsToScroll).FireAndForget();
        }

        /// <summary>
        /// Does nothing when the content already sits at the target. Otherwise it lerps toward the
        /// target over the given time.
        /// </summary>
        private async Task ScrollToFollowProgressAsync(float time, int levelIndex)
        {
            if (CalculateValidScrollPositions(levelIndex, out var positions))
            {
                await TaskHelper.ProgressInTime(time, t =>
                {
                    SetScrollPosLerp(positions.StartPos, positions.TargetY, t);
                }, true);
            }
        }

        private async void SetStartScrollPosition(int levelIndex)
        {
            await Task.Yield();
            await Task.Yield(); //wait two ticks and set start position for items
            // Forces layout so the rect heights used in the scroll math are current before the
            // lucky man is shown and the content is snapped straight to the target.
            Canvas.ForceUpdateCanvases();
            activeLuckyMan.gameObject.SetActive(true);
            activeLuckyMan.SetStartState();

            if (CalculateValidScrollPositions(levelIndex, out var positions))
            {
                SetScrollPosLerp(positions.StartPos, positions.TargetY, 1);
            }
        }

        /// <summary>
        /// Target y is content height minus viewport height, minus (levelIndex-2) rows, the top and
        /// bottom height differences, the padding and half a row, floored at 0. Example: row 200,
        /// padding 40, level 3, top 300, bottom 150, content 1500, viewport 800 gives
        /// 1500-800-200+50-40-100 = 410. Returns false when the content is already about there.
        /// </summary>
        private bool CalculateValidScrollPositions(int levelIndex,
            out (Vector3 StartPos, float TargetY) positions)
        {
            var itemHeight = levelUpBonusItemCenterRectTransform.rect.height;
            var padding = mainContentLayoutGroup.padding.top + mainContentLayoutGroup.padding.bottom;
            var offset = (itemHeight * (levelIndex - 2));
            var topDiff = itemHeight - levelUpBonusItemTopRectTransform.rect.height;
            var bottomDiff = itemHeight - levelUpBonusItemBottomRectTransform.rect.height;
            //do not scroll fully to the item we are currently on ( it helps  to see it more clear
            var midItemOverflow = itemHeight / 2;

            var targetY = mainScrollRect.content.rect.height
                          - mainScrollRectTransform.rect.height
                          - offset - (topDiff + bottomDiff) - padding - midItemOverflow;
            if (targetY < 0)
                targetY = 0;

            var content = mainScrollRect.content;
            var startPos = content.localPosition;
            
            positions = (startPos, targetY);

            return !Mathf.Approximately(startPos.y, targetY);
        }

        /// <summary>
        /// Only y moves; a progress of 1 lands exactly on targetY.
        /// </summary>
        private void SetScrollPosLerp(Vector3 startPos, float targetY, float progress)
        {
            mainScrollRect.content.localPosition = Vector3.Lerp(startPos, 
                new Vector3(startPos.x, targetY, startPos.z), progress);
        }

        /// <summary>
        /// The reward index selects both the progress model and the reward, so ProgressViewModels
        /// must have at least as many entries as Rewards.
        /// </summary>
        private LevelUpBonusItem InitBonusItem(LevelUpBonusItem item, int rewardsItemIndex, 
            Image rewardImage)
        {
            item.Initialize(Intent.ProgressViewModels[rewardsItemIndex],
            Intent.Rewards[rewardsItemIndex], rewardImage);
            return item;
        }

        //This is work around to synchronize scroll of background clouds
        private void MainScrollRectValueChanged(Vector2 position)
        {
            cloudsScrollRect.normalizedPosition = position;
        }

        private void OnMainButtonClicked()
        {
            MainButtonClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }
    }
}
