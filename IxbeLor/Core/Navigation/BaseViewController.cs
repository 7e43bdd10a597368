/*
 * Defines the contract every navigable controller implements: Show takes an untyped intent, Close
 * and CloseAsync hide the view, and four protected load and unload hooks let a subclass react to
 * its view's lifecycle, with the base hooks keeping the visibility flag current.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxbeLor.Core.Navigation
{
    public abstract class BaseViewController : MonoBehaviour, IDisposable
    {
        public bool IsVisibleOnScreen;

        public abstract void Show(object intent);

        public abstract void Close();

        public abstract Task CloseAsync();

        protected abstract void SetControllerIntent(object intent);

        protected virtual void OnViewLoadStarted()
        {
        }

        protected virtual void OnViewLoadFinished()
        {
            IsVisibleOnScreen = true;
        }

        protected virtual void OnViewUnloadStarted()
        {
            IsVisibleOnScreen = false;
        }

        protected virtual void OnViewUnloadFinished()
        {
        }

        protected virtual void SubscribeToEvents()
        {
        }

        protected virtual void UnsubscribeFromEvents()
        {
        }

        /// <summary>
        /// Disposal only drops event subscriptions; it does not close the view.
        /// </summary>
        public virtual void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
