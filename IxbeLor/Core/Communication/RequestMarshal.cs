/*
 * Builds UnityWebRequests and sends them: a raw byte body for GET, PUT, POST and DELETE, or a
 * multipart form POST, with the supplied headers set on each before sending. Sending does not
 * block. The caller's callback receives the finished UnityWebRequest when the operation's
 * completed event fires, so status, result and body are read from it there.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public class RequestMarshal
    {
        public void SendRequest(string url,
            HttpMethod method,
            byte[] serializedRequest,
            Dictionary<string, string> headers,
            Action<UnityWebRequest> callback)
        {
            UnityWebRequest webRequest = CreateRequest(url, method, serializedRequest, headers);
            // Attaching the completed handler after SendWebRequest still works, because an
            // AsyncOperation calls a handler added after completion right away.
            var asyncOp = webRequest.SendWebRequest();
            Debug.Log($"{method} : {url}");
            // The same request object is passed to the callback, so the callback reads
            // responseCode, result and downloadHandler from it.
            asyncOp.completed += (ao) => { callback?.Invoke(webRequest); };
        }
        
        public void SendMultipartFormRequest(string url,
            List<IMultipartFormSection> formData,
            Dictionary<string, string> headers,
            Action<UnityWebRequest> callback)
        {
            UnityWebRequest webRequest = CreateRequestPostMultipart(url, formData, headers);
            var asyncOp = webRequest.SendWebRequest();
            asyncOp.completed += (ao) => { callback?.Invoke(webRequest); };
        }

        private UnityWebRequest CreateRequest(string url,
            HttpMethod method,
            byte[] serializedRequest,
            Dictionary<string, string> headers)
        {
            // Headers are applied after the verb-specific request is built, so they can replace
            // headers that construction set.
            UnityWebRequest webRequest = CreateRequiredRequest(url, method, serializedRequest);
            UpdateHeaders(webRequest, headers);
            return webRequest;
        }
        
        private UnityWebRequest CreateRequestPostMultipart(string url,
            List<IMultipartFormSection> formData,
            Dictionary<string, string> headers)
        {
            // UnityWebRequest.Post with form sections builds the multipart body and its content
            // type itself.
            UnityWebRequest webRequest = UnityWebRequest.Post(url, formData);
            UpdateHeaders(webRequest, headers);
            return webRequest;
        }

        private void UpdateHeaders(UnityWebRequest unityWebRequest, Dictionary<string, string> headers)
        {
            // The headers dictionary must not be null, since foreach over null throws before the
            // request is sent.
            foreach (var keyValuePair in headers)
            {
                unityWebRequest.SetRequestHeader(keyValuePair.Key, keyValuePair.Value);
            }
        }

        private UnityWebRequest CreateRequiredRequest(string url,
            HttpMethod method,
            byte[] serializedRequest)
        {
            // HttpMethod's == compares method names, so any HttpMethod instance named GET, PUT,
            // POST or DELETE matches, not only the static properties.
            if (method == HttpMethod.Get)
            {
                // GET ignores serializedRequest, so no body is sent even if one was serialized.
                return CreateRequestGet(url);
            }
            else if (method == HttpMethod.Put)
            {
                return CreateRequestPut(url, serializedRequest);
            }
            else if (method == HttpMethod.Post)
            {
                return CreateRequestPost(url, serializedRequest);
            }
            else if (method == HttpMethod.Delete)
            {
                return CreateRequestDelete(url, serializedRequest);
            }
            else
            {
                // Any other verb, such as PATCH or HEAD, throws here before anything is sent.
                throw new Exception("Unsupported HttpMethod");
            }
        }
        
        private UnityWebRequest CreateRequestGet(string url)
        {
            return UnityWebRequest.Get(url);
        }

        private UnityWebRequest CreateRequestPost(string url, byte[] serializedRequest)
        {
            // A DownloadHandlerBuffer is needed so that downloadHandler.text holds the response
            // body later, and UploadHandlerRaw sends the bytes unchanged.
            return new UnityWebRequest(url, ToHttpVerb(HttpMethod.Post))
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(serializedRequest)
            };
        }
        
        private UnityWebRequest CreateRequestDelete(string url, byte[] serializedRequest)
        {
            // DELETE also carries the serialized body, unlike GET.
            return new UnityWebRequest(url, ToHttpVerb(HttpMethod.Delete))
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(serializedRequest)
            };
        }

        private UnityWebRequest CreateRequestPut(string url, byte[] serializedRequest)
        {
            return new UnityWebRequest(url, ToHttpVerb(HttpMethod.Put))
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(serializedRequest)
            };
        }

        /// <summary>
        /// Maps an HttpMethod to Unity's verb constant; methods other than these four give an empty
        /// string.
        /// </summary>
        private string ToHttpVerb(HttpMethod method)
        {
            if (method == HttpMethod.Get)
            {
                return UnityWebRequest.kHttpVerbGET;
            }
            else if (method == HttpMethod.Post)
            {
                return UnityWebRequest.kHttpVerbPOST;
            }
            else if (method == HttpMethod.Put)
            {
                return UnityWebRequest.kHttpVerbPUT;
            }
            else if (method == HttpMethod.Delete)
            {
                return UnityWebRequest.kHttpVerbDELETE;
            }
            return "";
        }

    }
}
