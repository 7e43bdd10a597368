/*
 * Server response whose "data" field deserializes into the invite-friends user status model.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.InviteFriends.Communication
{
    [DataContract]
    public class InviteFriendsResponse : BaseResponse
    { 
        [DataMember(Name = "data")]
        public InviteFriendsUserStatusModel Data { get; set; }
    }
}
