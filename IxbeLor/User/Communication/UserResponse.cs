/*
 * Standard response whose data, possibly null, is the user's profile.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;

namespace IxbeLor.User.Communication
{
    [DataContract]
    public class UserResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        [CanBeNull]
        public UserCommonData Data { get; set; }
    }
}
