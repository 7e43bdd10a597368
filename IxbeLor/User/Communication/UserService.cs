/*
 * Implements the user and onboarding APIs, with each method mapping one server endpoint onto the
 * base class send helpers. Calls without a body pass a null request typed as BaseServerRequest.
 * The token given at construction goes to the base service along with the user-service
 * communicator type.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using UnityEngine.Networking;

namespace IxbeLor.User.Communication
{
    public class UserService : BaseService, IUserApi, IUserOnboardingApi
    {
        public UserService(CancellationToken cancellationToken) : base(ServerCommunicatorType.UserService, cancellationToken) { }

        /// <summary>
        /// Avatar upload goes as multipart form data rather than a JSON body.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> UpdateUserAvatarAsync(List<IMultipartFormSection> formData) =>
            await SendMultipartFormRequestAsync<List<IMultipartFormSection>, BaseResponse>(formData, "user-avatar");
        
        /// <summary>
        /// The client id is sent as a query parameter on a GET.
        /// </summary>
        public async Task<ServerResponseMessage<UsernameResponse>> GetUserNameAsync(string clientId) =>
            await SendRequestAsync<BaseServerRequest, UsernameResponse>(null, $"user-info/username?clientId={clientId}", HttpMethod.Get);
        
        /// <summary>
        /// A PUT that returns the full updated profile, not just the name.
        /// </summary>
        public async Task<ServerResponseMessage<UserResponse>> UpdateUserNameAsync(UpdateUserInfoRequest updateUserInfoRequest) =>
            await SendRequestAsync<UpdateUserInfoRequest, UserResponse>(updateUserInfoRequest, "user-info/username", HttpMethod.Put);

        public async Task<ServerResponseMessage<UserResponse>> GetUserInfoAsync() =>
            await SendRequestAsync<BaseServerRequest, UserResponse>(null, $"user-info", HttpMethod.Get);

        public async Task<ServerResponseMessage<BaseResponse>> DeleteUserAsync() =>
            await SendRequestAsync<BaseServerRequest, BaseResponse>(null, "users/delete", HttpMethod.Delete);
        
        public async Task<ServerResponseMessage<UserOnboardingResponse>> GetOnboardingAsync() =>
            await SendRequestAsync<BaseServerRequest, UserOnboardingResponse>(null, $"user/onboarding", HttpMethod.Get);
        
        public async Task<ServerResponseMessage<BaseResponse>> PostOnboardingAsync() =>
            await SendRequestAsync<BaseServerRequest, BaseResponse>(null, $"user/onboarding", HttpMethod.Post);
       
        /// <summary>
        /// POST with no body that asks the server to unlock live ops for onboarding.
        /// </summary>
        public async Task<ServerResponseMessage<BaseResponse>> OnboardingUnlockLiveOpsAsync() =>
            await SendRequestAsync<BaseServerRequest, BaseResponse>(null, $"user/onboarding/unlock", HttpMethod.Post);
    }
}
