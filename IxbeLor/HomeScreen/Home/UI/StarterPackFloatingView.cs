/*
 * A starter pack floating whose Show starts a countdown and activates the object; when the
 * countdown ends, its callback calls Show again with the same end date. Hide resets only when the
 * object is active in the hierarchy, and ResetState stops the timer and deactivates it.
 */
using System;
using IxbeLor.Challenges.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class StarterPackFloatingView : BaseFloatingView
    {
        private void OnEnable()
        {
            SubscribeToEvents();
        }

        private void OnDisable()
        {
            UnsubscribeFromEvents();
        }

        public void Show(DateTime endDate)
        {
            timerView.Init(endDate, () => Show(endDate));
            
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            if (gameObject.activeInHierarchy)
            {
                ResetState();
            }
        }

        public override void ResetState()
        {
            timerView.DisableTimerView();
            
            gameObject.SetActive(false);
        }
    }
}
