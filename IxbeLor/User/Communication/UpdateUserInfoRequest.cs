/*
 * Request body that carries a new user name, serialized under the key userName for the username
 * update call.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.User.Communication
{
    [DataContract]
    public class UpdateUserInfoRequest : BaseServerRequest
    {
        public UpdateUserInfoRequest(string userName)
        {
            UserName = userName;
        }
        
        [DataMember(Name = "userName")] 
        public string UserName { get; set; }
    }
}
