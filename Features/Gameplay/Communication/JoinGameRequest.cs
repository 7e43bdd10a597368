/*
 * Request body for joining a game, carrying only the tournament id under the key tournamentId.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace Features.Gameplay.Communication
{
    [DataContract]
    public class JoinGameRequest : BaseServerRequest
    {
        [DataMember(Name = "tournamentId")]
        public string TournamentId;

        public JoinGameRequest(string tournamentId)
        {
            TournamentId = tournamentId;
        }
    }
}
