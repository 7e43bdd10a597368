/*
 * An overlay that holds the battle pass tooltips, one GameObject per tooltip type, and keeps a
 * single pending hide timer. ShowTooltip moves the chosen tooltip to a world position, activates
 * it and schedules a hide after four seconds. ShowSafeTooltip first fills in the safe tooltip's
 * reward text. A new timed show cancels the previous timer, which makes the earlier tooltip hide
 * at once. Any touch on screen hides every tooltip through ResetAll, and Awake starts them all
 * hidden.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.VIP.Communication;
using TMPro;
using UnityEngine;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassTooltipsView : TouchListener
    {
        /// <summary>
        /// Milliseconds before a shown tooltip hides itself.
        /// </summary>
        private const int HideDelay = 4000;

        [SerializeField] 
        private GameObject collectMoreTopLeftTooltip;
        [SerializeField] 
        private GameObject collectedBottomLeftTooltip;
        [SerializeField] 
        private GameObject collectedBottomRightTooltip;
        [SerializeField] 
        private GameObject collectMoreTopCenterTooltip;
        [SerializeField] 
        private GameObject activateVipBottomRightTooltip;
        [SerializeField] 
        private GameObject collectMoreTopRightTooltip;
        [SerializeField] 
        private GameObject unlockTopRightTooltip;
        [SerializeField] 
        private GameObject safeTopRightTooltip;
        [SerializeField] 
        private TextMeshProUGUI safeRewardText;
        
        /// <summary>
        /// Source for the single pending hide timer. It is replaced on each new timed show, and
        /// ResetAll cancels and clears it.
        /// </summary>
        private CancellationTokenSource _hideCancellationSource;

        private void Awake()
        {
            ResetAll();
        }

        /// <summary>
        /// Builds text such as "Up to &lt;amount&gt; Cash", with the amount text coming from the
        /// reward type's formatter. A type not in the switch keeps only "Up to &lt;amount&gt; ",
        /// trailing space included.
        /// </summary>
        public void ShowSafeTooltip(VipBattlePassTooltipType type, Vector3 worldPosition, VipBattlePassReward vipBattlePassReward)
        {
            string tooltipText = "Up to " + vipBattlePassReward.Reward.Type.GetHumanizedBalanceAmountText(vipBattlePassReward.Reward.Amount) + " ";
            switch (vipBattlePassReward.Reward.Type)
            {
                case RewardType.Cash:
                    tooltipText += "Cash";
                    break;
                case RewardType.VirtualCurrency:
                    tooltipText += "Tokens";
                    break;
                case RewardType.BonusCash:
                    tooltipText += "Bonus Cash";
                    break;
                case RewardType.Xp:
                    tooltipText += "Xp";
                    break;
            }
            safeRewardText.text = tooltipText;
            ShowTooltip(type, worldPosition);
        }
        
        /// <summary>
        /// The world point is converted into this view's local space and written as each tooltip's
        /// localPosition, so it lines up only when the tooltip's parent is this view's transform.
        /// </summary>
        public void ShowTooltip(VipBattlePassTooltipType type, Vector3 worldPosition)
        {
            Vector3 newPosition = gameObject.transform.InverseTransformPoint(worldPosition);
            // Records whether the tooltip was already showing before it is activated, which
            // decides below whether a new hide timer starts.
            bool active = false;
            switch (type)
            {
                case VipBattlePassTooltipType.CollectMoreTopLeft:
                    collectMoreTopLeftTooltip.gameObject.transform.localPosition = newPosition;
                    active = collectMoreTopLeftTooltip.gameObject.activeSelf;
                    collectMoreTopLeftTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.CollectedBottomLeft:
                    collectedBottomLeftTooltip.gameObject.transform.localPosition = newPosition;
                    active = collectedBottomLeftTooltip.gameObject.activeSelf;
                    collectedBottomLeftTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.CollectMoreTopCenter:
                    collectMoreTopCenterTooltip.gameObject.transform.localPosition = newPosition;
                    active = collectMoreTopCenterTooltip.gameObject.activeSelf;
                    collectMoreTopCenterTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.ActivateVipBottomRight:
                    activateVipBottomRightTooltip.gameObject.transform.localPosition = newPosition;
                    active = activateVipBottomRightTooltip.gameObject.activeSelf;
                    activateVipBottomRightTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.CollectMoreTopRight:
                    collectMoreTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    active = collectMoreTopRightTooltip.gameObject.activeSelf;
                    collectMoreTopRightTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.UnlockTopRight:
                    unlockTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    active = unlockTopRightTooltip.gameObject.activeSelf;
                    unlockTopRightTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.SafeTopRight:
                    safeTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    active = safeTopRightTooltip.gameObject.activeSelf;
                    safeTopRightTooltip.gameObject.SetActive(true);
                    break;
                case VipBattlePassTooltipType.CollectedBottomRight:
                    collectedBottomRightTooltip.gameObject.transform.localPosition = newPosition;
                    active = collectedBottomRightTooltip.gameObject.activeSelf;
                    collectedBottomRightTooltip.gameObject.SetActive(true);
                    break;
            }

            if (active)
            {
                Debug.Log("");
            }

            // Only a tooltip that was hidden starts a timer; re-showing one already on screen
            // leaves any pending timer as it is. Cancelling the old source ends the previous delay
            // early, so the earlier tooltip hides straight away. The linked token also ends the
            // delay when AppCloseCT fires.
            if (!active)
            {
                _hideCancellationSource?.Cancel();
                _hideCancellationSource = new CancellationTokenSource();
                var taskToken = CancellationTokenSource.CreateLinkedTokenSource(_hideCancellationSource.Token, GameServiceManager.Instance.AppCloseCT).Token;
                HideTooltip(type, HideDelay, taskToken).FireAndForget();
            }
        }
        
        /// <summary>
        /// Moves the tooltip back to the origin and deactivates it; a type not listed does nothing.
        /// </summary>
        private void HideTooltip(VipBattlePassTooltipType type)
        {
            Vector3 newPosition = Vector3.zero;
            switch (type)
            {
                case VipBattlePassTooltipType.CollectMoreTopLeft:
                    collectMoreTopLeftTooltip.gameObject.transform.localPosition = newPosition;
                    collectMoreTopLeftTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.CollectedBottomLeft:
                    collectedBottomLeftTooltip.gameObject.transform.localPosition = newPosition;
                    collectedBottomLeftTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.CollectMoreTopCenter:
                    collectMoreTopCenterTooltip.gameObject.transform.localPosition = newPosition;
                    collectMoreTopCenterTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.ActivateVipBottomRight:
                    activateVipBottomRightTooltip.gameObject.transform.localPosition = newPosition;
                    activateVipBottomRightTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.CollectMoreTopRight:
                    collectMoreTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    collectMoreTopRightTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.UnlockTopRight:
                    unlockTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    unlockTopRightTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.SafeTopRight:
                    safeTopRightTooltip.gameObject.transform.localPosition = newPosition;
                    safeTopRightTooltip.gameObject.SetActive(false);
                    break;
                case VipBattlePassTooltipType.CollectedBottomRight:
                    collectedBottomRightTooltip.gameObject.transform.localPosition = newPosition;
                    collectedBottomRightTooltip.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Any touch anywhere hides all tooltips, including one that was just shown.
        /// </summary>
        protected override void OnAnyTouchBegan(Vector2 screenPoint)
        {
            ResetAll();
        }

        /// <summary>
        /// However the delay ends (timeout, cancellation or any other exception), control falls
        /// through to the hide, so every started timer hides its tooltip.
        /// </summary>
        private async Task HideTooltip(VipBattlePassTooltipType type, int delay, CancellationToken ct)
        {
            try
            {
                await Task.Delay(delay, ct);
            }
            catch (OperationCanceledException)
            {
                
            }
            catch (Exception)
            {
                
            }
            HideTooltip(type);
        }

        /// <summary>
        /// Cancels the pending timer before hiding everything. Cancelling makes that timer run its
        /// own hide, which repeats what this method does. Positions return to zero and all eight
        /// tooltips are deactivated.
        /// </summary>
        private void ResetAll()
        {
            Vector3 newPosition = Vector3.zero;
            _hideCancellationSource?.Cancel();
            _hideCancellationSource = null;
            collectMoreTopLeftTooltip.gameObject.transform.localPosition = newPosition;
            collectedBottomLeftTooltip.gameObject.transform.localPosition = newPosition;
            collectMoreTopCenterTooltip.gameObject.transform.localPosition = newPosition;
            activateVipBottomRightTooltip.gameObject.transform.localPosition = newPosition;
            collectMoreTopRightTooltip.gameObject.transform.localPosition = newPosition;
            unlockTopRightTooltip.gameObject.transform.localPosition = newPosition;
            safeTopRightTooltip.gameObject.transform.localPosition = newPosition;
            collectedBottomRightTooltip.gameObject.transform.localPosition = newPosition;

            collectMoreTopLeftTooltip.gameObject.SetActive(false);
            collectedBottomLeftTooltip.gameObject.SetActive(false);
            collectMoreTopCenterTooltip.gameObject.SetActive(false);
            activateVipBottomRightTooltip.gameObject.SetActive(false);
            collectMoreTopRightTooltip.gameObject.SetActive(false);
            unlockTopRightTooltip.gameObject.SetActive(false);
            safeTopRightTooltip.gameObject.SetActive(false);
            collectedBottomRightTooltip.gameObject.SetActive(false);
        }
    }
}
