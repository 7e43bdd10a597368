/*
 * Base class for services that talk to a server. The constructor picks the communicator
 * configuration for the current environment and the given communicator type, reads the client
 * version from the SDKConfiguration resource, and builds a communicator from both. The request
 * helpers turn the communicator's callback-based sends into awaitable tasks by completing a
 * TaskCompletionSource from the callback. Subclasses can replace the request handler or the
 * communicator through the two virtual factory methods.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public abstract class BaseService
    {
        protected readonly IServerCommunicator ServerCommunicator;
        protected readonly CancellationToken CancellationToken;

        public BaseService(ServerCommunicatorType serverCommunicatorType, CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
            // This runs from the base constructor, so an override of CreateCommunicator or
            // CreateRequestHandler runs before the derived constructor body and must not rely on
            // fields set there.
            ServerCommunicator = CreateCommunicator(serverCommunicatorType);
        }

        private IServerCommunicator CreateCommunicator(ServerCommunicatorType serverCommunicatorType)
        {
            var communicatorConfiguration = GameServiceManager.Instance.SDKConfiguration.ServicesConfiguration.GetConfiguration(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment, serverCommunicatorType);
            // The null-conditional chain yields null when the resource or its configuration data
            // is missing, instead of throwing.
            string sdkVersion = Resources.Load<SDKConfigurationObject>("SDKConfiguration")?.configurationData?.GSClientVersion;
            // A missing configuration, or a version that IsNullOrEmpty flags, stops construction
            // with an exception, so no service exists without a communicator.
            if (communicatorConfiguration == null || sdkVersion.IsNullOrEmpty())
            {
                throw new NullReferenceException("Configuration data for type CreateCommunicator is null");
            }

            return CreateCommunicator(communicatorConfiguration, sdkVersion);
        }

        /// <summary>
        /// Sends a request to the specified endpoint using the service's communicator and returns the server response message.
        /// </summary>
        /// <typeparam name="TReq">The type of the request.</typeparam>
        /// <typeparam name="TRes">The type of the response.</typeparam>
        /// <param name="request">The request object to be sent.</param>
        /// <param name="endpoint">The endpoint to send the request to.</param>
        /// <param name="httpMethod">The HTTP method to use for the request.</param>
        /// <param name="endpointParams">Optional parameters to be passed to the endpoint.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the server response message.</returns>
        protected async Task<ServerResponseMessage<TRes>> SendRequestAsync<TReq, TRes>(TReq request, string endpoint, HttpMethod httpMethod, params object[] endpointParams)
            where TReq : BaseServerRequest where TRes : BaseResponse
        {
            // The returned task completes only when the communicator calls back, so a send that
            // never calls back leaves the awaiting caller waiting.
            var tcs = new TaskCompletionSource<ServerResponseMessage<TRes>>();
            SendRequest<TReq, TRes>(request, endpoint, httpMethod, responseMessage =>
            {
                // SetResult throws if the same callback is invoked a second time, so each request
                // is expected to call back exactly once.
                tcs.SetResult(responseMessage);
            }, endpointParams);

            return await tcs.Task;
        }
        
        /// <summary>
        /// Shorthand for a POST with no endpoint parameters.
        /// </summary>
        protected Task<ServerResponseMessage<TRes>> SendRequestAsync<TReq, TRes>(TReq request, string endpoint)
            where TReq : BaseServerRequest where TRes : BaseResponse => SendRequestAsync<TReq, TRes>(request, endpoint, HttpMethod.Post);

        /// <summary>
        /// Bridges a multipart form send to a task in the same way, with the callback completing
        /// the TaskCompletionSource.
        /// </summary>
        protected async Task<ServerResponseMessage<TRes>> SendMultipartFormRequestAsync<TReq, TRes>(TReq formData, string endpoint, params object[] endpointParams)
            where TReq : List<IMultipartFormSection> where TRes : BaseResponse
        {
            var tcs = new TaskCompletionSource<ServerResponseMessage<TRes>>();
            SendMultipartFormRequest<TReq, TRes>(formData, endpoint, responseMessage =>
            {
                tcs.SetResult(responseMessage);
            }, endpointParams);

            return await tcs.Task;
        }

        private void SendRequest<TReq, TRes>(TReq request, string endpoint, HttpMethod httpMethod, Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : BaseServerRequest where TRes : BaseResponse
        {
            ServerCommunicator.SendRequest<TReq, TRes>(request, endpoint, httpMethod, callback, endpointParams);
        }

        private void SendMultipartFormRequest<TReq, TRes>(TReq formData, string endpoint, Action<ServerResponseMessage<TRes>> callback, params object[] endpointParams)
            where TReq : List<IMultipartFormSection> where TRes : BaseResponse
        {
            ServerCommunicator.SendMultipartFormRequest<TReq, TRes>(formData, endpoint, callback, endpointParams);
        }

        /// <summary>
        /// Default response handler for the communicator; overriding it changes how raw web
        /// requests become ServerResponseMessages.
        /// </summary>
        protected virtual IServerRequestHandler CreateRequestHandler()
        {
            return new ServerRequestHandler();
        }

        /// <summary>
        /// Default communicator factory, which receives the handler from CreateRequestHandler.
        /// </summary>
        protected virtual IServerCommunicator CreateCommunicator(ServicesConfiguration.CommunicatorConfiguration communicatorConfiguration, string sdkVersion)
        {
            return new TypedServerCommunicator(communicatorConfiguration, sdkVersion, CreateRequestHandler());
        }
    }
}
