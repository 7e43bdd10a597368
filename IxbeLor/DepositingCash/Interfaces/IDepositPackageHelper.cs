/*
 * Generic offer helper over reference data T and a popup result type. It refreshes data, exposes a
 * DataUpdated event, tries a popup (forceUpdateData defaults to false) or a floating startup, and
 * reports HasValidData.
 */
using System.Threading.Tasks;

namespace IxbeLor.DepositingCash.Interfaces
{
    public interface IDepositPackageHelper<T, TPopupResult> where T : class
    {
        event System.Action<T> DataUpdated;

        Task<T> UpdateData();

        Task<TPopupResult> TryToShowPopup(bool forceUpdateData = false);

        Task<bool> TryToShowFloatingStartup();

        public bool HasValidData { get; }
    }
}
