/*
 * Models the location-check reply: whether the location is approved and the country code it
 * resolved to.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class ValidateLocationResponse : BaseResponse
    {
        /// <summary>
        /// May be null; check it before reading IsApproved.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "isApproved")]
            public bool IsApproved { get; set; }
            
            [DataMember(Name = "location")]
            public Location Location { get; set; }
        }
        
        /// <summary>
        /// Holds only the country code from the reply.
        /// </summary>
        [DataContract]
        public class Location
        {
            [DataMember(Name = "countryCode")]
            public string CountryCode { get; set; }
        }
    }
}
