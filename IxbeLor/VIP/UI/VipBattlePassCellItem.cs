/*
 * Presents one reward slot, free or VIP, inside a battle-pass row. Configure stores the reward
 * status, slot type, VIP state and passed flag, shows the matching lock, done icon or collect
 * button, and looks up the reward's sprite and amount gradient in rewardsData. Those stored fields
 * later decide which tooltip anchor and type a tap on the action button reports through
 * OnActionClicked. Collecting is guarded by a flag held by VipManager.Instance and shared by every
 * slot, and the animations play as named clips on the Animation components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.Tournaments.Data;
using IxbeLor.VIP.Communication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VipManager = IxbeLor.VIP.Managers.VipManager;

namespace IxbeLor.VIP.UI
{
    /// <summary>
    /// An inspector-set lookup entry: Configure takes the first entry whose RewardType matches the
    /// reward to pick its icon and amount text gradient.
    /// </summary>
    [Serializable]
    public class VipBattlePassCellRewardData
    {
        public RewardType RewardType;
        public Sprite Sprite;
        public TMP_ColorGradient AmountColorGradient;
    }

    public class VipBattlePassCellItem : MonoBehaviour
    {
        private const string VipBattlePassItemUnlockAnimName = "VipBattlePassItemUnlock";
        private const string VipBattlePassItemCollectButtonAnimName = "VipBattlePassItemCollectButton";
        private const string VipBattlePassItemShowAnimName = "VipBattlePassItemShow";
        private const string VipBattlePassActivateButtonShineAnimName = "VipBattlePassActivateButtonShine";

        [SerializeField] private Image rewardImage;
        [SerializeField] private TextMeshProUGUI rewardText;
        [SerializeField] private Image doneIcon;
        [SerializeField] private RectTransform doneIconRectTransform;
        [SerializeField] private Image lockIcon;
        [SerializeField] private Button actionButton;
        [SerializeField] private Button collectButton;
        [SerializeField] private GameObject starsParticleParent;
        [Header("Animation")] [SerializeField] private Animation animationItem;

        [SerializeField] private Animation collectButtonAnimation;

        [Header("Data")] [SerializeField] private List<VipBattlePassCellRewardData> rewardsData;

        [Header("Tooltip Targets")] 
        [SerializeField] private GameObject collectMoreTopLeft;
        [SerializeField] private GameObject collectedBottomLeft;
        [SerializeField] private GameObject collectMoreTopRight;
        [SerializeField] private GameObject unlockTopRight;
        [SerializeField] private GameObject activateVipBottomRight;

        /// <summary>
        /// Starts as an empty handler, so invoking it does nothing until a listener is added.
        /// </summary>
        public Action<(VipBattlePassItemType itemType, VipBattlePassTooltipType tooltipType, Vector3 position)>
            OnActionClicked =
                (((VipBattlePassItemType itemType, VipBattlePassTooltipType tooltipType, Vector3 position) a) => { });

        public Action OnCollectClicked = () => { };

        /// <summary>
        /// These hold the values from the last Configure call, and the tooltip rules read them; a
        /// tap before Configure sees default values.
        /// </summary>
        private VipBattlePassStatus _status;
        private VipBattlePassItemType _itemType;
        private bool _isVipActive;
        private bool _isPassed;

        void OnEnable()
        {
            actionButton.onClick.AddListener(OnActionClick);
            collectButton.onClick.AddListener(OnCollectClick);
        }

        void OnDisable()
        {
            actionButton.onClick.RemoveListener(OnActionClick);
            collectButton.onClick.RemoveListener(OnCollectClick);
        }

        /// <summary>
        /// Once set, the shared flag turns every slot's collect click into an early return until it
        /// is set back to false.
        /// </summary>
        private async void OnCollectClick()
        {
            if (VipManager.Instance.IsVipCellCollectInProgress)
            {
                return;
            }

            VipManager.Instance.IsVipCellCollectInProgress = true;
            // The collect button is swapped for the done icon before listeners are notified, so
            // the slot already looks collected when OnCollectClicked runs.
            collectButton.gameObject.SetActive(false);
            doneIconRectTransform.localScale = new Vector3(1.2f, 1.2f, 1f);
            doneIcon.gameObject.SetActive(true);
            OnCollectClicked?.Invoke();
            // Two 0.2 s steps pop the icon: from 1.2 it eases toward 0.9, then back toward 1, each
            // step lerping from the current scale.
            await TaskHelper.ProgressInTime(.2f,
                t => { doneIconRectTransform.localScale = Vector3.Lerp(doneIconRectTransform.localScale,
                    new Vector3(.9f, .9f, 1f), t); }, true);

            await TaskHelper.ProgressInTime(.2f,
                t => { doneIconRectTransform.localScale =
                    Vector3.Lerp(doneIconRectTransform.localScale, Vector3.one, t); }, true);
        }

        /// <summary>
        /// The VIP state picks which tooltip rules apply. Under both sets of rules, InProgress and
        /// Completed slots report no tooltip.
        /// </summary>
        void OnActionClick()
        {
            if (_isVipActive)
            {
                
                VipBattlePassTooltipsHandle();
            }
            else
            {
                FreeBattlePassTooltipsHandle();
            }
            
            
        }

        /// <summary>
        /// Rules when VIP is inactive: a locked free slot points to collect-more top left, whether
        /// passed or not. A locked VIP slot points to activate-VIP bottom right once passed, and to
        /// unlock top right before that. A revealed slot reports a collected tooltip at the
        /// bottom-left anchor, typed left or right by slot.
        /// </summary>
        void FreeBattlePassTooltipsHandle()
        {
            GameObject tooltipTarget = null;
            var tooltipType = VipBattlePassTooltipType.CollectMoreTopLeft;

            switch (_status)
            {
                case VipBattlePassStatus.Locked:
                    if (_isPassed)
                    {
                        if (_itemType == VipBattlePassItemType.Free)
                        {
                            tooltipTarget = collectMoreTopLeft;
                            tooltipType = VipBattlePassTooltipType.CollectMoreTopLeft;
                        }
                        else
                        {
                            tooltipTarget = activateVipBottomRight;
                            tooltipType = VipBattlePassTooltipType.ActivateVipBottomRight;
                        }
                    }
                    else
                    {
                        if (_itemType == VipBattlePassItemType.Free)
                        {
                            tooltipTarget = collectMoreTopLeft;
                            tooltipType = VipBattlePassTooltipType.CollectMoreTopLeft;
                        }
                        else
                        {
                            tooltipTarget = unlockTopRight;
                            tooltipType = VipBattlePassTooltipType.UnlockTopRight;
                        }
                    }

                    break;
                case VipBattlePassStatus.Revealed:
                    tooltipTarget = collectedBottomLeft;
                    tooltipType = _itemType == VipBattlePassItemType.Free
                        ? VipBattlePassTooltipType.CollectedBottomLeft
                        : VipBattlePassTooltipType.CollectedBottomRight;
                    break;
            }


            if (tooltipTarget != null)
            {
                OnInvokeTooltip(tooltipType, tooltipTarget);
            }
        }

        /// <summary>
        /// Rules when VIP is active: a locked slot not yet passed points to collect-more on its own
        /// side, left for free and right for VIP. A locked slot already passed reports nothing, and
        /// revealed slots follow the inactive-VIP rules.
        /// </summary>
        void VipBattlePassTooltipsHandle()
        {
            GameObject tooltipTarget = null;
            var tooltipType = VipBattlePassTooltipType.CollectMoreTopLeft;

            switch (_status)
            {
                case VipBattlePassStatus.Locked:

                    if (!_isPassed)
                    {
                        tooltipTarget = _itemType == VipBattlePassItemType.Free
                            ? collectMoreTopLeft
                            : collectMoreTopRight;
                        tooltipType = _itemType == VipBattlePassItemType.Free
                            ? VipBattlePassTooltipType.CollectMoreTopLeft
                            : VipBattlePassTooltipType.CollectMoreTopRight;
                    }

                    break;
                case VipBattlePassStatus.Revealed:
                    tooltipTarget = collectedBottomLeft;
                    tooltipType = _itemType == VipBattlePassItemType.Free
                        ? VipBattlePassTooltipType.CollectedBottomLeft
                        : VipBattlePassTooltipType.CollectedBottomRight;
                    break;
            }

            if (tooltipTarget != null)
            {
                OnInvokeTooltip(tooltipType, tooltipTarget);
            }
        }

        /// <summary>
        /// The anchor's local position is turned into world space through its parent. Any exception
        /// from that or from a listener is logged as an error instead of escaping the click.
        /// </summary>
        void OnInvokeTooltip(VipBattlePassTooltipType tooltipType, GameObject target)
        {
            try
            {
                OnActionClicked?.Invoke((_itemType, tooltipType,
                    target.transform.parent.TransformPoint(target.transform.localPosition)));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Taps rely on this having run, because it stores the state the tooltip rules read. Locked
        /// shows a lock only on a VIP slot while VIP is inactive, InProgress shows nothing,
        /// Completed shows the collect button, and Revealed shows the done icon.
        /// </summary>
        public void Configure(VipBattlePassReward passReward, VipBattlePassItemType itemType, bool isVipActive,
            bool isPassed)
        {
            // Star particles are turned off on every configure.
            starsParticleParent.gameObject.SetActive(false);
            _status = passReward.Status;
            _itemType = itemType;
            _isVipActive = isVipActive;
            _isPassed = isPassed;
            switch (_status)
            {
                case VipBattlePassStatus.Locked:
                    if (!_isVipActive)
                    {
                        lockIcon.gameObject.SetActive(_itemType == VipBattlePassItemType.Vip);
                    }
                    else
                    {
                        lockIcon.gameObject.SetActive(false);
                    }

                    doneIcon.gameObject.SetActive(false);
                    collectButton.gameObject.SetActive(false);

                    break;
                case VipBattlePassStatus.InProgress:
                    lockIcon.gameObject.SetActive(false);
                    doneIcon.gameObject.SetActive(false);
                    collectButton.gameObject.SetActive(false);

                    break;
                case VipBattlePassStatus.Completed:
                    lockIcon.gameObject.SetActive(false);
                    doneIcon.gameObject.SetActive(false);
                    collectButton.gameObject.SetActive(true);
                    break;
                case VipBattlePassStatus.Revealed:
                    lockIcon.gameObject.SetActive(false);
                    doneIcon.gameObject.SetActive(true);
                    collectButton.gameObject.SetActive(false);
                    break;
            }

            // If rewardsData has no entry for this reward type, FirstOrDefault returns null. The
            // ?. then leaves both the gradient and the sprite null, while the image stays enabled.
            rewardText.text = passReward.Reward.Type.GetHumanizedBalanceAmountText(passReward.Reward.Amount);
            rewardText.colorGradientPreset = rewardsData.FirstOrDefault(data => data.RewardType == passReward.Reward.Type)?.AmountColorGradient;
            rewardImage.sprite = rewardsData.FirstOrDefault(data => data.RewardType == passReward.Reward.Type)?.Sprite;
            rewardImage.enabled = true;
        }

        /// <summary>
        /// PlayAsync takes no token, so cancellation is checked only between the clips. A passed
        /// slot follows the unlock clip with the collect-button clip.
        /// </summary>
        public async Task ShowUnlockAnimation(CancellationToken cancellationToken)
        {
            try
            {
                await animationItem.PlayAsync(VipBattlePassItemUnlockAnimName);
                cancellationToken.ThrowIfCancellationRequested();
                if (_isPassed)
                {
                    await animationItem.PlayAsync(VipBattlePassItemCollectButtonAnimName);
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Debug.LogWarning(operationCanceledException);
            }
        }

        /// <summary>
        /// Plays the item's collect-button clip and then the button's shine clip, one after the
        /// other.
        /// </summary>
        public async Task ShowCollectButtonAnimation()
        {
            try
            {
                await animationItem.PlayAsync(VipBattlePassItemCollectButtonAnimName);
                await collectButtonAnimation.PlayAsync(VipBattlePassActivateButtonShineAnimName);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Debug.LogWarning(operationCanceledException);
            }
        }

        /// <summary>
        /// The delay is in milliseconds. A cancelled wait, or a cancellation seen right after it,
        /// skips the show clip and is logged as a warning.
        /// </summary>
        public async Task ShowItemAnimationAsync(int delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                await animationItem.PlayAsync(VipBattlePassItemShowAnimName);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Debug.LogWarning(operationCanceledException);
            }
        }

        /// <summary>
        /// Showing and hiding work through scale rather than SetActive, so the object stays active
        /// and the button listeners added in OnEnable stay registered.
        /// </summary>
        public void ShowItem()
        {
            ((RectTransform)gameObject.transform).localScale = Vector3.one;
        }

        public void HideItem()
        {
            ((RectTransform)gameObject.transform).localScale = Vector3.zero;
        }

        /// <summary>
        /// Hides the slot and re-enables the lock Image component. Whether the lock is actually
        /// seen still depends on its GameObject, which Configure toggles.
        /// </summary>
        public void ResetItem()
        {
            HideItem();
            lockIcon.enabled = true;
        }
    }
}
