/*
 * Response to joining a game: optional data that holds the starting board and the gameplay
 * settings. The settings carry the title and text for a pause push message.
 */
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using System.Runtime.Serialization;

namespace Features.Gameplay.Communication
{
    [DataContract]
    public class JoinGameResponse : BaseResponse
    {
        /// <summary>
        /// Data can be null, so a caller must check it before reading the board or the settings.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "solitaireGame")]
            public BoardApiData SolitaireGame { get; set; }
            
            [DataMember(Name = "gamePlaySettings")]
            public GamePlaySettings GamePlaySettings { get; set; }
        }
        
        [DataContract]
        public class GamePlaySettings
        {
            [DataMember(Name = "gamePausePushText")]
            public string GamePausePushText { get; set; }
            
            [DataMember(Name = "gamePausePushTitle")]
            public string GamePausePushTitle { get; set; }
        }
    }
}
