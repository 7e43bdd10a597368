/*
 * Base for deposit offer helpers. Subclasses supply GetData, ShowPopup and HasValidData. The base
 * keeps the loaded DataObject and raises DataUpdated so floating icons can redraw or hide.
 * LoadData logs a failure and leaves null. UpdateData loads and then notifies. TryToShowPopup
 * shows a popup only when DataObject is non-null, reloading first if asked.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.DepositingCash.Interfaces;
using UnityEngine;
using IxbeLor.Core.Interfaces;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public abstract class DepositPackageHelper<T, TPopupResult> : IDepositPackageHelper<T, TPopupResult>, IDataLoadHandler<T>
        where T : class
    {
        public abstract bool HasValidData { get; }
        /// <summary>
        /// Starts with an empty handler, so Invoke works with no subscribers.
        /// </summary>
        public event Action<T> DataUpdated = _ => { };
        public T DataObject { get; set; }

        protected abstract Task<TPopupResult> ShowPopup();
        protected abstract Task<T> GetData();


        /// <summary>
        /// A null payload is the hide signal for subscribers.
        /// </summary>
        protected void HideFloating()
        {
            DataUpdated.Invoke(null);
        }

        public async Task LoadData()
        {
            try
            {
                // If GetData throws, the catch below sets DataObject to null, so stale data never
                // survives a failed load.
                DataObject = await GetData();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                DataObject = null;
            }
        }

        public async Task<T> UpdateData()
        {
            try
            {
                await LoadData();
                // Subscribers get null when loading failed or found nothing, which hides the
                // floating icon.
                DataUpdated.Invoke(DataObject);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

            return DataObject;
        }

        /// <summary>
        /// Uses the cached data without loading; call LoadData or UpdateData first.
        /// </summary>
        public async Task<bool> TryToShowFloatingStartup()
        {
            if (!HasValidData)
            {
                return false;
            }

            DataUpdated.Invoke(DataObject);
            return true;
        }

        public virtual async Task<TPopupResult> TryToShowPopup(bool forceUpdateData = false)
        {
            if (forceUpdateData)
            {
                await LoadData();
            }

            // Only null is checked here, not HasValidData, and the result is default, which is
            // false for bool helpers.
            if (DataObject == null)
            {
                return default;
            }

            return await ShowPopup();
        }
    }
}
