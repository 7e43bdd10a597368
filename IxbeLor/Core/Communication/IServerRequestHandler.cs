/*
 * Turns a finished UnityWebRequest into a typed ServerResponseMessage, returned through an out
 * parameter.
 */
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public interface IServerRequestHandler
    {
        public void HandleResponse<T>(UnityWebRequest unityWebRequest, out ServerResponseMessage<T> serverResponseMessage) where T : class;
    }
}
