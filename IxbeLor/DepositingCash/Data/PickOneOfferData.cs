/*
 * Builds a pick-one deposit offer from a multi-products response, rejecting it when it has no
 * packages, when any package is already completed or when its end time has passed. Otherwise the
 * header, timer and floating background sprites and one background sprite per package are
 * downloaded concurrently. The offer is created once all downloads finish, with packages restored
 * to their response order. Cancellation yields null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;

namespace IxbeLor.DepositingCash.Data
{
    public class PickOneOfferData : DynamicFloatingData
    {
        public string OfferId { get; }
        public List<DepositPackage> Packages { get; }
        public Assets AssetsData { get; }

        public PickOneOfferData(string offerId, List<DepositPackage> packages, Assets assetsData, System.DateTime endDate)
        {
            Packages = packages;
            AssetsData = assetsData;
            EndDate = endDate;
            OfferId = offerId;
        }

        public static async Task<PickOneOfferData> DataFromMultiProductResponse(MultiProductsResponse response, CancellationToken cancellationToken)
        {
            try
            {
                if (response.Data == null || response.Data.Packages.IsNullOrEmpty())
                {
                    return null;
                }

                // One completed package is enough to drop the whole offer.
                if (response.Data.Packages.Any(multiProductsPackage => multiProductsPackage.Status == DepositPackageUserStatus.Completed))
                {
                    return null;
                }

                // EndAt is compared with UtcNow, so it is read as UTC, and an offer ending exactly
                // now is already rejected.
                if (response.Data.EndAt <= System.DateTime.UtcNow)
                {
                    return null;
                }

                // The three shared downloads start here and are awaited only later, together with
                // the package downloads.
                var headerTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.HeaderAssetUrl, cancellationToken: cancellationToken);
                var timerTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.TimerAssetUrl, cancellationToken: cancellationToken);
                var floatingBackgroundTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.FloatingBackgroundUrl, cancellationToken: cancellationToken);

                var packagesData = new List<DepositPackage>();
                var tasksToComplete = new List<Task>
                {
                    headerTask,
                    timerTask,
                    floatingBackgroundTask
                };

                for (var i = 0; i < response.Data.Packages.Count; i++)
                {
                    var package = response.Data.Packages[i];
                    tasksToComplete.Add(GetDataForPackage(package, i));

                    // A local function that captures packagesData and the token; the index is
                    // passed in so each package keeps its response position.
                    async Task GetDataForPackage(MultiProductsResponse.MultiProductsPackage package, int index)
                    {
                        var backgroundSprite = await FileLoader.Instance.DownloadSpriteAsync(package.BackgroundAssetUrl, cancellationToken: cancellationToken);
                        // Packages are appended as their downloads finish, so the list follows
                        // completion order rather than response order.
                        packagesData.Add(new DepositPackage(package.Id, package.CashAmount, package.BonusCashAmount, package.VirtualCurrencyAmount, package.Xp, backgroundSprite, index));
                    }
                }

                await Task.WhenAll(tasksToComplete);
                // Sorts by the captured index; for example, downloads finishing for packages 2, 0,
                // 1 are reordered to 0, 1, 2.
                packagesData = packagesData.OrderBy(package => package.Index).ToList();
                // Reading Result does not block, because WhenAll has already completed these
                // tasks.
                var newAssets = new Assets(headerTask.Result, timerTask.Result, floatingBackgroundTask.Result);

                return new PickOneOfferData(response.Data.Id, packagesData, newAssets, response.Data.EndAt);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation of any download discards the offer as null, like the rejection
                // cases above.
                return null;
            }
        }

        public class Assets
        {
            public Sprite Header { get; }
            public Sprite Timer { get; }
            public Sprite FloatingBackground { get; }

            public Assets(Sprite header, Sprite timer, Sprite floatingBackground)
            {
                Header = header;
                Timer = timer;
                FloatingBackground = floatingBackground;
            }
        }

        /// <summary>
        /// Index is the package's position in the response list and is used here only for ordering.
        /// </summary>
        public class DepositPackage
        {
            public int Index { get; }
            public string ProductId { get; }
            public decimal DepositAmount { get; }
            public decimal BonusAmount { get; }
            public decimal VirtualCurrencyAmount { get; }
            public decimal XpAmount { get; }
            public Sprite BackgroundSprite { get; }

            public DepositPackage(string productId, decimal depositAmount, decimal bonusAmount, decimal virtualCurrencyAmount, decimal xpAmount, Sprite backgroundSprite, int index)
            {
                ProductId = productId;
                DepositAmount = depositAmount;
                BonusAmount = bonusAmount;
                VirtualCurrencyAmount = virtualCurrencyAmount;
                BackgroundSprite = backgroundSprite;
                XpAmount = xpAmount;
                Index = index;
            }
        }
    }
}
