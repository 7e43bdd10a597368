/*
 * Shows the endless deposit offer. GetData turns the Endless multi-product response into
 * EndlessPacksData, and returns null after an error or when the response holds no data. ShowPopup
 * passes the id, end date, packages and assets to the popup and returns its bool result. Unlike
 * the other helpers, it does not call UpdateData afterwards.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.EndlessDepositPackages.Controllers;
using IxbeLor.EndlessDepositPackages.Data;
using IxbeLor.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public class EndlessOfferHelper : DepositPackageHelper<EndlessPacksData, bool>
    {
        /// <summary>
        /// Valid only when the data exists and holds at least one package; a null DataObject or
        /// null Packages both give false.
        /// </summary>
        public override bool HasValidData =>
            DataObject?.Packages?.IsNullOrEmpty() == false;

        protected override async Task<bool> ShowPopup()
        {
            return await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<EndlessDepositPopupController, bool>(new EndlessDepositPopupControllerIntent()
            {
                EndlessDepositsId = DataObject.Id,
                EndAt = DataObject.EndDate,
                Packages = DataObject.Packages,
                AssetsData = DataObject.AssetsData
            });
        }

        protected override async Task<EndlessPacksData> GetData()
        {
            var response = await LazySingleton<DepositingCashManager>.Instance.GetMultiProductsResponseAsync(DepositPackageType.Endless);
            // The error is logged and null returned, so HasValidData reports false instead of an
            // exception.
            if (response.InternalError != null)
            {
                Debug.LogError("Error getting endless deposit.");
                return null;
            }

            if (response.Response.Data == null) /* User does not have endless offer enabled */
                return null;

            var cancellationToken = GameServiceManager.Instance.AppCloseCT;


            // The conversion can be cancelled when the app closes.
            return await EndlessPacksData.DataFromMultiProductResponse(response.Response, cancellationToken);
        }
    }
}
