/*
 * Same rating-and-text payload and wire names as RateUsRequest, kept as a separate request type on
 * the shared server request base.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;

namespace IxbeLor.RateUs.Communication
{
    [DataContract]
    public class RateUsRequestPut : BaseServerRequest
    { 
        [DataMember(Name = "rate")] 
        public int Rate { get; set; }
        
        [DataMember(Name = "text")] 
        public string Message { get; set; }
    }
}
