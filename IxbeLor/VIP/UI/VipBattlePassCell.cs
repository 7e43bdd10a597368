/*
 * Drives one row of the VIP battle pass list: a crown marker with a fill slider, flanked by a free
 * reward item and a VIP reward item. Configure compares the row's meta-game number with the
 * current one to set the fill, the crown text and the crown sprite, then passes the reward data on
 * to both items. Clicks from the items and from the crown button are raised again through public
 * actions, together with this row, so a list owner can tell which row fired. The async Show
 * methods run item and crown animations, and several of them log cancellation as a warning instead
 * of rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.VIP.Communication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VipManager = IxbeLor.VIP.Managers.VipManager;
using DynamicVerticalScrollRect = IxbeLor.Core.UI.DynamicVerticalScrollRect;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassCell : MonoBehaviour, DynamicVerticalScrollRect.IDynamicScrollRectItem
    {
        private const string VipBattlePassCellCrownScaleAnimName = "VipBattlePassCellCrownScale";

        [Header("UI")]
        [SerializeField] private VipBattlePassCellItem freeItem;
        [SerializeField] private VipBattlePassCellItem vipItem;
        [SerializeField] private Image crownBgFillImage;
        [SerializeField] private Image placedCrownImage;
        [SerializeField] private TextMeshProUGUI placedCrownText;
        [SerializeField] private Button crownActionButton;
        [SerializeField] private UnityEngine.UI.Slider slider;
        [SerializeField] private Animation crownAnimation;

        [Header("Tooltip Targets")]
        [SerializeField] private GameObject collectMoreTopCenter;

        [Header("Data")]
        [SerializeField] private Sprite defaultCrownSprite;
        [SerializeField] private Sprite placedCrownSprite;

        /// <summary>
        /// Raised with the slot type, tooltip type and anchor world position from either reward
        /// item, plus this row.
        /// </summary>
        public Action<(VipBattlePassItemType, VipBattlePassTooltipType, Vector3), DynamicVerticalScrollRect.IDynamicScrollRectItem>
            OnItemClicked;
        
        public Action<VipBattlePassItemType, DynamicVerticalScrollRect.IDynamicScrollRectItem> OnCollectClicked;
        public Action<Vector3, DynamicVerticalScrollRect.IDynamicScrollRectItem> OnCrownClicked;
        
        public int DataIndex { get; set; }

        /// <summary>
        /// Handlers are added here and removed in OnDisable as a matched pair. Without the removal,
        /// each re-enable would add another handler, and one click would fire the row events more
        /// than once.
        /// </summary>
        void OnEnable()
        {
            freeItem.OnActionClicked += OnCellItemClicked;
            freeItem.OnCollectClicked += OnFreeCollectClicked;
            vipItem.OnActionClicked += OnCellItemClicked;
            vipItem.OnCollectClicked += OnVipCollectClicked;
            
            crownActionButton.onClick.AddListener(OnCrownClick);
        }

        void OnDisable()
        {
            freeItem.OnActionClicked -= OnCellItemClicked;
            freeItem.OnCollectClicked -= OnFreeCollectClicked;
            vipItem.OnActionClicked -= OnCellItemClicked;
            vipItem.OnCollectClicked -= OnVipCollectClicked;
            
            crownActionButton.onClick.RemoveListener(OnCrownClick);
        }

        void OnFreeCollectClicked()
        {
            OnCollectClicked?.Invoke(VipBattlePassItemType.Free, this);
        }
        
        void OnVipCollectClicked()
        {
            OnCollectClicked?.Invoke(VipBattlePassItemType.Vip, this);
        }

        void OnCellItemClicked((VipBattlePassItemType bonusType, VipBattlePassTooltipType tooltipType, Vector3 position) data) 
        {
            OnItemClicked?.Invoke(data, this);
        }

        void OnCrownClick()
        {
            // Passing the anchor's local position through its parent's TransformPoint gives the
            // anchor's world position, which is sent out with this row.
            OnCrownClicked?.Invoke(
                collectMoreTopCenter.transform.parent.TransformPoint(collectMoreTopCenter.transform.localPosition), this);
        }
        
        public GameObject GameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Returns the row to a blank state: no crown text, no fill, the default crown sprite, the
        /// slider at 0, and both items hidden at zero scale.
        /// </summary>
        public void ResetItem()
        {
            placedCrownText.text = "";
            crownBgFillImage.enabled = false;
            placedCrownImage.sprite = defaultCrownSprite;

            vipItem.ResetItem();
            freeItem.ResetItem();
            slider.value = 0;
        }

        public void Configure(VipBattlePassProgress vipBattlePassProgress, int currentMetagameNumber,
            bool isVipActive)
        {
            // Example with current meta 5: row meta 3 is passed (fill on, slider 1, no text,
            // default sprite). Row meta 5 is current (fill on, slider 1, text 5, placed sprite).
            // Row meta 7 is neither (fill off, slider 0, text 7, placed sprite).
            var isPassed = vipBattlePassProgress.MetagameNumber < currentMetagameNumber;
            var isCurrentMeta = currentMetagameNumber == vipBattlePassProgress.MetagameNumber;

            crownBgFillImage.enabled = isCurrentMeta || isPassed;
            slider.value = crownBgFillImage.enabled ? 1 : 0;

            // Meta-game number 0 always shows the blank default crown, whatever the current number
            // is.
            if (vipBattlePassProgress.MetagameNumber == 0)
            {
                placedCrownText.text = "";
                placedCrownImage.sprite = defaultCrownSprite;
            }
            else
            {
                placedCrownText.text = isPassed ? "" : vipBattlePassProgress.MetagameNumber.ToString();
                placedCrownImage.sprite = isPassed ? defaultCrownSprite : placedCrownSprite;
            }

            freeItem.Configure(vipBattlePassProgress.FreeReward, VipBattlePassItemType.Free, isVipActive, isPassed);
            vipItem.Configure(vipBattlePassProgress.VipReward, VipBattlePassItemType.Vip, isVipActive, isPassed);
        }

        /// <summary>
        /// Only the VIP item plays the unlock animation.
        /// </summary>
        public async Task ShowUnlockAnimation(CancellationToken cancellationToken)
        {
            await vipItem.ShowUnlockAnimation(cancellationToken);
        }

        /// <summary>
        /// The free item's animation always plays, and the VIP item's joins it only when VIP is
        /// active. Both run in parallel, so the call ends when the slower one finishes.
        /// </summary>
        public async Task ShowCollectButtonAnimation(bool isVipActive)
        {
            var tasks = new List<Task> { freeItem.ShowCollectButtonAnimation() };
            if (isVipActive)
            {
                tasks.Add(vipItem.ShowCollectButtonAnimation());
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Delays are milliseconds, so free 0 and VIP 150 starts the VIP animation 150 ms after the
        /// free one.
        /// </summary>
        public async Task ShowItemsAnimationAsync(int freeDelay, int vipDelay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.WhenAll(new[]
                {
                    freeItem.ShowItemAnimationAsync(freeDelay, cancellationToken),
                    vipItem.ShowItemAnimationAsync(vipDelay, cancellationToken)
                });
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Debug.LogWarning(operationCanceledException);
            }
        }

        public void ShowItems()
        {
            freeItem.ShowItem();
            vipItem.ShowItem();
        }

        public void HideItems()
        {
            freeItem.HideItem();
            vipItem.HideItem();
        }

        public async Task ShowFill(bool animated, CancellationToken ct)
        {
            var targetValue = 1f;
            if (animated)
            {
                const float showFillAnimDuration = .3f;
                // The slider is set back to 0 first, so the animation starts empty even if
                // Configure already filled it.
                slider.value = 0;
                crownBgFillImage.enabled = true;
                // Each tick lerps from the slider's current value rather than from 0, so the fill
                // moves fast at first and slows as it nears 1.
                await TaskHelper.ProgressInTime(showFillAnimDuration,
                    t => { slider.value = Mathf.Lerp(slider.value, targetValue, t); },
                    true, ct);
            }
            else
            {
                crownBgFillImage.enabled = true;
                slider.value = targetValue;
            }
        }

        public async Task ShowCrown(bool animated, CancellationToken ct)
        {
            if (animated)
            {
                try
                {
                    // This is half the crown clip's length in milliseconds: a 0.6 s clip gives
                    // 300. The sprite swap therefore lands midway through the scale animation.
                    var timerDelay = (int)(crownAnimation.GetClip(VipBattlePassCellCrownScaleAnimName).length / 2 *
                                     1000);

                    await Task.WhenAll(new List<Task>
                    {
                        PlacedCrownImage(timerDelay, ct),
                        crownAnimation.PlayAsync(VipBattlePassCellCrownScaleAnimName)
                    });
                }
                catch (OperationCanceledException e)
                {
                    Debug.LogWarning(e);
                }
            }
            else
            {
                await PlacedCrownImage(0, ct);
            }
        }

        /// <summary>
        /// Sets the crown back to its default sprite with no number. Any exception, cancellation
        /// included, is logged and leaves the crown unchanged.
        /// </summary>
        private async Task PlacedCrownImage(int delay, CancellationToken ct)
        {
            try
            {
                await Task.Delay(delay, ct);
                placedCrownText.text = "";
                placedCrownImage.sprite = defaultCrownSprite;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }
}
