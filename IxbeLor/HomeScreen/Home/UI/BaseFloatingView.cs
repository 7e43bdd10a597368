/*
 * Base view that raises OnRootClicked whenever its root button is clicked; callers attach and
 * detach that listener with paired SubscribeToEvents and UnsubscribeFromEvents calls. OnDisable
 * and ResetState both stop the timer view, and ResetState also clears and hides the background
 * image.
 */
using System;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Home.UI
{
    public abstract class BaseFloatingView : TouchListener
    {
        /// <summary>
        /// Starts with an empty handler, so OnRootClick can invoke it with no null check.
        /// </summary>
        public event Action OnRootClicked = () => { };

        [SerializeField] protected Image background;
        [SerializeField] protected Button rootButton;
        [SerializeField] protected TimerView timerView;
        
        protected virtual void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public virtual void SubscribeToEvents()
        {
            rootButton.onClick.AddListener(OnRootClick);
        }

        public virtual void UnsubscribeFromEvents()
        {
            rootButton.onClick.RemoveListener(OnRootClick);
        }

        public virtual void ResetState()
        {
            timerView.DisableTimerView();
            background.sprite = null;
            background.gameObject.SetActive(false);
        }

        protected virtual void OnRootClick()
        {
            OnRootClicked();
        }
    }
}
