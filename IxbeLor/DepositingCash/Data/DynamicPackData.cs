/*
 * Builds a floating deposit pack from a products entry and deposit settings. The entry's image
 * URLs are first downloaded as sprites, and only when the required sprites arrive is a pack
 * created with the entry's amounts, purchase limits, end date and order index plus the settings'
 * payment systems and Amex flag. Nested Assets runs its four downloads concurrently and stores
 * each sprite through a callback; a null entry, missing sprites or cancellation yield null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Utils;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;

namespace IxbeLor.DepositingCash.Data
{
    public class DynamicPackData : DynamicFloatingData
    {
        public string Id { get; }
        public decimal CashAmount { get; }
        public decimal BonusCashAmount { get; }
        public decimal VirtualCurrencyAmount { get; }
        public int MaxAvailableAmount { get; }
        public int CurrentAvailableAmount { get; }
        public List<DepositPaymentSystemType> PaymentSystemTypes { get; }
        public bool IsAmexAvailable { get; }
        public Assets AssetsData { get; }

        public DynamicPackData(string id, decimal cashAmount, decimal bonusCashAmount, decimal virtualCurrencyAmount,
            int maxAvailableAmount, int currentAvailableAmount, DateTime endDate, Assets newAssets,
            List<DepositPaymentSystemType> paymentSystemTypes, bool isAmexAvailable, int orderIndex)
        {
            Id = id;
            CashAmount = cashAmount;
            BonusCashAmount = bonusCashAmount;
            VirtualCurrencyAmount = virtualCurrencyAmount;
            MaxAvailableAmount = maxAvailableAmount;
            CurrentAvailableAmount = currentAvailableAmount;
            EndDate = endDate;
            AssetsData = newAssets;
            // The inherited FloatingSprite comes from the loaded floating background, so newAssets
            // must not be null.
            FloatingSprite = newAssets.FloatingBackground;
            PaymentSystemTypes = paymentSystemTypes;
            IsAmexAvailable = isAmexAvailable;
            OrderIndex = orderIndex;
        }

        public static async Task<DynamicPackData> DataFromProductsResponse(GetProductsResponse.CommonData data, GetSettingsResponse.CommonData settings, CancellationToken cancellationToken)
        {
            if (data == null)
            {
                return null;
            }
            
            try
            {
                // The header URL in the response is not among the four URLs loaded here; the file
                // loader's download method serves as the getSprite delegate.
                var assets = await new Assets().LoadDataAsync(FileLoader.Instance.DownloadSpriteAsync, cancellationToken, data.Assets.MainBackground, data.Assets.ButtonBackground, data.Assets.MoreValueSprite, data.Assets.FloatingBackground);
                // A missing required sprite discards the whole pack rather than showing partial
                // art.
                if (!assets.HasValidData())
                {
                    return null;
                }

                // MaxAvailableAmount, CurrentAvailableAmount and EndAt must be present, because
                // Value on an empty nullable throws InvalidOperationException and only
                // cancellation is caught here; OrderIndex falls back to 0.
                return new DynamicPackData(data.Id, data.CashAmount, data.BonusCashAmount, data.VirtualCurrencyAmount,
                    data.MaxAvailableAmount.Value, data.CurrentAvailableAmount.Value, data.EndAt.Value, assets, settings.PaymentSystemTypes, settings.IsAmexAvailable, data.OrderIndex.GetValueOrDefault()
                );
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the downloads becomes a null result, the same as any other
                // unusable pack.
                return null;
            }
        }
        
        public class Assets
        {
            public Sprite MainBackground { get; private set; }
            public Sprite ButtonBackground { get; private set; }
            public Sprite MoreValueSprite { get; private set; }
            public Sprite FloatingBackground { get; private set; }

            public async Task<Assets> LoadDataAsync(Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite, CancellationToken ct, 
                string mainUrl, string buttonUrl, string moreUrl, string floatingUrl)
            {
                // All four downloads start before any is awaited, so they run concurrently;
                // WhenAll waits for every one and rethrows if any fails.
                var tasks = new List<Task>()
                {
                    LoadSpriteFor(s => MainBackground = s, mainUrl, ct, getSprite),
                    LoadSpriteFor(s => ButtonBackground = s, buttonUrl, ct, getSprite),
                    LoadSpriteFor(s => MoreValueSprite = s, moreUrl, ct, getSprite),
                    LoadSpriteFor(s => FloatingBackground = s, floatingUrl, ct, getSprite)
                };
                await Task.WhenAll(tasks);
                return this;
            }

            private async Task LoadSpriteFor(Action<Sprite> onAssetLoaded, string url, CancellationToken ct, Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite)
            {
                // No progress callback is passed, and the result goes to the setter lambda the
                // caller chose.
                var sprite = await getSprite(url, null, ct);
                onAssetLoaded?.Invoke(sprite);
            }

            public bool HasValidData()
            {
                // Requires the main, button and floating sprites; a null MoreValueSprite still
                // counts as valid.
                return MainBackground != null && ButtonBackground != null && FloatingBackground != null;
            }
        }
    }
}
