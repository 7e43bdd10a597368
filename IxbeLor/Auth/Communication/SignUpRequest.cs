/*
 * Request body for the phone-number sign-up call, serialized under the phoneNumber and
 * applicationName keys.
 */
using IxbeLor.Core.Communication;

namespace IxbeLor.Auth.Communication
{
    [System.Runtime.Serialization.DataContract]
    public class SignUpRequest : BaseServerRequest
    {
        [System.Runtime.Serialization.DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "applicationName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// AuthService fills applicationName with the current environment's client id.
        /// </summary>
        public SignUpRequest(string phoneNumber, string applicationName)
        {
            PhoneNumber = phoneNumber;
            ApplicationName = applicationName;
        }
    }
}
