/*
 * View for the stamps info popup. It starts a countdown from the intent's end date when
 * initialized. It turns stamp-it and close button clicks into StampItClicked and CloseClicked,
 * which the controller maps to a true or false result.
 */
using System;
using IxbeLor.Core.UI;
using IxbeLor.Stamps.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Stamps.Views
{
    public class StampsInfoPopupView : IxbeLor.Core.Navigation.NavView<StampsInfoPopupControllerIntent>
    {
        public event Action StampItClicked = () => { };
        public event Action CloseClicked = () => { };

        #region serizalized

        [SerializeField] private Button stampItButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private TimerView timerView;
        #endregion
        
        #region override methods

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            stampItButton.onClick.AddListener(OnStampItClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        /// <summary>
        /// Removes the same listeners added above, so reopening the view does not double them.
        /// </summary>
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            stampItButton.onClick.RemoveListener(OnStampItClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
        }
        public override void Initialize()
        {
            base.Initialize();
            
            // Initialize runs after the intent is set, so Intent.TimerEndDate is available here.
            timerView.Init(Intent.TimerEndDate);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Called by the controller's Dispose after closing, to stop the countdown.
        /// </summary>
        public void DisableTimerView()
        {
            timerView.DisableTimerView();
        }
        #endregion
        
        #region private methods

        private void OnStampItClicked()
        {
            StampItClicked.Invoke();
        }
        
        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        #endregion
    }
}
