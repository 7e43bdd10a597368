/*
 * Base class for services that talk to the game server. On construction it builds a server
 * communicator from two values: the services configuration for the current SDK environment and the
 * client version read from the SDKConfiguration resource. It then offers awaitable wrappers that
 * turn the communicator's callback-based request methods into tasks. Subclasses can override the
 * two factory methods to supply a different request handler or communicator.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using IxbeLor.Configuration;
using static IxbeLor.Configuration.ServicesConfiguration;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using UnityEngine;
using System.Threading.Tasks;
using Managers;
using UnityEngine.Networking;

namespace Core.Communication
{
    public class BaseSolitaireService
    {
        protected readonly IServerCommunicator ServerCommunicator;
        protected readonly CancellationToken CancellationToken;

        public BaseSolitaireService(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
            // This runs inside the base constructor, so SolitaireGameManager and
            // GameServiceManager must already be set up. An override of either factory method runs
            // before the derived constructor's body.
            ServerCommunicator = CreateCommunicator();
        }

        private IServerCommunicator CreateCommunicator()
        {
            // Selects the services configuration that matches the SDK's current environment.
            var communicatorConfiguration = SolitaireGameManager.Instance.SolitaireConfiguration.SolitaireServicesConfiguration.GetConfiguration(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment);
            // If the resource or its data is missing, the null-conditional chain leaves the
            // version null.
            var clientVersion = Resources.Load<SDKConfigurationObject>("SDKConfiguration")?.configurationData?.GSClientVersion;

            if (communicatorConfiguration == null || clientVersion.IsNullOrEmpty())
            {
                throw new System.NullReferenceException("Configuration data for type CreateCommunicator is null");
            }

            return CreateCommunicator(communicatorConfiguration, clientVersion);
        }

        protected async Task<ServerResponseMessage<TRes>> SendRequestAsync<TReq, TRes>(
            TReq request,
            string endpoint,
            HttpMethod httpMethod,
            params object[] endpointParams)
            where TReq : BaseServerRequest
            where TRes : BaseResponse
        {
            // The TaskCompletionSource turns the callback into a task: the request is sent, and
            // the task completes when the communicator invokes the callback with the response.
            // SetResult throws if the callback runs a second time.
            var tcs = new TaskCompletionSource<ServerResponseMessage<TRes>>();
            SendRequest<TReq, TRes>(request, endpoint, httpMethod, (response => { tcs.SetResult(response); }), endpointParams);
            return await tcs.Task;
        }
        
        protected async Task<ServerResponseMessage<TRes>> SendMultipartFormRequestAsync<TReq, TRes>(
            TReq formData,
            string endpoint, 
            params object[] endpointParams)
            where TReq : List<IMultipartFormSection>
            where TRes : BaseResponse
        {
            var tcs = new TaskCompletionSource<ServerResponseMessage<TRes>>();
            
            // The same callback-to-task bridge as above, but the body is a list of multipart form
            // sections.
            SendMultipartFormRequest<TReq, TRes>(formData, endpoint, (response => { tcs.SetResult(response); }), endpointParams);
            
            return await tcs.Task;
        }
        
        private void SendRequest<TReq, TRes>(
            TReq request,
            string endpoint,
            HttpMethod httpMethod,
            System.Action<ServerResponseMessage<TRes>> callback, 
            params object[] endpointParams)
            where TReq : BaseServerRequest
            where TRes : BaseResponse
        {
            ServerCommunicator.SendRequest(request, endpoint, httpMethod, callback, endpointParams);
        }
        
        
        private void SendMultipartFormRequest<TReq, TRes>(
            TReq formData,
            string endpoint,
            System.Action<ServerResponseMessage<TRes>> callback,
            params object[] endpointParams)
            where TReq : List<IMultipartFormSection>
            where TRes : BaseResponse
            {
                ServerCommunicator.SendMultipartFormRequest(formData, endpoint, callback, endpointParams);
            }

        /// <summary>
        /// Override this to supply another request handler. The default communicator factory below
        /// calls it once for each communicator it builds.
        /// </summary>
        protected virtual IServerRequestHandler CreateRequestHandler()
        {
            return new ServerRequestHandler();
        }
        
        /// <summary>
        /// Override this to supply another communicator. It receives the environment configuration
        /// and client version checked in the private overload.
        /// </summary>
        protected virtual IServerCommunicator CreateCommunicator(CommunicatorConfiguration communicatorConfiguration, string sdkVersion)
        {
            return new TypedServerCommunicator(communicatorConfiguration, sdkVersion, CreateRequestHandler());
        }
    }
}
