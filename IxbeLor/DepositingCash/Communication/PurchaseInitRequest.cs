/*
 * Builds the purchase init call body from a payment system, a user location, a product id, a flag
 * for whether a capture context is needed and a tournament template id, all set through the
 * constructor. UserLocationRequest nests the coordinates under "userLocation".
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Communication
{
    [DataContract]
    public class PurchaseInitRequest : BaseServerRequest
    {
        /// <summary>
        /// Parameters are positional: productId comes before needCaptureContext, and tournamentId
        /// is stored as TournamentTemplateId under the key "tournamentTemplateId".
        /// </summary>
        public PurchaseInitRequest(DepositPaymentSystemType paymentSystemType, UserLocationRequest userLocation,
            string productId, bool needCaptureContext, string tournamentId)
        {
            PaymentSystemType = paymentSystemType;
            UserLocation = userLocation;
            NeedCaptureContext = needCaptureContext;
            ProductId = productId;
            TournamentTemplateId = tournamentId;
        }

        [DataMember(Name = "paymentSystemType")]
        public DepositPaymentSystemType PaymentSystemType { get; set; }

        [DataMember(Name = "userLocation")]
        public UserLocationRequest UserLocation { get; set; }

        [DataMember(Name = "needCaptureContext")]
        public bool NeedCaptureContext { get; set; }

        [DataMember(Name = "productId")]
        public string ProductId { get; set; }

        [DataMember(Name = "tournamentTemplateId")]
        public string TournamentTemplateId { get; set; }
    }

    [DataContract]
    public class UserLocationRequest
    {
        /// <summary>
        /// Both arguments are floats, so swapping them still compiles; latitude must come first,
        /// e.g. (51.5f, -0.12f) sends latitude 51.5 and longitude -0.12.
        /// </summary>
        public UserLocationRequest(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember(Name = "latitude")]
        public float Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public float Longitude { get; set; }
    }
}
