/*
 * Response to fetching a game's results: optional data that carries the saved game results and the
 * checksum sent with them.
 */
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using System.Runtime.Serialization;

namespace Features.Gameplay.Communication
{
    [DataContract]
    public class GetGameResponse : BaseResponse
    {
        /// <summary>
        /// Data is marked as possibly null, so callers must check it before reading the results.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "gameResult")]
            public GameResultsData GameResults { get; set; }

            [DataMember(Name = "checkSum")] 
            public string CheckSum { get; set; }
        }
    }
}
