/*
 * Turns error codes into InternalError values that carry a message for the user. A message passed
 * in is kept. Otherwise the code is looked up in one switch that covers InternalErrorCode members
 * and common HTTP status codes. Any code with no match gets a generic retry message.
 */
namespace IxbeLor.Core.Utils
{
    public static class ErrorCodeHelper
    {
        private const string DefaultMessage = "Something went wrong. Please try again.";

        public static InternalError GetHumanizedInternalError(InternalErrorCode errorCode)
        {
            return GetHumanizedInternalError((int)errorCode);
        }

        /// <summary>
        /// The defaults of -1 and no message give the generic text, unless -1 matches an
        /// InternalErrorCode case.
        /// </summary>
        public static InternalError GetHumanizedInternalError(int errorCode = -1, string message = null)
        {
            // Null and empty messages both count as absent, so an empty string never becomes the
            // error's message.
            if (string.IsNullOrEmpty(message))
            {
                message = GetHumanizedMessage(errorCode);
            }

            return new InternalError(errorCode, message);
        }

        private static string GetHumanizedMessage(int errorCode)
        {
            // Enum values and raw HTTP codes share one switch. The compiler rejects duplicate case
            // labels, so an InternalErrorCode member whose value equals one of these status
            // numbers would stop the build.
            switch (errorCode)
            {
                case (int)InternalErrorCode.NoInternetError:
                    return "No internet connection. Please check your connection and try again.";
                case (int)InternalErrorCode.InvalidVerificationToken:
                    return "The verification code is invalid. Please try again.";
                case (int)InternalErrorCode.UserNotFound:
                    return "User not found.";
                case (int)InternalErrorCode.InvalidGrant:
                    return "Your session has expired. Please sign in again.";
                case (int)InternalErrorCode.InactiveUser:
                    return "Your account is not active.";
                case 400:
                    return "Bad request.";
                case 401:
                    return "Unauthorized.";
                case 403:
                    return "Access denied.";
                case 404:
                    return "Not found.";
                // HTTP 408 and the internal timeout code map to the same message.
                case 408:
                case (int)InternalErrorCode.Timeout:
                    return "The server is taking too long to respond. Please try again.";
                case 500:
                case 502:
                case 503:
                    return "The server is unavailable. Please try again later.";
                // For example, 418 or any other unlisted code falls through to DefaultMessage.
                default:
                    return DefaultMessage;
            }
        }
    }
}
