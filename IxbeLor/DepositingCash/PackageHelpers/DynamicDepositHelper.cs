/*
 * Loads "dynamic" deposit packs and offers them one popup at a time. GetData requests products and
 * settings in parallel, then builds a DynamicPackData for each product entry in parallel, keeping
 * only non-null results. ShowPopup walks that list in order and stops at the first pack that ends
 * in a purchase or an expired deposit, refreshing the data through UpdateData before it returns.
 * HasValidData gates the flow on the list being non-empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Controllers;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Managers;
using IxbeLor.UserWallet.Managers;

namespace IxbeLor.DepositingCash.PackageHelpers
{
    public class DynamicDepositHelper : DepositPackageHelper<List<DynamicPackData>, bool>
    {
        /// <summary>
        /// Null and empty lists both count as invalid.
        /// </summary>
        public override bool HasValidData => !DataObject.IsNullOrEmpty();

        /// <summary>
        /// Returns true as soon as one popup ends Bought or DepositExpired; returns false if every
        /// pack was dismissed otherwise, or if the list was empty.
        /// </summary>
        protected override async Task<bool> ShowPopup()
        {
            foreach (DynamicPackData dynamicPackData in DataObject)
            {
                PurchaseStatus result = await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<DynamicDepositPackPopupController, PurchaseStatus>(new DynamicDepositPopupControllerIntent()
                {
                    PackData = dynamicPackData,
                    NewBalanceAmount = LazySingleton<UserWalletManager>.Instance.GetCashBalanceWithAddition,
                    SourceForEvents = LazySingleton<AppStartupManager>.Instance.IsShowAppLaunchSequenceFinished ? "home" : "landing",
                    DepositSessionGuid = Guid.NewGuid().ToString()
                });
                
                // Small delay before continuing next pack
                await Task.Delay(100);

                if (result is PurchaseStatus.Bought or PurchaseStatus.DepositExpired)
                {
                    // Reloads DataObject before returning, so later checks no longer see the pack
                    // that was just bought or expired.
                    await UpdateData();
                    return true;
                }

            }
            return false;
        }

        protected override async Task<List<DynamicPackData>> GetData()
        {
            var getResponseTask = LazySingleton<DepositingCashManager>.Instance.GetProductsAsync(DepositPackageType.Dynamic, string.Empty);
            var settingsTask = LazySingleton<DepositingCashManager>.Instance.GetSettingsAsync();

            // Both requests run at the same time; the results are read only after both finish.
            await Task.WhenAll(getResponseTask, settingsTask);

            var productsResponse = getResponseTask.Result;
            var settingsResponse = settingsTask.Result;
            // Any failure is thrown rather than returned as null.
            if (productsResponse.InternalError != null || productsResponse.Response.Data == null)
                throw new Exception($"productsResponse.InternalError != null || productsResponse.Response.Data == null");

            if (settingsResponse == null)
                throw new Exception($"settingsResponse.InternalError != null || settingsResponse.Response.Data == null");

            var dynamicPackages = new List<DynamicPackData>();

            var createTasks = new List<Task>();
            var cancellationToken = GameServiceManager.Instance.AppCloseCT;

            foreach (GetProductsResponse.CommonData data in productsResponse.Response.Data)
            {
                // All packs are built in parallel, and each task adds its own result when it
                // finishes. The list order therefore follows completion order and may differ from
                // the response order.
                createTasks.Add(CreateDynamicPackData(data, settingsResponse, cancellationToken));
            }

            await Task.WhenAll(createTasks);
            return dynamicPackages;

            async Task CreateDynamicPackData(GetProductsResponse.CommonData data, GetSettingsResponse.CommonData settingsData, CancellationToken cancellationToken)
            {
                var packData = await DynamicPackData.DataFromProductsResponse(data, settingsData, cancellationToken);
                // A null result drops that product from the list without failing the batch.
                if (packData != null)
                    dynamicPackages.Add(packData);
            }
        }
    }
}
