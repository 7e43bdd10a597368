/*
 * Response whose data holds a single username string under the key username.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.User.Communication
{
    [DataContract]
    public class UsernameResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "username")]
            public string Username { get; set; }
        }
        
        [DataMember(Name = "data")]
        public CommonData Data { get; set; }
    }
}
