using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class BaseView : MonoBehaviour
    {
        /// <summary>
        /// Set only by Suspend and Resume, so overrides must call base to keep it accurate.
        /// </summary>
        protected bool IsSuspended;

        /// <summary>
        /// Called when app goes background, but this screen was visible.
        /// In AdManager/IAPManager there is some logic if ad/purchase started — even in suspend state it will have callback, and navigation may fail.
        ///
        /// Only necessary screens should be suspend.
        /// </summary>
        public virtual void Suspend()
        {
            IsSuspended = true;
        }

        /// <summary>
        /// Called when app goes foreground, but this screen was visible:
        /// </summary>
        public virtual void Resume()
        {
            IsSuspended = false;
        }

        public virtual void Initialize()
        {
        }

        public virtual void ResetState()
        {
        }

        public void Show()
        {
            // Errors from ShowAsync are reported under this label, not thrown to the caller.
            ShowAsync().FireAndForget("BaseView : Show");
        }

        public void Close()
        {
            CloseAsync().FireAndForget("BaseView : Close");
        }

        /// <summary>
        /// The default just activates the object and completes at once. Overrides that animate
        /// decide when the task completes.
        /// </summary>
        public virtual Task ShowAsync()
        {
            gameObject.SetActive(true);
            
            return Task.CompletedTask;
        }

        public virtual Task CloseAsync()
        {
            gameObject.SetActive(false);
            
            return Task.CompletedTask;
        }
    }
}
