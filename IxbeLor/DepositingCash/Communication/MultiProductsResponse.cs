/*
 * Describes a timed offer of several deposit packages: an optional data object with an id, a
 * package type, start and end times, its packages and a set of asset URLs. Each package lists
 * cash, bonus cash, virtual currency and xp amounts, two availability counts, a background URL and
 * the user's status. Several C# names differ from their wire keys, so renaming a property keeps
 * matching intact but changing a Name string breaks it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class MultiProductsResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            /// <summary>
            /// Read from the key "packageType" although the property is named Type.
            /// </summary>
            [DataMember(Name = "packageType")]
            public DepositPackageType Type { get; set; }

            [DataMember(Name = "startAt")]
            public DateTime StartAt { get; set; }

            [DataMember(Name = "endAt")]
            public DateTime EndAt { get; set; }

            [DataMember(Name = "packages")]
            public List<MultiProductsPackage> Packages { get; set; }

            [DataMember(Name = "assets")]
            public Assets AssetsData { get; set; }
        }

        [DataContract]
        public class MultiProductsPackage
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "cashAmount")]
            public decimal CashAmount { get; set; }

            [DataMember(Name = "bonusCashAmount")]
            public decimal BonusCashAmount { get; set; }

            /// <summary>
            /// The wire key is "virtualCurrency"; the Amount suffix exists only on the C# side.
            /// </summary>
            [DataMember(Name = "virtualCurrency")]
            public decimal VirtualCurrencyAmount { get; set; }

            [DataMember(Name = "xp")]
            public decimal Xp { get; set; }

            /// <summary>
            /// Both counts are plain ints, so a missing key leaves them at zero rather than null.
            /// </summary>
            [DataMember(Name = "availableAmountForUser")]
            public int AvailableAmountForUser { get; set; }

            [DataMember(Name = "availableAmountUserProgress")]
            public int AvailableAmountUserProgress { get; set; }

            [DataMember(Name = "backgroundAsset")]
            public string BackgroundAssetUrl { get; set; }

            [DataMember(Name = "status")]
            public DepositPackageUserStatus Status { get; set; }
        }

        [DataContract]
        public class Assets
        {
            [DataMember(Name = "header")]
            public string HeaderAssetUrl { get; set; }

            [DataMember(Name = "headerText")]
            public string HeaderTextAssetUrl { get; set; }

            [DataMember(Name = "timer")]
            public string TimerAssetUrl { get; set; }

            /// <summary>
            /// Filled from the key "floatingIcon".
            /// </summary>
            [DataMember(Name = "floatingIcon")]
            public string FloatingBackgroundUrl { get; set; }
        }
    }
}
