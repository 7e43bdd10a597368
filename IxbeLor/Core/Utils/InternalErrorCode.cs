namespace IxbeLor.Core.Utils
{
    /// <summary>
    /// Error codes raised by the client itself (no server answer, or an auth answer without an error body).
    /// </summary>
    public enum InternalErrorCode
    {
        /// <summary>
        /// Negative, so it never collides with the positive codes listed below.
        /// </summary>
        UnknownError = -1,
        NoInternetError = 1,
        InvalidVerificationToken = 151,
        UserNotFound = 152,
        InvalidGrant = 153,
        InactiveUser = 154,
        Timeout = 504,
    }
}
