/*
 * Names three grant kinds: guest, phone number and refresh token.
 */
namespace IxbeLor.Auth.Data
{
    public enum GrantType
    {
        GuestToken,
        PhoneNumberToken,
        RefreshToken
    }
}
