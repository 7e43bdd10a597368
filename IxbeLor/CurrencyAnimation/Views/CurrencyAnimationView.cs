/*
 * Plays the reward-collection animation on a navigation view: Initialize sets the counters to the
 * balances in the intent, then ShowAnim picks a currency or quest sequence by the intent's runtime
 * type. The currency sequence shows a card per reward and flies icons along instantiated path
 * controllers toward each balance; every arrival bumps the matching counter and plays sound and
 * particles. The quest sequence fills the quest progress bar one segment at a time, then chains
 * into the currency sequence with the quest's own rewards. _cancellationToken is set by ShowAnim
 * and read by every later step, so ShowAnim must be the entry point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Extensions;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Tools;
using IxbeLor.Core.UI;
using IxbeLor.Quests.Managers;
using IxbeLor.Quests.UI;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.CurrencyAnimation.Views
{
    public class CurrencyAnimationView : NavView<CurrencyAnimationViewBaseIntent>
    {
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nothing subscribes.
        /// </summary>
        public event Action OnAnimationEnd = delegate { };
        public event Action OnSkipAnimation = delegate { };
       
        [SerializeField] private PathAnimationController pathAnimationControllerPrefab;
        [SerializeField] private PathAnimationController pathQuestAnimationControllerPrefab;
        [SerializeField] private ExplosionParticleView explosionParticlePrefab;
        [SerializeField] private Transform pathHolders;
        /// <summary>
        /// Indexed both by the fixed slots 0 to 2 below and by casting CurrencyAnimationType to
        /// int, so its inspector order has to line up with both; currencyItems is indexed the same
        /// way.
        /// </summary>
        [SerializeField] private CurrencyPathAnimationData[] animationsData;
        [SerializeField] private CurrencyItemView[] currencyItems;
        [SerializeField] private GameObject background;
        [SerializeField] private QuestRewardAnimationView questRewardAnimationView;
        [SerializeField] private Sprite stagedQuestSymbolSprite;
        [SerializeField] private Button skipAnimationButton;
        
        /// <summary>
        /// Set at the start of ShowAnim and shared by all later async steps and local functions; it
        /// stays default until then.
        /// </summary>
        private CancellationToken _cancellationToken;
        
        /// <summary>
        /// Cash, token and XP counters live in slots 0, 1 and 2; each cast throws if its slot holds
        /// a different controller type.
        /// </summary>
        private CurrencyBalanceController CashBalance => (CurrencyBalanceController) animationsData[0].ApplyStepController;
        private CurrencyBalanceController TokenBalance => (CurrencyBalanceController) animationsData[1].ApplyStepController;
        private ProgressionValueAnimationController XpBalance => (ProgressionValueAnimationController) animationsData[2].ApplyStepController;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            skipAnimationButton.onClick.AddListener(OnSkipClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            skipAnimationButton.onClick.RemoveListener(OnSkipClicked);
        }

        /// <summary>
        /// Returns the view to its blank state: hides all icons, zeroes the three counters, clears
        /// the quest bar, hides the currency cards and destroys every path controller object
        /// instantiated under pathHolders.
        /// </summary>
        public override void ResetState()
        {
            foreach (var animationData in animationsData)
            {
                animationData.ResetIcons();
            }
            
            XpBalance.SetValueWithoutAnim(string.Empty, 0);
            TokenBalance.SetValueWithoutAnim(decimal.Zero);
            CashBalance.SetValueWithoutAnim(decimal.Zero);

            questRewardAnimationView.RewardsHolder.ResetState();
            questRewardAnimationView.ProgressBarView.ResetState();
            ResetCurrencyItems();

            foreach (Transform child in pathHolders)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Hides each card before resetting it; used by ResetState and at the end of both
        /// sequences.
        /// </summary>
        private void ResetCurrencyItems()
        {
            foreach (CurrencyItemView item in currencyItems)
            {
                item.gameObject.SetActive(false);
                item.ResetState();
            }
        }

        /// <summary>
        /// Shows the user's current balances before any animation runs. For a quest intent the bar
        /// is primed from the first bar entry at its start amount; an empty bar list or any other
        /// exception closes the view instead.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                XpBalance.SetValueWithoutAnim($"{Intent.CurrentUserLevel}",
                    Intent.CurrentUserProgressPercentage);

                TokenBalance.SetValueWithoutAnim(Intent.CurrentVirtualCurrencyAmount);
                CashBalance.SetValueWithoutAnim(Intent.CurrentCashAmount);
                background.SetActive(!Intent.IsDailyRewardPrizeAnimation);
                if (Intent is QuestAnimationViewIntent viewIntent)
                {
                    var barUpdateData = viewIntent.QuestUpdateData.BarUpdateList[0];
                    questRewardAnimationView.ProgressBarView.InitProgressBar(barUpdateData);
                    questRewardAnimationView.ProgressBarView.SetValueWithoutAnim(barUpdateData.StartAmount,
                        barUpdateData.MaxAmount);
                    questRewardAnimationView.ProgressBarView.gameObject.SetActive(true);
                }
                else
                {
                    questRewardAnimationView.ProgressBarView.gameObject.SetActive(false);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Intents of neither subclass play nothing and go straight to the end event. Cancellation
        /// still raises OnAnimationEnd, while any other exception is only logged and the end event
        /// is not raised.
        /// </summary>
        public virtual async Task ShowAnim(CancellationToken ct)
        {
            try
            {
                _cancellationToken = ct;

                switch (Intent)
                {
                    case CurrencyAnimationViewIntent currencyIntent:
                        await ShowCurrencyAnimation(currencyIntent.CashUpdateData,
                            currencyIntent.VirtualUpdateData,
                            currencyIntent.XpUpdateData);
                        break;
                    
                    case QuestAnimationViewIntent questIntent:
                        await ShowQuestAnimation(questIntent.QuestUpdateData);
                        break;
                    
                    default:
                        break;
                }
                
                AnimationEnded();
            }
            catch (OperationCanceledException e)
            {
                Debug.Log($"Cancelled animation manually : {e.Message}");
                AnimationEnded();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Runs in phases: set up a card and counter for each non-null reward, wait for the cards
        /// and the path layout, fly every icon of each reward, then clean up. Returns at once when
        /// all three inputs are null.
        /// </summary>
        private async Task ShowCurrencyAnimation(CurrencyUpdateData cashUpdateData,
            CurrencyUpdateData virtualUpdateData, XpUpdateData xpUpdateData)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            List<AnimationPathHolder> animationPathHolders = new List<AnimationPathHolder>();
            List<Task> updatePathTasks = new List<Task>();
            List<Task> animationTasks = new List<Task>();
            // Picks the single win sound: Cash wins over virtual currency, which wins over XP.
            // With only virtual and XP data present, the sound is VirtualCurrency.
            RewardType firstPrizeType = RewardType.Nothing;
            if (cashUpdateData != null)
            {
                ShowCurrencyItem((int) CurrencyAnimationType.Cash,
                    CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.Cash, cashUpdateData.Amount, false, 0f));
                CashBalance.InitializeCounterData(cashUpdateData, animationsData[(int) CurrencyAnimationType.Cash].Icons.Length);
                firstPrizeType = RewardType.Cash;

                animationPathHolders.Add(new AnimationPathHolder(CurrencyAnimationType.Cash,
                    Instantiate(pathAnimationControllerPrefab, pathHolders)));
            }

            if (virtualUpdateData != null)
            {
                ShowCurrencyItem((int) CurrencyAnimationType.Tokens, CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.VirtualCurrency, virtualUpdateData.Amount, false, 0f));
                TokenBalance.InitializeCounterData(virtualUpdateData, animationsData[(int) CurrencyAnimationType.Tokens].Icons.Length);
                if (firstPrizeType == RewardType.Nothing)
                {
                    firstPrizeType = RewardType.VirtualCurrency;
                }

                animationPathHolders.Add(new AnimationPathHolder(CurrencyAnimationType.Tokens,
                    Instantiate(pathAnimationControllerPrefab, pathHolders)));
            }

            if (xpUpdateData != null)
            {
                // XP is shown as a percentage gain across levels, not raw XP; see
                // XpUpdateData.GetXpAmountToAnimate.
                int xpAmountToAnimate = xpUpdateData.GetXpAmountToAnimate();
                ShowCurrencyItem((int) CurrencyAnimationType.Xp, CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Xp, (decimal) xpAmountToAnimate, false, 0f, true));
                XpBalance.InitializeCounterData(xpUpdateData, animationsData[(int) CurrencyAnimationType.Xp].Icons.Length);
                if (firstPrizeType == RewardType.Nothing)
                {
                    firstPrizeType = RewardType.Xp;
                }

                animationPathHolders.Add(new AnimationPathHolder(CurrencyAnimationType.Xp,
                    Instantiate(pathAnimationControllerPrefab, pathHolders)));
            }
            
            if (animationPathHolders.Count == 0)
            {
                return;
            }

            // Path points depend on laid-out UI positions, so a coroutine computes them after the
            // frame is drawn and appends them to updatePathTasks.
            StartCoroutine(WaitForDrawingUI());

            if (firstPrizeType != RewardType.Nothing)
            {
                Intent.WinSound.Invoke(firstPrizeType);
            }

            // Cards appear one after another; daily-reward mode skips their show animation.
            foreach (CurrencyItemView currencyItem in currencyItems)
            {
                if (Intent.IsDailyRewardPrizeAnimation)
                {
                    await currencyItem.ShowWithoutAnimation();
                }
                else
                {
                    await currencyItem.ShowWithAnimation(_cancellationToken);
                }
            }

            await Task.Delay(500, _cancellationToken);
            // WhenAll only takes the tasks present in the list at this call; the awaits above give
            // the end-of-frame coroutine time to add them.
            await Task.WhenAll(updatePathTasks);

            _cancellationToken.ThrowIfCancellationRequested();
            
            // For each reward type all its icons start at once, then its card hides and a 50 + 150
            // ms gap passes before the next type starts, so the types are staggered by 200 ms.
            foreach (var animationPathHolder in animationPathHolders)
            {
                Image[] icons = animationsData[(int) animationPathHolder.CurrencyAnimationType].Icons;
                for (int i = 0; i < icons.Length; i++)
                {
                    // Copies the loop index so the local function captures this icon's value and
                    // not the shared loop variable.
                    var iconIndex = i;

                    // Runs on Unity's main thread via ContinueWithOnMainThread and passes
                    // iconIndex + 1 as the number of icons arrived, so icon 0 reports 1 and the
                    // last of five icons reports 5.
                    void OnAnimationPointFinishReached(Task task)
                    {
                        OnCurrencyPathFinishReached(
                            animationPathHolder.CurrencyAnimationType,
                            iconIndex + 1);
                    }

                    animationTasks.Add(animationPathHolder.PathAnimationController.Animate(
                        icons[i].transform,
                        i,
                        _cancellationToken,
                        false).ContinueWithOnMainThread(OnAnimationPointFinishReached, 
                        _cancellationToken));
                }

                await Task.Delay(50, _cancellationToken);
                currencyItems[(int) animationPathHolder.CurrencyAnimationType].HideWithAnimation(_cancellationToken).FireAndForget();
                await Task.Delay(150, _cancellationToken);
            }

            // Waits until every icon of every reward has landed before the cards are reset and the
            // path controllers destroyed.
            await Task.WhenAll(animationTasks);

            _cancellationToken.ThrowIfCancellationRequested();

            ResetCurrencyItems();
            
            foreach (AnimationPathHolder animationPathHolder in animationPathHolders)
            {
                Destroy(animationPathHolder.PathAnimationController);
            }

            // This closing pause takes no token, so a cancel during it does not end it early.
            await Task.Delay(800);

            void ShowCurrencyItem(int currencyAnimationType, string value)
            {
                currencyItems[currencyAnimationType].SetValues(value,
                    animationsData[currencyAnimationType].GlowColor,
                    animationsData[currencyAnimationType].TextColor,
                    null);
            }

            // Yields to the end of the frame so the RectTransforms have their final positions
            // before each path is built from a card to its counter's TargetRect.
            IEnumerator WaitForDrawingUI()
            {
                yield return new WaitForEndOfFrame();
                updatePathTasks.AddRange(animationPathHolders.Select(animationPathHolder =>
                    animationPathHolder.PathAnimationController.UpdateWholePathPoints(
                        currencyItems[(int) animationPathHolder.CurrencyAnimationType].RectTransform,
                        animationsData[(int) animationPathHolder.CurrencyAnimationType].ApplyStepController.TargetRect)));
            }
        }
        
        /// <summary>
        /// Plays the quest sequence: card and bar intro, symbol icons flying into the bar, the
        /// first bar filling, each later bar filling after a reward pop, then the quest's currency
        /// rewards through ShowCurrencyAnimation. BarUpdateList must hold at least one entry.
        /// </summary>
        private async Task ShowQuestAnimation(QuestUpdateData questUpdateData)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            var pathMoveAnimation = new List<Task>();
            var animationPathHolder = new AnimationPathHolder(
                CurrencyAnimationType.Quest,
                Instantiate(pathQuestAnimationControllerPrefab, pathHolders));

            var questBarUpdateData = questUpdateData.BarUpdateList[0];
            // BarUpdateList has one entry per metagame, with all but the last filled to max, so
            // two or more entries mean at least one completed stage. isSinglePrize also requires
            // the first bar to reach its max, for example 30→100 of 100 with exactly two bars.
            bool isSinglePrize = questBarUpdateData.FinalAmount == questBarUpdateData.MaxAmount && questUpdateData.BarUpdateList.Count == 2;
            bool hasPrize = questUpdateData.BarUpdateList.Count >= 2;
            // Staged quests use the serialized sprite; others take the symbol from the active
            // quest in QuestsManager.
            Sprite symbolIcon = questUpdateData.IsStagedQuest
                ? stagedQuestSymbolSprite
                : LazySingleton<QuestsManager>.Instance.ActiveQuestData.SymbolIcon;
            
            var currencyItem = currencyItems[(int)CurrencyAnimationType.Quest];
            var glowColor = animationsData[(int) CurrencyAnimationType.Quest].GlowColor;
            currencyItem.SetValues(questUpdateData.GetAccumulatedPoints().ToString(), glowColor, animationsData[(int) CurrencyAnimationType.Quest].TextColor, symbolIcon);
            questRewardAnimationView.ProgressBarView.InitializeCounterData(
                questBarUpdateData,
                animationsData[(int) CurrencyAnimationType.Quest].Icons.Length,
                false);

            Intent.WinSound.Invoke(RewardType.VirtualCurrency);
            currencyItem.SetActiveParticles(true);

            // Path layout, bar intro and card show run in parallel.
            await Task.WhenAll(
                UpdatePath(), 
                questRewardAnimationView.ProgressBarView.ShowAnim(QuestsProgressAnimType.IconShine), 
                currencyItem.ShowWithAnimation(_cancellationToken));

            _cancellationToken.ThrowIfCancellationRequested();
            
            Image[] icons = animationsData[(int)CurrencyAnimationType.Quest].Icons;
            int delayStep = 100;
            // Icon i starts after 100 * i ms, so with five icons the last one leaves at 400 ms;
            // each gets the quest symbol before flying.
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].sprite = symbolIcon;
                pathMoveAnimation.Add(PrepCurrencyMove(delayStep * i, icons[i].transform,
                    animationPathHolder.PathAnimationController));
            }

            // Clears the quest card and its particles after 500 ms while the icons are still
            // flying.
            pathMoveAnimation.Add(PrepCurrency(500));
            questRewardAnimationView.ProgressBarView.PlayIconParticles(glowColor);
            
            if (hasPrize)
            {
                questRewardAnimationView.ProgressBarView.PlayTopParticles(_cancellationToken).FireAndForget();   
            }
            await Task.WhenAll(pathMoveAnimation);

            _cancellationToken.ThrowIfCancellationRequested();
            
            // Fills the first bar from its start to its final amount alongside the jump and
            // reward-pop animations.
            await Task.WhenAll(
                questRewardAnimationView.ProgressBarView.ShowAnim(QuestsProgressAnimType.IconJump),
                ProgressionShowAnim(isSinglePrize),
                questRewardAnimationView.ProgressBarView.AnimateProgress(questUpdateData.BarUpdateList[0], 2, _cancellationToken));

            _cancellationToken.ThrowIfCancellationRequested();
            
            await Task.Delay(200, _cancellationToken);
            ResetCurrencyItems();
            Destroy(animationPathHolder.PathAnimationController);

            // Each later bar first shows a reward pop and then fills; index 0 was already animated
            // above.
            for (int i = 1; i < questUpdateData.BarUpdateList.Count; i++)
            {
                questBarUpdateData = questUpdateData.BarUpdateList[i];
                await questRewardAnimationView.ProgressBarView.ShowAnim(QuestsProgressAnimType.RewardIconPop);
                
                _cancellationToken.ThrowIfCancellationRequested();
                
                await Task.WhenAll(
                    questRewardAnimationView.ProgressBarView.ShowAnim(QuestsProgressAnimType.IconJump),
                    questRewardAnimationView.ProgressBarView.AnimateProgress(questBarUpdateData, 2, _cancellationToken),
                    ProgressionShowAnim(false));
            }

            questRewardAnimationView.ProgressBarView.StopIconParticles();
            
            _cancellationToken.ThrowIfCancellationRequested();

            if (hasPrize)
            {
                await questRewardAnimationView.ProgressBarView.StopTopParticles(_cancellationToken);
            }
            
            _cancellationToken.ThrowIfCancellationRequested();

            if (hasPrize)
            {
                questRewardAnimationView.ProgressBarView.ShowAnim(QuestsProgressAnimType.Idle).FireAndForget();
            }
            
            // Ends by playing the quest's own cash, virtual and XP rewards; any of them may be
            // null, and if all are null this returns at once.
            await ShowCurrencyAnimation(
                questUpdateData.CashUpdateData,
                questUpdateData.VirtualUpdateData,
                questUpdateData.XpUpdateData);

            async Task PrepCurrency(int delay)
            {
                await Task.Delay(delay, _cancellationToken);
                currencyItems[(int) CurrencyAnimationType.Quest].ResetState();
                currencyItem.SetActiveParticles(false);
            }

            // Yields first so the bar and card animations get started before the path points are
            // computed.
            async Task UpdatePath()
            {
                await Task.Yield();
                await animationPathHolder.PathAnimationController.UpdateWholePathPoints(
                    currencyItems[(int) CurrencyAnimationType.Quest].RectTransform,
                    animationsData[(int) CurrencyAnimationType.Quest].ApplyStepController.TargetRect);
            }
        }

        /// <summary>
        /// Delays the start, flies one icon along the shared quest path with index 0, then plays
        /// the arrival sound without a swallow effect.
        /// </summary>
        private async Task PrepCurrencyMove(int delay, Transform targetTransform,
            PathAnimationController pathAnimationController)
        {
            await Task.Delay(delay, _cancellationToken);
            await pathAnimationController.Animate(targetTransform, 0, _cancellationToken, false);
            Intent.PathFinishReachedSound?.Invoke(RewardType.VirtualCurrency, false);
        }

        /// <summary>
        /// Waits delay ms, zero by default, then plays the reward-pop animation on the bar.
        /// </summary>
        private async Task ProgressionShowAnim(bool singlePrize, int delay = 0)
        {
            QuestsProgressAnimType animName = singlePrize ?
                QuestsProgressAnimType.RewardIconPop
                : QuestsProgressAnimType.RewardIconPop;
            
            await Task.Delay(delay, _cancellationToken);
            await questRewardAnimationView.ProgressBarView.ShowAnim(animName);
        }
        
        /// <summary>
        /// Called for each landed icon: advances the counter by the arrived-icon count, then for
        /// cash, tokens and XP spawns an explosion in that type's glow color and asks for a swallow
        /// sound; Quest only plays the virtual-currency sound. Any other type throws.
        /// </summary>
        private void OnCurrencyPathFinishReached(CurrencyAnimationType currencyAnimationType, int animatedIconsCounter, bool popAnimation = true)
        {
            animationsData[(int) currencyAnimationType].ApplyStepController
                .ApplyStepAmount(animatedIconsCounter, popAnimation);

            RewardType rewardType;
            bool showSwallow = false;
            
            switch (currencyAnimationType)
            {
                case CurrencyAnimationType.Cash:
                    rewardType = RewardType.Cash;
                    showSwallow = true;
                    Instantiate(
                        explosionParticlePrefab,
                        animationsData[(int) currencyAnimationType].ParticlesParent)
                        .Show(
                            animationsData[(int) currencyAnimationType].GlowColor).FireAndForget();
                    break;
                case CurrencyAnimationType.Tokens:
                    rewardType = RewardType.VirtualCurrency;
                    showSwallow = true;
                    Instantiate(
                            explosionParticlePrefab,
                            animationsData[(int) currencyAnimationType].ParticlesParent)
                        .Show(
                            animationsData[(int) currencyAnimationType].GlowColor).FireAndForget();
                    break;
                case CurrencyAnimationType.Xp:
                    rewardType = RewardType.Xp;
                    showSwallow = true;
                    Instantiate(
                            explosionParticlePrefab,
                            animationsData[(int) currencyAnimationType].ParticlesParent)
                        .Show(
                            animationsData[(int) currencyAnimationType].GlowColor).FireAndForget();
                    break;
                case CurrencyAnimationType.Quest:
                    rewardType = RewardType.VirtualCurrency;
                    showSwallow = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(currencyAnimationType), currencyAnimationType, null);
            }
            
            Intent.PathFinishReachedSound?.Invoke(rewardType, showSwallow);
        }

        protected void AnimationEnded()
        {
            OnAnimationEnd();
        }

        /// <summary>
        /// Only forwards the click; subscribers to OnSkipAnimation decide what skipping does.
        /// </summary>
        private void OnSkipClicked()
        {
            OnSkipAnimation?.Invoke();
        }
    }

    /// <summary>
    /// Pairs a reward type with the path controller instantiated for it, so the animation loops can
    /// look up icons, cards and counters by that type.
    /// </summary>
    public class AnimationPathHolder
    {
        public readonly CurrencyAnimationType CurrencyAnimationType;
        public readonly PathAnimationController PathAnimationController;

        public AnimationPathHolder(CurrencyAnimationType currencyAnimationType, PathAnimationController pathAnimationController)
        {
            CurrencyAnimationType = currencyAnimationType;
            PathAnimationController = pathAnimationController;
        }
    }

    /// <summary>
    /// Inspector settings for one reward type: the counter that receives the icons, where
    /// explosions spawn, the flying icons and the card colors.
    /// </summary>
    [Serializable]
    public class CurrencyPathAnimationData
    {
        [SerializeField] private ApplyStepController applyStepController;
        [SerializeField] private RectTransform particlesParent;
        [SerializeField] private Image[] icons;
        [SerializeField] private Color glowColor;
        [SerializeField] private TMP_ColorGradient textColor;

        public ApplyStepController ApplyStepController => applyStepController;
        public Image[] Icons => icons;
        public Color GlowColor => glowColor;
        public TMP_ColorGradient TextColor => textColor;
        public RectTransform ParticlesParent => particlesParent;
        
        public void ResetIcons()
        {
            foreach (Image icon in icons)
            {
                icon.gameObject.SetActive(false);
            }
        }
    }
}
