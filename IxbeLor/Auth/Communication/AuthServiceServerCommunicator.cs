/*
 * Sends requests to the authentication server with the headers it expects. Generic requests get
 * their headers from CreateHeaders. The token call builds its own UnityWebRequest form post, waits
 * for Unity's completion event, passes the finished request to AuthServiceRequestHandler, and then
 * hands the parsed result to the caller's callback.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Configuration;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Auth.Communication
{
    public class AuthServiceServerCommunicator : TypedServerCommunicator
    {
        public AuthServiceServerCommunicator(ServicesConfiguration.CommunicatorConfiguration communicatorConfiguration, string sdkVersion, IServerRequestHandler serverRequestHandler) : base(communicatorConfiguration, sdkVersion, serverRequestHandler)
        {
        }
        
        protected override Dictionary<string, string> CreateHeaders(bool addContentTypeHeader)
        {
            var headers = new Dictionary<string, string>();
            if(addContentTypeHeader)
                headers.Add("Content-Type", "application/json");
            
            headers.Add("X-Client-Version", Application.version);
            headers.Add("X-Platform-Version", SDKVersion);
            return headers;
        }
        
        public void SendConnectToken(Dictionary<string, string> authDictionary, string endPoint, Action<ServerResponseMessage<AuthResponse>> callback)
        {
            // UnityWebRequest.Post with a string dictionary sends the entries as a URL-encoded
            // form rather than JSON, so only the platform version header is added here.
            var unityWebRequest = UnityWebRequest.Post($"{ServerAddress}/{endPoint}", authDictionary);
            unityWebRequest.SetRequestHeader("X-Platform-Version", SDKVersion);
            SendUnityPostRequest(unityWebRequest, result =>
            {
                ((AuthServiceRequestHandler)ServerRequestHandler).HandleUnityPostResponse(result, out ServerResponseMessage<AuthResponse> serverResponse);
                callback?.Invoke(serverResponse);
            });
        }

        private void SendUnityPostRequest(UnityWebRequest request, Action<UnityWebRequest> callback) {
            // The handler is attached right after sending and runs once the request completes,
            // whether it succeeded or failed.
            request.SendWebRequest().completed += ao => {
                callback?.Invoke(request);
            };
        }
    }
}
