/*
 * Declares async user account calls. The avatar update sends a list of Unity multipart form
 * sections, the name update sends an UpdateUserInfoRequest and returns a UserResponse like the
 * info read does, and delete takes no arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace IxbeLor.User.Communication
{
    public interface IUserApi
    {
        Task<ServerResponseMessage<BaseResponse>> UpdateUserAvatarAsync(List<IMultipartFormSection> formData);

        Task<ServerResponseMessage<UserResponse>> UpdateUserNameAsync(UpdateUserInfoRequest updateUserInfoRequest);
        
        Task<ServerResponseMessage<UserResponse>> GetUserInfoAsync();

        Task<ServerResponseMessage<BaseResponse>> DeleteUserAsync();
    }
}
