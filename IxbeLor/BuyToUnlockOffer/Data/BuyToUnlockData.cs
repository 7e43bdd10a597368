/*
 * Builds a buy-to-unlock offer from a multi-product response. Package background sprites are
 * downloaded concurrently, and the header, title, timer and floating sprites are loaded through
 * Assets. The results become an offer whose packages keep their response order. Each
 * DepositPackage turns its raw amounts into Reward entries, and free status and availability
 * counts are derived from those rewards. Cancellation during loading yields null instead of an
 * exception.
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
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.BuyToUnlockOffer.Data
{
    /// <summary>
    /// EndDate and FloatingSprite belong to the DynamicFloatingData base and are filled in by the
    /// constructor.
    /// </summary>
    public class BuyToUnlockData : DynamicFloatingData
    {
        public string Id { get; }
        public DepositPackageType Type { get; }
        public DateTime StartDate { get; }
        public List<DepositPackage> Packages { get; }
        public Assets AssetsData { get; }

        public int FreeCount => Packages.Count(package => package.IsFree);

        /// <summary>
        /// Sums remaining progress amounts only over free packages that are neither locked nor
        /// completed; free packages with 2 and 3 plus a locked free one with 5 give 5.
        /// </summary>
        public int FreeAvailableCount => Packages
            .Where(package => package.IsFree && !package.IsLocked && !package.IsCompleted)
            .Sum(p => p.AvailableAmountUserProgress);

        public BuyToUnlockData(string id, DepositPackageType type, DateTime startDate, DateTime endAt, List<DepositPackage> packages, Assets assetsData)
        {
            Id = id;
            Type = type;
            StartDate = startDate;
            EndDate = endAt;
            Packages = packages;
            AssetsData = assetsData;
            // Reads the loaded floating background, so assetsData must not be null.
            FloatingSprite = assetsData.FloatingBackground;
        }

        public static async Task<BuyToUnlockData> DataFromMultiProductResponse(MultiProductsResponse response, CancellationToken cancellationToken)
        {
            // No data or no packages means no offer, returned as null before any download starts.
            if(response.Data == null || response.Data.Packages.IsNullOrEmpty()) return null;

            try
            {
                new Assets().LoadDataAsync(FileLoader.Instance.DownloadSpriteAsync, cancellationToken,
                    response.Data.AssetsData.HeaderAssetUrl,
                    response.Data.AssetsData.HeaderTextAssetUrl,
                    response.Data.AssetsData.TimerAssetUrl,
                    response.Data.AssetsData.FloatingBackgroundUrl).FireAndForget("no name");

                var packagesData = new List<DepositPackage>();
                // Downloads one package's background and records the package with its position in
                // the response, so order can be restored after the concurrent loads.
                async Task LoadPackage(MultiProductsResponse.MultiProductsPackage package, int index)
                {
                    var packageBackground = await FileLoader.Instance.DownloadSpriteAsync(package.BackgroundAssetUrl,
                        null, cancellationToken);

                    packagesData.Add(new DepositPackage(
                        package.Id,
                        index,
                        package.CashAmount,
                        package.BonusCashAmount,
                        package.VirtualCurrencyAmount,
                        package.Xp,
                        package.AvailableAmountForUser,
                        package.AvailableAmountUserProgress,
                        packageBackground,
                        package.Status));
                }

                var packageLoadingTasks = new List<Task>();
                for (var i = 0; i < response.Data.Packages.Count; i++)
                {
                    var package = response.Data.Packages[i];
                    packageLoadingTasks.Add(LoadPackage(package, i));
                }

                // The package list is complete only once every download finishes; a failed
                // download faults this await and, unless it is a cancellation, the exception
                // leaves the method.
                await Task.WhenAll(packageLoadingTasks);

                // The four offer sprites load together, and this returned instance is the one
                // stored in the offer.
                var assets = await new Assets().LoadDataAsync(FileLoader.Instance.DownloadSpriteAsync, cancellationToken,
                    response.Data.AssetsData.HeaderAssetUrl,
                    response.Data.AssetsData.HeaderTextAssetUrl,
                    response.Data.AssetsData.TimerAssetUrl,
                    response.Data.AssetsData.FloatingBackgroundUrl);

                // Downloads finish in any order, so packages are sorted back by response index;
                // packages finishing as 2, 0, 1 end up as 0, 1, 2.
                packagesData =  packagesData.OrderBy(package => package.Index).ToList();
                return new BuyToUnlockData(
                    response.Data.Id,
                    response.Data.Type,
                    response.Data.StartAt,
                    response.Data.EndAt,
                    packagesData,
                    assets);
            }
            catch (OperationCanceledException)
            {
                // Cancellation at any await ends with null, the same result as an empty response.
                return null;
            }
        }

        /// <summary>
        /// Holds the four offer sprites; they are set only by LoadDataAsync, each through its own
        /// callback.
        /// </summary>
        public class Assets
        {
            public Sprite Header { get; private set; }
            public Sprite HeaderTitle { get; private set; }
            public Sprite Timer { get; private set; }
            public Sprite FloatingBackground { get; private set; }

            /// <summary>
            /// Starts all four downloads at once through the supplied loader and returns this same
            /// instance when all complete, so it can be chained after new Assets().
            /// </summary>
            public async Task<Assets> LoadDataAsync(Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite, CancellationToken ct, string headerUrl, string headerTitleUrl, string timerUrl, string floatingUrl)
            {
                var tasks = new List<Task>
                {
                    LoadSpriteFor(s => Header = s, headerUrl, ct, getSprite),
                    LoadSpriteFor(s => HeaderTitle = s, headerTitleUrl, ct, getSprite),
                    LoadSpriteFor(s => Timer = s, timerUrl, ct, getSprite),
                    LoadSpriteFor(s => FloatingBackground = s, floatingUrl, ct, getSprite)
                };

                await Task.WhenAll(tasks);
                return this;
            }

            private async Task LoadSpriteFor(Action<Sprite> onAssetLoaded, string url, CancellationToken ct, Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite)
            {
                // Passes no progress callback, and assigns whatever sprite the loader returns.
                var sprite = await getSprite(url, null, ct);
                onAssetLoaded?.Invoke(sprite);
            }
        }

        public class DepositPackage
        {
            public string Id { get; }
            public int Index { get; }
            public List<Reward> Rewards { get; }
            /// <summary>
            /// Free means no reward is Cash; a package with no rewards counts as free, because All
            /// is true on an empty list.
            /// </summary>
            public bool IsFree => Rewards.All(r => r.RewardType != RewardType.Cash);
            public int AvailableAmountForUser { get; }
            public int AvailableAmountUserProgress { get; }
            public Sprite BackgroundAsset { get; }
            public bool IsLocked { get; }
            public bool IsCompleted { get; }

            /// <summary>
            /// Adds up every reward of the given type; a type absent from the package gives zero.
            /// </summary>
            public decimal RewardAmount(RewardType rewardType) => Rewards.Sum(r => r.RewardType == rewardType ? r.Amount : decimal.Zero);

            public DepositPackage(string id, int index, decimal cashAmount, decimal bonusCashAmount, decimal virtualCurrencyAmount, decimal xp,
                 int availableAmountForUser, int availableAmountUserProgress, Sprite backgroundAsset, DepositPackageUserStatus status)
            {
                Id = id;
                AvailableAmountForUser = availableAmountForUser;
                AvailableAmountUserProgress = availableAmountUserProgress;
                BackgroundAsset = backgroundAsset;
                // Only the Locked and Completed statuses are kept as flags; any other status
                // leaves both false.
                IsLocked = status == DepositPackageUserStatus.Locked;
                IsCompleted = status == DepositPackageUserStatus.Completed;
                Rewards = new List<Reward>();
                Index = index;

                // An amount becomes a reward only when positive; cash 0 with bonus cash 5 yields a
                // single BonusCash reward, which makes the package free.
                if (cashAmount > decimal.Zero)
                {
                    Rewards.Add(new Reward(RewardType.Cash, cashAmount));
                }

                if (bonusCashAmount > decimal.Zero)
                {
                    Rewards.Add(new Reward(RewardType.BonusCash, bonusCashAmount));
                }

                if (virtualCurrencyAmount > decimal.Zero)
                {
                    Rewards.Add(new Reward(RewardType.VirtualCurrency, virtualCurrencyAmount));
                }

                if (xp > decimal.Zero)
                {
                    Rewards.Add(new Reward(RewardType.Xp, xp));
                }
            }
        }

        public class Reward
        {
            public RewardType RewardType { get; }
            public decimal Amount { get; }

            public Reward(RewardType rewardType, decimal amount)
            {
                RewardType = rewardType;
                Amount = amount;
            }
        }
    }
}
