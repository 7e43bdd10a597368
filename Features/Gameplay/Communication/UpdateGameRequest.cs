/*
 * Request body for updating or submitting a game, pairing the game results with a checksum string.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace Features.Gameplay.Communication
{
    [DataContract]
    public class UpdateGameRequest : BaseServerRequest
    {
        [DataMember(Name = "checkSum")]
        public string CheckSum { get; set; }
        
        [DataMember(Name = "gameResult")]
        public GameResultsData GameResults { get; set; }
    }
}
