/*
 * Keeps the user's profile in memory and in PlayerPrefs, and wraps the user web service calls.
 * Init must run before any other call: it creates the service with the cancellation token and
 * reloads any cached profile. The fetch and rename calls store the returned profile through the
 * UserData setter. That setter saves it as JSON and raises the static update event. Depositor
 * status combines the profile flag with a stored preference flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.User.Communication;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.User.Managers
{
    public class UserManager : LazySingleton<UserManager>
    {
        private UserService _userService;
        
        /// <summary>
        /// PlayerPrefs key that holds the profile JSON between runs.
        /// </summary>
        private const string UserDataKey = "UserData";
        /// <summary>
        /// Raised only when the IsDepositor setter runs while the user was not yet a depositor;
        /// nothing shown resets it.
        /// </summary>
        private bool _userBecomeDepositorDuringSession;

        private UserCommonData _userData;
        public UserCommonData UserData
        {
            get => _userData;
            set
            {
                _userData = value;
                // Every assignment, null included, is saved before listeners are notified.
                PlayerPrefs.SetString(UserDataKey, Newtonsoft.Json.JsonConvert.SerializeObject(_userData));
                OnUserInfoUpdated(_userData);
            }
        }

        public bool UserBecomeDepositorDuringSession => _userBecomeDepositorDuringSession;

        public bool IsDepositor
        {
            // True if either the profile or the stored preference says so; a null profile counts
            // as false.
            get => (UserData?.IsDepositor ?? false) || LazySingleton<Preferences>.Instance.IsDepositor;
            set
            {
                // The assigned value is ignored, so any set makes the user a depositor. The
                // session flag is raised only on the change from false, e.g. profile false and
                // preference false, then flag true and preference true.
                if (!LazySingleton<UserManager>.Instance.IsDepositor)
                    _userBecomeDepositorDuringSession = true;

                LazySingleton<Preferences>.Instance.IsDepositor = true;
            }
        }

        /// <summary>
        /// Static and given a no-op handler, so it can be invoked without a null check.
        /// </summary>
        public static event Action<UserCommonData> OnUserInfoUpdated = a => { };
        public event Action OnUserInfoUpdatedOnLogin = () => { };

        public void Init(CancellationToken cancellationToken)
        {
            _userService = new UserService(cancellationToken);
            RestoreData();
        }

        public async Task<ServerResponseMessage<BaseResponse>> UpdateUserAvatarAsync(byte[] userAvatar, string name)
        {
            // A random GUID is used when the name is null or empty; ".png" is always appended, so
            // the name should carry no extension.
            string fileNameWithoutFormat = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name;
            List<IMultipartFormSection> formSections = new List<IMultipartFormSection>
            {
                new MultipartFormFileSection("Avatar", userAvatar, fileNameWithoutFormat + ".png",
                    "image/png"),
            };
            return await _userService.UpdateUserAvatarAsync(formSections);
        }

        public async Task<ServerResponseMessage<UsernameResponse>> GenerateUserNameAsync()
        {
            // Sends the client ID of the current environment's credentials.
            string clientId = GameServiceManager.Instance.SDKConfiguration.ClientCredentialsConfiguration.GetClientCredential(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment).ClientId;
            return await _userService.GetUserNameAsync(clientId);
        }

        public async Task<ServerResponseMessage<UserResponse>> UpdateUserNameAsync(string userName)
        {
            UpdateUserInfoRequest request = new UpdateUserInfoRequest(userName);
            ServerResponseMessage<UserResponse> responseUserName = await _userService.UpdateUserNameAsync(request);
            
            // The profile is replaced only when there is no internal error and the data is
            // non-null; otherwise the response is returned as it came.
            if (!responseUserName.InternalError.HasValue)
            {
                if (responseUserName.Response.Data != null)
                {
                    LazySingleton<UserManager>.Instance.UserData = responseUserName.Response.Data;
                }
            }

            return responseUserName;
        }

        public async Task<ServerResponseMessage<UserResponse>> GetUserInfoAsync(bool onLogin = false)
        {
            ServerResponseMessage<UserResponse> response = await _userService.GetUserInfoAsync();
            if (!response.InternalError.HasValue)
            {
                if (response.Response.Data != null)
                {
                    LazySingleton<UserManager>.Instance.UserData = response.Response.Data;

                    // The login event fires only after the new profile has been stored.
                    if (onLogin)
                    {
                        OnUserInfoUpdatedOnLogin();
                    }
                }
            }

            return response;
        }

        public async Task UpdateUserInfo(string sourceForEvents)
        {
            try
            {
                ServerResponseMessage<UserResponse> responsePlayerInfo = await GetUserInfoAsync();
                if (responsePlayerInfo.InternalError.HasValue)
                {
                    // The retry action reruns this method fire-and-forget with the same event
                    // source.
                    ErrorHandler.HandleError(responsePlayerInfo.InternalError.Value,
                        retryAction: () => IxbeLor.Core.Extensions.TaskExtensions.FireAndForget(UpdateUserInfo(sourceForEvents), "no name"),
                        closeAction: null, sourceForEvents);
                    return;
                }

                // A reply without an internal error but with no data is still reported, using the
                // humanized error for code -1.
                if (responsePlayerInfo.Response.Data == null)
                {
                    ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1, null),
                        retryAction: () => IxbeLor.Core.Extensions.TaskExtensions.FireAndForget(UpdateUserInfo(sourceForEvents), "no name"),
                        closeAction: null, sourceForEvents);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are only logged, so awaiting callers never see the failure.
                Debug.LogError(exception.Message);
            }
        }

        /// <summary>
        /// Clears memory only: the PlayerPrefs copy stays, no event is raised, and RestoreData
        /// would load it again.
        /// </summary>
        public void Clear() => _userData = null;

        private void RestoreData()
        {
            // Without the key the profile stays null.
            if (PlayerPrefs.HasKey(UserDataKey))
                _userData = Newtonsoft.Json.JsonConvert.DeserializeObject<UserCommonData>(PlayerPrefs.GetString(UserDataKey));
        }

        public async Task<ServerResponseMessage<BaseResponse>> DeleteUser()
        {
            // The local and cached profile are left unchanged here.
            var serverResponseMessage = await _userService.DeleteUserAsync();
            return serverResponseMessage;
        }
    }
}
