/*
 * Extends the product list reply so that each item also carries a variation type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class GetStoreProductsResponse : GetProductsResponse
    {
        /// <summary>
        /// The new modifier hides any inherited Data, so code typed as GetStoreProductsResponse
        /// reads this list while code holding a base reference reads the base member.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public new List<CommonData> Data { get; set; }

        [DataContract]
        public new class CommonData : GetProductsResponse.CommonData
        {
            [DataMember(Name = "variationType")]
            public VariationType VariationType { get; set; }
        }
    }
}
