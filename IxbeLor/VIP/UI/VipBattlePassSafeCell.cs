/*
 * A cell in a dynamic vertical scroll list that shows the VIP safe as locked or unlocked, plus a
 * collect button for the grand prize. Configure sets the cell's state from VIP status and grand
 * prize status. Taps go upward through OnItemClicked and OnSafeCollectClicked, which the owner
 * assigns, with the cell itself as sender. ResetItem returns the cell to a neutral state before
 * reuse.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.UI;
using IxbeLor.Managers;
using IxbeLor.VIP.Communication;
using IxbeLor.VIP.Data;
using IxbeLor.VIP.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DynamicVerticalScrollRect = IxbeLor.Core.UI.DynamicVerticalScrollRect;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassSafeCell : MonoBehaviour, DynamicVerticalScrollRect.IDynamicScrollRectItem
    {
        private const string SafeCellCollectButtonAnimName = "SafeCellCollectButton";
        private const string SafeCellCollectButtonIdleAnimName = "SafeCellCollectButtonIdle";

        [SerializeField] 
        private GameObject enabledSafe;
        [SerializeField] 
        private GameObject disabledSafe;
        
        [SerializeField] 
        private Button actionButton;

        [SerializeField] 
        private Button collectButton;
        [SerializeField] 
        private Animation animation;
        
        [Header("Tooltip Targets")]
        [SerializeField] 
        private GameObject unlockTopRight;
        [SerializeField] 
        private GameObject safeTopRight;
        
        /// <summary>
        /// Carries the tooltip type, the world position of its anchor and the sender cell.
        /// </summary>
        public Action<(VipBattlePassTooltipType, Vector3), DynamicVerticalScrollRect.IDynamicScrollRectItem> OnItemClicked;
        public Action<VipBattlePassItemType, DynamicVerticalScrollRect.IDynamicScrollRectItem> OnSafeCollectClicked;
        
        /// <summary>
        /// Index of the data item this cell shows, set from outside.
        /// </summary>
        public int DataIndex { get; set; }


        /// <summary>
        /// Set in Configure; decides which tooltip a tap on the safe asks for.
        /// </summary>
        private bool _isVipActive;

        
        private void OnEnable()
        {
            actionButton.onClick.AddListener(OnActionClick);
            collectButton.onClick.AddListener(OnCollectClicked);
        }

        private void OnDisable()
        {
            actionButton.onClick.RemoveListener(OnActionClick);
            collectButton.onClick.RemoveListener(OnCollectClicked);
        }
        
        /// <summary>
        /// The anchor's world position comes from its parent's TransformPoint on its local
        /// position. A VIP player gets the safe tooltip; others get the unlock tooltip.
        /// </summary>
        private void OnActionClick()
        {
            if (_isVipActive)
            {
                OnItemClicked?.Invoke((VipBattlePassTooltipType.SafeTopRight, safeTopRight.transform.parent.TransformPoint(safeTopRight.transform.localPosition)), this);
            }
            else
            {
                OnItemClicked?.Invoke((VipBattlePassTooltipType.UnlockTopRight, unlockTopRight.transform.parent.TransformPoint(unlockTopRight.transform.localPosition)), this);
            }
        }
        
        /// <summary>
        /// The in-progress flag lives on the VipManager instance, so while it stays set it blocks
        /// collect taps on every cell. The button is hidden before the callback so it cannot be
        /// pressed twice.
        /// </summary>
        private async void OnCollectClicked()
        {
            if (LazySingleton<VipManager>.Instance.IsVipCellCollectInProgress)
            {
                return;
            }
            
            LazySingleton<VipManager>.Instance.IsVipCellCollectInProgress = true;
            
            collectButton.gameObject.SetActive(false);
            OnSafeCollectClicked?.Invoke(VipBattlePassItemType.Vip, this);
        }


        public void Configure(
            bool isVipActive,
            VipBattlePassStatus grandPrizeStatus,
            string passId
        )
        {
            _isVipActive = isVipActive;

            enabledSafe.gameObject.SetActive(_isVipActive);
            disabledSafe.gameObject.SetActive(!_isVipActive);
            
            // The first time a completed pass with a given id is configured, the collect animation
            // plays and the id is stored in preferences. Later calls for the same id just show the
            // button, and any other status hides it.
            if (grandPrizeStatus == VipBattlePassStatus.Completed && passId != LazySingleton<Core.Data.Preferences>.Instance.VipBattlePassId)
            {
                animation.Play(SafeCellCollectButtonAnimName);
                LazySingleton<Core.Data.Preferences>.Instance.VipBattlePassId = passId;
            }
            else if (grandPrizeStatus == VipBattlePassStatus.Completed)
            {
                collectButton.gameObject.SetActive(true);
            }
            else
            {
                collectButton.gameObject.SetActive(false);
            }
        }
        
        public GameObject GameObject()
        {
            return gameObject;
        }
        
        /// <summary>
        /// Hides the button and plays the idle animation, so a recycled cell does not carry over a
        /// previous row's collect state.
        /// </summary>
        public void ResetItem()
        {
            collectButton.gameObject.SetActive(false);
            animation.Play(SafeCellCollectButtonIdleAnimName);
        }
    }
}
