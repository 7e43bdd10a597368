/*
 * Loads and shows the buy-to-unlock offer. GetData fetches the multi-product response for that
 * package type. It returns null on an internal error, on missing data or when every package is
 * completed, and otherwise builds the data with the app-close cancellation token. ShowPopup copies
 * the loaded id, end date, packages and assets into the popup intent and awaits its bool result.
 * The base class stores GetData's result and decides when ShowPopup runs.
 */
using IxbeLor.BuyToUnlockOffer.Controllers;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.Core.Common;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public class BuyToUnlockOfferHelper : DepositPackageHelper<BuyToUnlockData, bool>
    {
        /// <summary>
        /// A null DataObject or Packages makes the left side null, and null == false is false, so
        /// only a non-empty package list counts as valid.
        /// </summary>
        public override bool HasValidData => DataObject?.Packages?.IsNullOrEmpty() == false;

        protected override async Task<bool> ShowPopup()
        {
            return await Core.Navigation.PopupNavManager.Instance.ShowPopupAndWaitResultAsync<BuyToUnlockOfferPopupController, bool>(
                new BuyToUnlockOfferPopupControllerIntent
                {
                    Id = DataObject.Id,
                    EndAt = DataObject.EndDate,
                    Packages = DataObject.Packages,
                    AssetsData = DataObject.AssetsData
                }
            );
        }

        protected override async Task<BuyToUnlockData> GetData()
        {
            var serverResponse = await LazySingleton<DepositingCashManager>.Instance.GetMultiProductsResponseAsync(DepositPackageType.BuyToUnlockOffer);
            if (serverResponse.InternalError != null)
            {
                Debug.LogError($"Error getting buy to unlock offer data : {serverResponse.InternalError.Value}");
                return null;
            }

            if (serverResponse.Response.Data == null)
            {
                return null;
            }

            // All is true for an empty list too, so a response with no packages also gives null.
            if (serverResponse.Response.Data.Packages.All(p => p.Status == DepositPackageUserStatus.Completed))
            {
                return null;
            }

            // Lets the conversion stop if the app closes while it is still running.
            var ct = GameServiceManager.Instance.AppCloseCT;
            return await BuyToUnlockData.DataFromMultiProductResponse(serverResponse.Response, ct);
        }
    }
}
