/*
 * Holds the data the store tab is drawn from and decides whether a new instance differs from the
 * one already shown. IsEqual compares the header text, the Amex flag, the count of payment system
 * types, and each deposit package's visible texts and banner URL, in order.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Data;
using IxbeLor.DepositingCash.Data;
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.HomeScreen.Store.Views
{
    public class StoreViewIntent : BaseTabViewIntent
    {
        public string SpecialHeaderText;
        public List<DepositPaymentSystemType> AvailablePaymentSystemTypes;
        public bool IsAmexAvailable;
        public List<DepositPackageVM> DepositPackages;

        /// <summary>
        /// Returns false as soon as one compared field differs. The click actions on the packages
        /// take no part in the comparison.
        /// </summary>
        public override bool IsEqual(BaseTabViewIntent viewIntent)
        {
            if (viewIntent is not StoreViewIntent otherStoreViewIntent)
                return false;

            if (otherStoreViewIntent.SpecialHeaderText != SpecialHeaderText)
                return false;

            if (otherStoreViewIntent.IsAmexAvailable != IsAmexAvailable)
                return false;

            if (otherStoreViewIntent.AvailablePaymentSystemTypes.Count != AvailablePaymentSystemTypes.Count)
                return false;

            if (otherStoreViewIntent.DepositPackages?.Count != DepositPackages?.Count)
                return false;

            // Reached only with equal counts, so a null here means both package lists are null,
            // and that counts as equal.
            if (DepositPackages == null)
                return true;

            // Pairs packages by index, so other[0] is checked against this[0], and so on. The
            // equal counts checked above keep DepositPackages[i] in range.
            var packagesInequality = otherStoreViewIntent.DepositPackages
                .Where((t, i) => t.BannerImageUrl != DepositPackages[i].BannerImageUrl ||
                                 t.BonusAmountText != DepositPackages[i].BonusAmountText ||
                                 t.DepositAmountText != DepositPackages[i].DepositAmountText).Any();


            if (packagesInequality)
                return false;

            return true;
        }
    }

    public class DepositPackageVM
    {
        public string DepositAmountText;
        public string BonusAmountText;
        public string BannerImageUrl;
        public System.Action DepositButtonClickAction;
    }
}
