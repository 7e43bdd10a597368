/*
 * Request body holding a latitude and longitude as floats, with the same JSON keys as UserLocation
 * but placed at the top level.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication {

    [DataContract]
    public class ValidateLocationRequest : BaseServerRequest {

        public ValidateLocationRequest(float latitude, float longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember(Name = "latitude")]
        public float Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public float Longitude { get; set; }
    }
}
