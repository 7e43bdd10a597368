/*
 * Holds one endless deposit offer and builds it from a server multi-product response.
 * DataFromMultiProductResponse starts sprite downloads for the header, the timer, the floating
 * background and each package. It waits for all of them, sorts packages back into response order
 * and assembles the data. The floating background also becomes the base type's floating sprite.
 * The factory returns null for a missing or empty response and when a download is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;

namespace IxbeLor.EndlessDepositPackages.Data
{
    public class EndlessPacksData : DynamicFloatingData
    {
        public string Id { get; }
        public DepositPackageType Type { get; }
        public DateTime StartDate { get; }
        public List<DepositPackage> Packages { get; }
        public Assets AssetsData { get; }
        /// <summary>
        /// Sums AvailableAmountUserProgress over free packages whose status is InProgress. For
        /// example, two such packages with 2 and 1 give 3, while a free package with any other
        /// status adds nothing.
        /// </summary>
        public int FreeAvailableCount => Packages.Where(package => package.IsFree && package.Status == DepositPackageUserStatus.InProgress)
            .Select(package => package.AvailableAmountUserProgress).Sum();
        
        public EndlessPacksData(string id, DepositPackageType type, DateTime startDate, DateTime endAt, List<DepositPackage> packages, Assets assetsData)
        {
            Id = id;
            Type = type;
            StartDate = startDate;
            // EndDate and FloatingSprite are not declared in this class, so they come from
            // DynamicFloatingData; assetsData must be non-null because it is dereferenced here.
            EndDate = endAt;
            Packages = packages;
            AssetsData = assetsData;
            FloatingSprite = assetsData.FloatingBackground;
        }

        public static async Task<EndlessPacksData> DataFromMultiProductResponse(MultiProductsResponse response, CancellationToken cancellationToken)
        {
            try
            {
                // A response whose package list is null or empty yields null rather than an offer
                // with no packages.
                if (response.Data == null || response.Data.Packages.IsNullOrEmpty())
                {
                    return null;
                }
                
                // The asset downloads are started without awaiting, so they run alongside the
                // package downloads.
                var headerTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.HeaderAssetUrl, cancellationToken: cancellationToken);
                var timerTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.TimerAssetUrl, cancellationToken: cancellationToken);
                var floatingBackgroundTask = FileLoader.Instance.DownloadSpriteAsync(response.Data.AssetsData.FloatingBackgroundUrl, cancellationToken: cancellationToken);

                var packagesData = new List<DepositPackage>();

                var listOfTasks = new List<Task> { headerTask, timerTask, floatingBackgroundTask };

                for (var i = 0; i < response.Data.Packages.Count; i++)
                {
                    var package = response.Data.Packages[i];
                    // Each package task appends to the shared list when its own download finishes,
                    // so completion order decides list order. The index passed in lets the sort
                    // below restore response order: packages finishing as 2, 0, 1 are reordered to
                    // 0, 1, 2.
                    listOfTasks.Add(LoadPackageAsync(package, i, packagesData, cancellationToken));
                }

                // A cancelled download surfaces as OperationCanceledException and gives null
                // below. Other download errors are not caught and propagate to the caller.
                await Task.WhenAll(listOfTasks);

                packagesData = packagesData.OrderBy(package => package.Index).ToList();
                
                // Result doesn't block here because WhenAll has already completed these three
                // tasks.
                var assetsData = new Assets(headerTask.Result, timerTask.Result, floatingBackgroundTask.Result);
                var endlessDeposit = new EndlessPacksData(response.Data.Id, response.Data.Type, response.Data.StartAt, response.Data.EndAt, packagesData, assetsData);

                return endlessDeposit;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads one package background, then adds the package to the shared list together with
        /// its position in the response.
        /// </summary>
        private static async Task LoadPackageAsync(MultiProductsResponse.MultiProductsPackage package, int index,
            List<DepositPackage> packagesData, CancellationToken cancellationToken)
        {
            var backgroundAsset = await FileLoader.Instance.DownloadSpriteAsync(package.BackgroundAssetUrl, cancellationToken: cancellationToken);
            packagesData.Add(new DepositPackage(
                package.Id,
                package.CashAmount, 
                package.BonusCashAmount, 
                package.VirtualCurrencyAmount, 
                package.Xp,
                package.AvailableAmountForUser,
                package.AvailableAmountUserProgress,
                backgroundAsset,
                package.Status,
                index));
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

        public class DepositPackage
        {
            public int Index { get; }
            public string Id { get; }
            public decimal CashAmount { get; }
            public decimal BonusCashAmount { get; }
            public decimal VirtualCurrencyAmount { get; }
            public decimal Xp { get; }
            public int AvailableAmountForUser { get; }
            public int AvailableAmountUserProgress { get;}
            public Sprite BackgroundAsset { get; }
            public DepositPackageUserStatus Status { get; }
            /// <summary>
            /// A package is free exactly when its cash amount is zero, whatever its bonus, currency
            /// or XP amounts are.
            /// </summary>
            public bool IsFree => CashAmount == 0;
            
            public DepositPackage(string id,
                decimal cashAmount, 
                decimal bonusCashAmount, 
                decimal virtualCurrencyAmount, 
                decimal xp,
                int availableAmountForUser, 
                int availableAmountUserProgress,
                Sprite backgroundAsset,
                DepositPackageUserStatus status,
                int index)
            {
                Id = id;
                CashAmount = cashAmount;
                BonusCashAmount = bonusCashAmount;
                VirtualCurrencyAmount = virtualCurrencyAmount;
                Xp = xp;
                AvailableAmountForUser = availableAmountForUser;
                AvailableAmountUserProgress = availableAmountUserProgress;
                BackgroundAsset = backgroundAsset;
                Status = status;
                Index = index;
            }
        }
    }
}
