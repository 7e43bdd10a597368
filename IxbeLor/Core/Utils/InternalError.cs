/*
 * Immutable pair of an integer error code and a message; ToString gives "code: message", e.g.
 * "504: Timeout".
 */
namespace IxbeLor.Core.Utils
{
    public struct InternalError
    {
        public int ErrorCode { get; }
        public string Message { get; }

        public InternalError(int errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public override string ToString()
        {
            return $"{ErrorCode}: {Message}";
        }
    }
}
