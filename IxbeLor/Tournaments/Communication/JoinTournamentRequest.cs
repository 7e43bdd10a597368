/*
 * Builds the body sent to join a tournament: the template id, the user id, the user's coordinates
 * and a play-again flag. UserLocation is a nested serialized object holding latitude and longitude
 * as floats under their own keys.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication {

    [DataContract]
    public class JoinTournamentRequest : BaseServerRequest {

        /// <summary>
        /// All four values are stored as given; no argument is checked here.
        /// </summary>
        public JoinTournamentRequest(string tournamentTemplateId, string userId, UserLocation userLocation, bool isPlayAgain) {
            TournamentTemplateId = tournamentTemplateId;
            UserId = userId;
            UserLocation = userLocation;
            IsPlayAgain = isPlayAgain;
        }

        [DataMember(Name = "tournamentTemplateId")]
        public string TournamentTemplateId { get; set; }
        
        [DataMember(Name = "userId")]
        public string UserId { get; set; }
        
        [DataMember(Name = "userLocation")]
        public UserLocation UserLocation { get; set; }

        [DataMember(Name = "isPlayAgain")]
        public bool IsPlayAgain { get; set; }
    }

    /// <summary>
    /// Serialized as an object inside the join request, under the userLocation key.
    /// </summary>
    [DataContract]
    public class UserLocation {

        public UserLocation(float latitude, float longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember(Name = "latitude")]
        public float Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public float Longitude { get; set; }
    }
}
