/*
 * Carries what the endless deposit popup needs: the end time, the packages, the assets and the
 * callback that receives a chosen package id.
 */
using System;
using System.Collections.Generic;
using IxbeLor.EndlessDepositPackages.Data;

namespace IxbeLor.EndlessDepositPackages.Views
{
    public class EndlessDepositPopupViewIntent
    {
        public DateTime EndAt;
        public List<EndlessPacksData.DepositPackage> Packages;
        public EndlessPacksData.Assets AssetsData;
        public Action<string> OnItemClick;
    }
}
