/*
 * Declares a callback-based request sender. SendRequest takes a request object, endpoint,
 * HttpMethod and a callback that receives ServerResponseMessage<TRes>. SendMultipartFormRequest
 * takes a List<IMultipartFormSection> as the request and no HttpMethod. Both end with params
 * endpointParams.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public interface IServerCommunicator
    {
        public void SendRequest<TReq, TRes>(TReq request, string endpoint, HttpMethod method, Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : class
            where TRes : class;
        
        public void SendMultipartFormRequest<TReq, TRes>(TReq request, string endpoint, Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : List<IMultipartFormSection>
            where TRes : class;
    }
}
