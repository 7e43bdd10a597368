/*
 * Data-contract base for server responses. It maps an optional "error" member holding an
 * "errorCode" integer and a "message" string.
 */
using System.Runtime.Serialization;

namespace IxbeLor.Core.Communication
{
    [DataContract]
    public class BaseResponse
    {
        [DataMember(Name = "error")]
        public ErrorData Error { get; set; }

        [DataContract]
        public class ErrorData
        {
            [DataMember(Name = "errorCode")]
            public int ErrorCode { get; set; }

            [DataMember(Name = "message")]
            public string Message { get; set; }
        }
    }
}
