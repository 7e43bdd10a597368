/*
 * Data contract for the deposit products list: an optional list of product entries with cash,
 * bonus and virtual currency amounts, package type, per-user purchase limits, an optional start
 * and end window, order index, asset URLs, variation type and wheel info. Nested Assets maps image
 * URLs by JSON key, and the class also exposes banner key strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class GetProductsResponse : BaseResponse
    {
        [DataMember(Name = "data")] 
        [CanBeNull]
        public List<CommonData> Data { get; set; }

        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }
            
            [DataMember(Name = "cashAmount")]
            public decimal CashAmount { get; set; }
            
            [DataMember(Name = "bonusCashAmount")]
            public decimal BonusCashAmount { get; set; }
            
            [DataMember(Name = "virtualCurrency")]
            public decimal VirtualCurrencyAmount { get; set; }
            
            [DataMember(Name = "packageType")]
            public DepositPackageType PackageType { get; set; }

            [DataMember(Name = "banners")]
            [CanBeNull]
            public Dictionary<string, string> Banners { get; set; }

            /// <summary>
            /// The key availableAmountForUser maps to MaxAvailableAmount and
            /// availablePurchasesForUser to CurrentAvailableAmount, so the property names do not
            /// mirror the keys.
            /// </summary>
            [DataMember(Name = "availableAmountForUser")]    
            public int? MaxAvailableAmount { get; set; }
            
            [DataMember(Name = "availablePurchasesForUser")]    
            public int? CurrentAvailableAmount { get; set; }
            
            [DataMember(Name = "startAt")]    
            public DateTime? StartAt { get; set; }
            
            [DataMember(Name = "endAt")]    
            public DateTime? EndAt { get; set; }
            
            /// <summary>
            /// Nullable; DynamicPackData falls back to 0 through GetValueOrDefault when it is
            /// absent.
            /// </summary>
            [DataMember(Name = "orderIndex")]    
            [CanBeNull]
            public int? OrderIndex { get; set; }

            [DataMember(Name = "assets")]    
            public Assets Assets { get; set; }
            
            [DataMember(Name = "variationType")]    
            public VariationType VariationType { get; set; }
            
            /// <summary>
            /// Reuses the WheelInfo type nested in UnclaimedDepositsResponse.
            /// </summary>
            [DataMember(Name = "wheelInfo")]    
            public UnclaimedDepositsResponse.WheelInfo WheelInfo { get; set; }
        }
        
        [DataContract]
        public class Assets
        {
            /// <summary>
            /// Keys popUp, cta, floatingIcon and moreValue map to MainBackground, ButtonBackground,
            /// FloatingBackground and MoreValueSprite; DynamicPackData passes these URL strings to
            /// a sprite downloader.
            /// </summary>
            [DataMember(Name = "popUp")]    
            public string MainBackground { get; set; }
            
            [DataMember(Name = "cta")]    
            public string ButtonBackground { get; set; }
            
            [DataMember(Name = "floatingIcon")]    
            public string FloatingBackground { get; set; }
            
            [DataMember(Name = "moreValue")]    
            public string MoreValueSprite { get; set; }
            
            [DataMember(Name = "header")]    
            [CanBeNull]
            public string HeaderSprite { get; set; }
        }
        
        /// <summary>
        /// Members take the implicit values Default = 0 and StandardVariation = 1.
        /// </summary>
        public enum VariationType
        {
            Default,
            StandardVariation
        }
        
        public const string OfferBannerKey = "offerBanner";
        public const string Banner1 = "banner1";
        public const string Banner2 = "banner2";
        public const string Banner3 = "banner3";
    }
}
