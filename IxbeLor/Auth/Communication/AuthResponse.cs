/*
 * Holds the token reply from the authentication service. The DataMember names match the OAuth 2.0
 * token response fields, and Newtonsoft.Json uses those names when AuthServiceRequestHandler
 * deserializes the body. Error details come through the inherited BaseResponse.
 */
using IxbeLor.Core.Communication;

namespace IxbeLor.Auth.Communication
{
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class AuthResponse : BaseResponse
    {
        [System.Runtime.Serialization.DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "scope")]
        public string Scope { get; set; }
    }
}
