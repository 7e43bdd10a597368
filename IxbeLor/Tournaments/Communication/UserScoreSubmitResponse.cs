/*
 * Models a score-submit reply with the tournament and gameplay data, mapped through Newtonsoft
 * JsonProperty names rather than data-contract attributes.
 */
using System;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;

namespace IxbeLor.Tournaments.Communication
{
    [Serializable]
    public class UserScoreSubmitResponse : BaseResponse
    {
        /// <summary>
        /// May be null; callers check it before use.
        /// </summary>
        [CanBeNull]
        [JsonProperty("data")] 
        public CommonData Data { get; set; }
        
        [Serializable]
        public class CommonData
        {
            [JsonProperty("tournament")]
            public Tournament Tournament { get; set; }
            
            [JsonProperty("gameplayUserData")]
            public GameplayUserData GameplayUserData { get; set; }
        }
    }
}
