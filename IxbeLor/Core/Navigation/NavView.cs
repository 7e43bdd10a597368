/*
 * Generic view that carries a typed intent and wraps showing and closing with four lifecycle
 * events that its controller listens to. Showing raises load-started, activates the object, plays
 * the optional animator's show animation and then raises load-finished; closing raises
 * unload-started, plays the close animation, deactivates and raises unload-finished.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class NavView<T> : BaseView where T : class, new()
    {
        [SerializeField] protected Animator animator;

        protected T Intent;

        public void SetIntent(T intent)
        {
            Intent = intent;
        }

        public override async Task ShowAsync()
        {
            this.TriggerViewLoadStarted();
            
            // SetActive before animation triggered, bugfixing "canvas redered not on first frame".
            gameObject.SetActive(true);
        
            // Without an animator nothing is awaited, so both load events fire before ShowAsync
            // returns.
            if (animator != null)
            {
                await ShowAnimation();
            }

            this.TriggerViewLoadFinished();
        }

        public override async Task CloseAsync()
        {
            this.TriggerViewUnloadStarted();
    
            if (animator != null)
            {
                await CloseAnimation();
            }
        
            // Deactivation waits until the close animation has finished, so the animation plays on
            // an active object.
            gameObject.SetActive(false);                
            
            this.TriggerViewUnloadFinished();
        }

        /// <summary>
        /// Each event starts with an empty handler, so the Trigger methods can invoke it without a
        /// null check even when nothing is subscribed.
        /// </summary>
        public event Action ViewLoadStarted = () => { };
        public event Action ViewLoadFinished = () => { };
        public event Action ViewUnloadStarted = () => { };
        public event Action ViewUnloadFinished = () => { };

        public virtual void SubscribeToUiEvents()
        {
        }

        public virtual void UnsubscribeFromUiEvents()
        {
        }

        protected virtual async Task ShowAnimation()
        {
            await animator.ShowAnimation();
        }

        protected virtual async Task CloseAnimation()
        {
            await animator.CloseAnimation();
        }

        protected void TriggerViewLoadStarted()
        {
            ViewLoadStarted();
        }

        protected void TriggerViewLoadFinished()
        {
            ViewLoadFinished();
        }

        protected void TriggerViewUnloadStarted()
        {
            ViewUnloadStarted();
        }

        protected void TriggerViewUnloadFinished()
        {
            ViewUnloadFinished();
        }
    }
}
