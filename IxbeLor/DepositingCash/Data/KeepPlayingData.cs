/*
 * Turns a products response into keep-playing offers and tracks runtime flags that decide whether
 * a home-tab popup shows after a store visit. ShouldShow reads three flags that the Mark methods
 * set and the reset methods clear. Every flag is cleared when the user manager raises its login
 * info update, and a subclass adds a one-day wait after the last pack purchase.
 */
using System.Collections.Generic;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.DepositingCash.Communication;

namespace IxbeLor.DepositingCash.Data
{
    public class KeepPlayingOfferData
    {
        public List<KeepPlayingOffer> Packages { get; }

        private KeepPlayingOfferData(List<KeepPlayingOffer> packages)
        {
            Packages = packages;
        }

        public static KeepPlayingOfferData DataFromResponse(GetProductsResponse response)
        {
            // A null Data list yields null, while an empty list yields offer data with no
            // packages.
            if (response.Data == null)
            {
                return null;
            }

            var packages = new List<KeepPlayingOffer>();
            foreach (var package in response.Data)
            {
                // Only the id and the three amounts are copied, in response order.
                packages.Add(new KeepPlayingOffer(package.Id,
                    package.CashAmount,
                    package.BonusCashAmount,
                    package.VirtualCurrencyAmount));
            }

            return new KeepPlayingOfferData(packages);
        }

        public class KeepPlayingOffer
        {
            public string ProductId { get; }
            public decimal DepositAmount { get; }
            public decimal BonusAmount { get; }
            public decimal VirtualCurrencyAmount { get; }

            public KeepPlayingOffer(string productId, decimal depositAmount, decimal bonusAmount, decimal virtualCurrencyAmount)
            {
                ProductId = productId;
                DepositAmount = depositAmount;
                BonusAmount = bonusAmount;
                VirtualCurrencyAmount = virtualCurrencyAmount;
            }
        }
    }

    public class HomeTabAfterStoreRuntimeState
    {
        public HomeTabAfterStoreRuntimeState()
        {
            LazySingleton<User.Managers.UserManager>.Instance.OnUserInfoUpdatedOnLogin -= ResetToDefault;
            LazySingleton<User.Managers.UserManager>.Instance.OnUserInfoUpdatedOnLogin += ResetToDefault;
        }
        
        protected bool StoreVisited;
        protected bool PurchaseMade;
        protected bool PopupShown;
        
        
        /// <summary>
        /// True only after a store visit with no purchase made and the popup not yet shown.
        /// </summary>
        public virtual bool ShouldShow => StoreVisited && !PurchaseMade && !PopupShown;


        public void MarkStoreVisited()
        {
            StoreVisited = true;
        }

        public void MarkPurchaseMadeVisited()
        {
            PurchaseMade = true;
        }
        
        public void MarkPopupShown()
        {
            PopupShown = true;
        }

        /// <summary>
        /// Leaves PopupShown set, so after the popup has shown, ShouldShow stays false until
        /// ResetToDefault runs on the login update.
        /// </summary>
        public void ResetStoreState()
        {
            StoreVisited = false;
            PurchaseMade = false;
        }

        public void ResetToDefault()
        {
            StoreVisited = false;
            PurchaseMade = false;
            PopupShown = false;
        }
    }

    public class MissingSomethingRuntimeState : HomeTabAfterStoreRuntimeState
    {
        /// <summary>
        /// Compares DateTime.Now with the stored purchase date; for example, a purchase at 10:00
        /// yesterday checked at 09:00 today gives about 0.96 days, so the popup stays hidden until
        /// 10:00.
        /// </summary>
        public override bool ShouldShow => base.ShouldShow && (System.DateTime.Now - LazySingleton<Preferences>.Instance.DepositMissingSomethingPackPurchaseDate).TotalDays >= 1;
    }
}
