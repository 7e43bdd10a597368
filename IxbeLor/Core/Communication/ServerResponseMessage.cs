/*
 * Holds a request's HTTP status code, an optional error, and the deserialized response.
 */
using IxbeLor.Core.Utils;

namespace IxbeLor.Core.Communication
{
    public class ServerResponseMessage<T> where T : class
    {
        public long ResponseCode;
        public InternalError? InternalError;
        public T Response;
    }
}
