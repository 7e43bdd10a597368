/*
 * Wraps the authentication endpoints in async calls. Phone-number sign-up goes through the base
 * class's generic SendRequestAsync. Token requests skip it and use the communicator's
 * UnityWebRequest form post, whose callback is turned into an awaitable task. The two overrides
 * make the base build an AuthServiceServerCommunicator paired with an AuthServiceRequestHandler,
 * and the token path casts to that communicator type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Communication;
using IxbeLor.Managers;
using UnityEngine.Networking;

namespace IxbeLor.Auth.Communication
{
    public class AuthService : BaseService, IAuthApi
    {
        public AuthService(CancellationToken cancellationToken) : base(ServerCommunicatorType.AuthenticationService, cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<AuthResponse>> SendPhoneNumberAsync(string phoneNumber)
        {
            // The client id from the current environment's client credential is sent in the
            // request's ApplicationName field.
            var signUpRequest = new SignUpRequest(phoneNumber, GameServiceManager.Instance.SDKConfiguration.ClientCredentialsConfiguration.GetClientCredential(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment).ClientId);
            return await SendRequestAsync<SignUpRequest, AuthResponse>(signUpRequest, "phone-number/send", HttpMethod.Post);
        }

        public async Task<ServerResponseMessage<AuthResponse>> ConnectTokenAsync(Dictionary<string, string> authDictionary)
        {
            return await SendUnityWebRequestPostAsync(authDictionary);
        }

        private async Task<ServerResponseMessage<AuthResponse>> SendUnityWebRequestPostAsync(Dictionary<string, string> authDictionary)
        {
            // The task finishes only when the communicator's callback calls SetResult, and
            // awaiting it resumes with the parsed response. If the callback never fires, the await
            // never ends.
            var tcs = new TaskCompletionSource<ServerResponseMessage<AuthResponse>>();
            (ServerCommunicator as AuthServiceServerCommunicator).SendConnectToken(authDictionary, "connect/token", (callback) =>
            {
                tcs.SetResult(callback);
            });

            return await tcs.Task;
        }


        protected override IServerCommunicator CreateCommunicator(ServicesConfiguration.CommunicatorConfiguration communicatorConfiguration, string sdkVersion)
        {
            return new AuthServiceServerCommunicator(communicatorConfiguration, sdkVersion, CreateRequestHandler());
        }

        protected override IServerRequestHandler CreateRequestHandler()
        {
            return new AuthServiceRequestHandler();
        }
    }
}
