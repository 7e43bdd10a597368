/*
 * Onboarding reply whose optional data holds the onboarding status and the level at which that
 * status unlocks.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using IxbeLor.Core.Communication;
using IxbeLor.User.Data;

namespace IxbeLor.User.Communication
{
    [DataContract]
    public class UserOnboardingResponse : BaseResponse
    {
        [DataContract]
        public class CommonData
        {
            [DataMember(Name = "status")]
            public UserOnboardingStatus Status { get; set; }
            
            /// <summary>
            /// Level needed to unlock, as reported by the server.
            /// </summary>
            [DataMember(Name = "levelToUnlockStatus")]
            public int LevelToUnlockStatus { get; set; }
        }
    
        [DataMember(Name = "data")]
        [CanBeNull]
        public CommonData Data { get; set; }
    }
}
