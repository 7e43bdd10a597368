/*
 * Sends typed requests to a configured server. The URL is built from the server address, API
 * version and formatted endpoint. The request is serialized to UTF-8 JSON, client headers are
 * added, and everything is handed to a RequestMarshal. On completion the injected request handler
 * converts the web request into a ServerResponseMessage for the caller's callback. Multipart form
 * requests follow the same path without JSON serialization.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using static IxbeLor.Configuration.ServicesConfiguration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public class TypedServerCommunicator : IServerCommunicator
    {
        protected readonly IServerRequestHandler ServerRequestHandler;
        protected readonly string SDKVersion;
        private readonly CommunicatorConfiguration _communicatorConfiguration;
        private readonly RequestMarshal _requestMarshal;

        protected string ServerAddress => _communicatorConfiguration.ServerAddressUrl;
        protected string Api => _communicatorConfiguration.ApiVersion;

        public TypedServerCommunicator(CommunicatorConfiguration communicatorConfiguration,
            string sdkVersion, IServerRequestHandler serverRequestHandler)
        {
            _communicatorConfiguration = communicatorConfiguration;
            _requestMarshal = new RequestMarshal();
            SDKVersion = sdkVersion;
            ServerRequestHandler = serverRequestHandler;
        }

        public void SendRequest<TReq, TRes>(TReq request, string endpoint, HttpMethod method,
            Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : class where TRes : class
        {
            string url = BuildUrl(endpoint, endpointParams);
            string jsonString = BuildRequestString(request);
            byte[] serializedRequest = Encoding.UTF8.GetBytes(jsonString);
            // The JSON Content-Type is added only for POST and PUT, so a DELETE body goes out
            // without it. GET still serializes the request, but RequestMarshal drops that body.
            Dictionary<string, string> headers = CreateHeaders(method == HttpMethod.Post || method == HttpMethod.Put);

            _requestMarshal.SendRequest(url, method, serializedRequest, headers,
                (UnityWebRequest result) =>
                {
                    // The callback runs when the web request completes, not before SendRequest
                    // returns.
                    ServerRequestHandler.HandleResponse<TRes>(result, out var serverResponseMessage);
                    callback?.Invoke(serverResponseMessage);
                });
        }

        public void SendMultipartFormRequest<TReq, TRes>(TReq formData, string endpoint,
            Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : List<IMultipartFormSection> where TRes : class
        {
            string url = BuildUrl(endpoint, endpointParams);
            // No JSON Content-Type is added, because UnityWebRequest.Post sets the multipart
            // content type with its boundary.
            Dictionary<string, string> headers = CreateHeaders(false);

            _requestMarshal.SendMultipartFormRequest(url, formData, headers,
                (result) =>
                {
                    ServerRequestHandler.HandleResponse<TRes>(result, out var serverResponseMessage);
                    callback?.Invoke(serverResponseMessage);
                });
        }

        protected virtual string BuildUrl(string endpoint, params object[] endpointParams)
        {
            // Placeholders are filled only when parameters are given; for example
            // "users/{0}/items" with 42 becomes "users/42/items" and then
            // "{ServerAddress}/{Api}/users/42/items".
            if (endpointParams != null && endpointParams.Length > 0)
            {
                endpoint = string.Format(endpoint, endpointParams);
            }

            return $"{ServerAddress}/{Api}/{endpoint}";
        }

        protected virtual string BuildRequestString<TReq>(TReq request) where TReq : class
        {
            try
            {
                // Newtonsoft serializes a null request as the text null, which is still sent as
                // the body.
                return JsonConvert.SerializeObject(request);
            }
            catch (Exception e)
            {
                Debug.LogError("Request serialization exception " + e.Message);
                // Rethrowing makes SendRequest fail before anything is sent, so the callback is
                // never called.
                throw;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each header name may be added only once
        /// here.
        /// </summary>
        protected virtual Dictionary<string, string> CreateHeaders(bool addContentTypeHeader)
        {
            var headers = new Dictionary<string, string>();

            if (addContentTypeHeader)
            {
                headers.Add("Content-Type", "application/json");
            }

            headers.Add("X-Client-Version", Application.version);
            headers.Add("X-Platform-Version", SDKVersion);
            // The stored access token becomes the Authorization value as it stands, with no scheme
            // prefix added here.
            headers.Add("Authorization", LazySingleton<Preferences>.Instance.AccessToken);
            return headers;
        }
    }
}
