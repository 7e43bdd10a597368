/*
 * Shows a timed tooltip beside a booster icon. Initialize snaps the tooltip to the icon's
 * position, shifts it up and right by fixed offsets, and starts a timer toward TimerEndDate that
 * is given the view's Close method. Both the close button and the full-screen blocker button raise
 * CloseClicked, and ResetState stops the timer.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleBoosterTooltipViewIntent
    {
        public DateTime TimerEndDate;
        /// <summary>
        /// Holds a position, not a Transform; only its x and y are read.
        /// </summary>
        public Vector3 BoosterIconTransform;
    }

    public class TrophyRoyaleBoosterTooltipPopupView : NavView<TrophyRoyaleBoosterTooltipViewIntent>
    {
        /// <summary>
        /// Local-space offsets added after snapping to the icon, so the tooltip sits above and to
        /// the right of it.
        /// </summary>
        const float TooltipOffsetY = 350;
        const float TooltipOffsetX = 190;

        public event Action CloseClicked = () => { };

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button inputBlocker;

        [SerializeField]
        private GameObject tooltip;

        [SerializeField]
        private TimerView timerView;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseClicked);
            inputBlocker.onClick.AddListener(OnCloseClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            inputBlocker.onClick.RemoveListener(OnCloseClicked);
        }

        public override void ResetState()
        {
            base.ResetState();
            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            base.Initialize();
            // The two-argument Vector3 constructor sets z to 0, so the icon's depth is dropped.
            tooltip.transform.position = new Vector3(Intent.BoosterIconTransform.x, Intent.BoosterIconTransform.y);
            // For example, a snapped local position of (100, -200) ends at (290, 150).
            var tooltipOffset = new Vector3((tooltip.transform.localPosition.x + TooltipOffsetX),
                (tooltip.transform.localPosition.y + TooltipOffsetY));
            tooltip.transform.localPosition = tooltipOffset;
            // Close is passed to the timer as a callback, and no third argument is supplied.
            timerView.Init(Intent.TimerEndDate, Close, null);
        }

        private void OnCloseClicked()
        {
            CloseClicked();
        }
    }
}
