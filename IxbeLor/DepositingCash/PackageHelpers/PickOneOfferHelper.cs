/*
 * Shows the pick-one offer. GetData turns the PickOneOffer multi-product response into
 * PickOneOfferData, or returns null after an error or missing data. ShowPopup returns whether the
 * user bought something, and refreshes the data before returning after a purchase.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Managers;
using UnityEngine;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public class PickOneOfferHelper : DepositPackageHelper<PickOneOfferData, bool>
    {
        /// <summary>
        /// Any non-null data counts as valid; unlike the endless helper, its contents are not
        /// checked.
        /// </summary>
        public override bool HasValidData => DataObject != null;

        protected override async Task<bool> ShowPopup()
        {
            bool purchased = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<PickOneOfferPopupController, bool>(new PickOneOfferPopupControllerIntent()
            {
                PickOneOfferData = DataObject
            });
            // Data is reloaded only after a purchase; a dismissed popup keeps the current offer.
            if(purchased)
                await UpdateData();

            return purchased;
        }

        protected override async Task<PickOneOfferData> GetData()
        {
            var response = await LazySingleton<DepositingCashManager>.Instance.GetMultiProductsResponseAsync(DepositPackageType.PickOneOffer);
            if (response.InternalError != null)
            {
                // Logs the error value and returns null, so HasValidData becomes false.
                Debug.LogError($"Error getting pick one offer data : {response.InternalError.Value}");
                return null;
            }

            if (response.Response.Data == null) /* User does not have pick one offer enabled */
                return null;

            return await PickOneOfferData.DataFromMultiProductResponse(response.Response, GameServiceManager.Instance.AppCloseCT);
        }
    }
}
