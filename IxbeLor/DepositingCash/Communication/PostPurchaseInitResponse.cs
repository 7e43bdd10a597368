/*
 * Carries the reply to a purchase init call: an optional data object with a session id, whether
 * the user's location was approved, a capture context string and the resolved user location.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PostPurchaseInitResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }

        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// A session id string of this form is what the PurchaseStartRequest and
            /// PurchaseFinishRequest constructors take.
            /// </summary>
            [DataMember(Name = "sessionId")]
            public string SessionId { get; set; }

            [DataMember(Name = "isLocationApproved")]
            public bool IsLocationApproved { get; set; }

            [DataMember(Name = "captureContext")]
            public string CaptureContext { get; set; }

            [DataMember(Name = "userLocation")]
            public UserLocationResponse UserLocationResponse { get; set; }
        }

        /// <summary>
        /// Returns place names and codes as strings, while UserLocationRequest sends raw latitude
        /// and longitude floats.
        /// </summary>
        [DataContract]
        public class UserLocationResponse
        {
            [DataMember(Name = "countryName")]
            public string CountryName { get; set; }

            [DataMember(Name = "stateLongName")]
            public string StateLongName { get; set; }

            [DataMember(Name = "stateShortName")]
            public string StateShortName { get; set; }

            [DataMember(Name = "countryCode")]
            public string СountryCode { get; set; }
        }
    }
}
