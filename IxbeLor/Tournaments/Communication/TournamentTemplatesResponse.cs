/*
 * Models the reply listing every available tournament template.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication
{
    [DataContract]
    public class TournamentTemplatesResponse : BaseResponse
    {
        /// <summary>
        /// May be null; read Templates only after checking it.
        /// </summary>
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
        
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "templates")]
            public List<TournamentTemplate> Templates { get; set; }
        }
    }
}
