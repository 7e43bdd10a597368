/*
 * Gets and refreshes access tokens and keeps them in Preferences. ConnectTokenAsync builds the
 * form fields for a guest, phone-number or refresh grant and sends them through the AuthService
 * created by Init. On success it stores the token, its absolute expiry and the refresh token.
 * TryToRefreshAuthTokenIfNeed wraps the refresh grant and lets only one refresh run at a time
 * through a shared TaskCompletionSource. It falls back to a guest token when a guest's grant is
 * rejected and reports failure through the caller's callback. Init must run before either network
 * method.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxbeLor.Auth.Communication;
using IxbeLor.Auth.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings;
using IxbeLor.User.Communication;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;

using UnityEngine;
using Random = System.Random;

namespace IxbeLor.Auth.Managers
{
    public class AuthManager : LazySingleton<AuthManager>
    {
        /// <summary>
        /// One day in seconds. A token is due for refresh once its expiry is this close (see
        /// IsNeedToRefreshAuthToken).
        /// </summary>
        private const int RefreshTokenDeltaSec = 86400;
        
        /// <summary>
        /// Non-null while a refresh is in flight, so concurrent callers await its task instead of
        /// starting their own. It completes with true on success and false on failure, then is
        /// reset to null one yield later.
        /// </summary>
        private TaskCompletionSource<bool> _tokenRefreshCompletionSource;

        /// <summary>
        /// Null until Init runs; ConnectTokenAsync and SendPhoneNumberAsync call it directly.
        /// </summary>
        private AuthService _initializationService;

        public void Init(CancellationToken cancellationToken)
        {
            _initializationService = new AuthService(cancellationToken);
        }

        /// <summary>
        /// Only checks that a token string is stored, not whether it has expired.
        /// </summary>
        public bool IsUserAuthorized => !string.IsNullOrEmpty(Preferences.Instance.AccessToken);

        /// <summary>
        /// True when the token has expired or expires within the next day. Expiry 23 h away gives
        /// 82800 s ≤ 86400, so refresh; 2 days away gives 172800 s, so no refresh. A token whose
        /// ExpiresIn is under 86400 s is therefore due as soon as it is stored.
        /// </summary>
        private bool IsNeedToRefreshAuthToken =>
            DateTime.UtcNow >= Preferences.Instance.AccessTokenExpiresIn ||
            Math.Abs((DateTime.UtcNow - Preferences.Instance.AccessTokenExpiresIn).TotalSeconds) <=
            RefreshTokenDeltaSec;

        public   async Task<ServerResponseMessage<AuthResponse>>
                ConnectTokenAsync(bool isLogin, GrantType grantType, string phoneNumber = null,
                    string verificationToken = null)
        {
            var scope = GameServiceManager.Instance.SDKConfiguration.EnvironmentConfiguration.GetScope(
                GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment);

            // A missing scope for the current environment stops the request before any field is
            // built.
            if (scope == null)
            {
                throw new NullReferenceException(
                    $"Scope wasn't setup for {GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment}");
            }

            if (grantType == GrantType.PhoneNumberToken)
            {
                if (phoneNumber.IsNullOrEmpty())
                {
                    throw new NullReferenceException($"phoneNumber can't be null for grantType = PhoneNumberToken");
                }

                if (verificationToken.IsNullOrEmpty())
                {
                    throw new NullReferenceException(
                        $"verificationToken can't be null for grantType = PhoneNumberToken");
                }
            }

            // The guest validation token is created once and persisted, so later guest grants
            // reuse the same value.
            if (grantType == GrantType.GuestToken)
            {
                if (Preferences.Instance.GuestValidationToken.IsNullOrEmpty())
                {
                    Preferences.Instance.GuestValidationToken = Guid.NewGuid().ToString();
                }
            }

            // These fields are shared by every grant; both credentials come from the entry for the
            // current environment.
            var fields = new Dictionary<string, string>()
            {
                {
                    "client_id",
                    GameServiceManager.Instance.SDKConfiguration.ClientCredentialsConfiguration
                        .GetClientCredential(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment).ClientId
                },
                {
                    "client_secret",
                    GameServiceManager.Instance.SDKConfiguration.ClientCredentialsConfiguration
                        .GetClientCredential(GameServiceManager.Instance.SDKConfiguration.CurrentEnvironment)
                        .ClientSecret
                },
                {"scope", scope}
            };

            switch (grantType)
            {
                case GrantType.GuestToken:
                    fields.Add("grant_type", "guest_token");
                    fields.Add("guest_validation_token", Preferences.Instance.GuestValidationToken);
                    break;
                case GrantType.PhoneNumberToken:
                    fields.Add("grant_type", "phone_number_token");
                    fields.Add("phone_number", phoneNumber);
                    fields.Add("verification_token", verificationToken);
                    break;
                case GrantType.RefreshToken:
                {
                    // A registered user with no stored refresh token is logged out, and the method
                    // returns null instead of a response object.
                    if (Preferences.Instance.RefreshToken.IsNullOrEmpty() &&
                        UserManager.Instance.UserData.IsRegistered)
                    {
                        GameServiceManager.Instance.Logout();
                        return null;
                    }

                    fields.Add("grant_type", "refresh_token");
                    fields.Add("refresh_token", Preferences.Instance.RefreshToken);
                    break;
                }
            }

            var response = await _initializationService.ConnectTokenAsync(fields);

            // Tokens are stored only when there is no internal error; on error the previous values
            // stay. With isLogin, all PlayerPrefs are deleted before the new values are written.
            if (!response.InternalError.HasValue)
            {
                if (isLogin)
                {
                    PlayerPrefs.DeleteAll();
                }

                // Stored with its type prefix: TokenType "Bearer" and token "abc" give "Bearer
                // abc".
                Preferences.Instance.AccessToken = $"{response.Response.TokenType} {response.Response.AccessToken}";
                // Turns the relative lifetime into an absolute UTC time: ExpiresIn 3600 at 12:00
                // UTC stores 13:00 UTC.
                Preferences.Instance.AccessTokenExpiresIn = DateTime.UtcNow.AddSeconds(response.Response.ExpiresIn);
                Preferences.Instance.RefreshToken = response.Response.RefreshToken;
            }

            return response;
        }

        /// <summary>
        /// Makes sure a usable token exists, then runs authTokenRefreshed. A call that finds a
        /// refresh in flight only waits for it. On true it runs its own authTokenRefreshed; on
        /// false it returns without invoking its cantRefreshToken, which only the starting call
        /// invokes. isNeedForceRefresh skips the expiry check.
        /// </summary>
        public async Task TryToRefreshAuthTokenIfNeed(bool isNeedToShowLoading, bool isNeedForceRefresh,
            Action cantRefreshToken, string sourceForEvents, Func<Task> authTokenRefreshed = null)
        {
            if (_tokenRefreshCompletionSource != null)
            {
                if (await _tokenRefreshCompletionSource.Task)
                {
                    if (authTokenRefreshed != null)
                    {
                        await authTokenRefreshed();
                    }
                }

                return;
            }

            _tokenRefreshCompletionSource = new TaskCompletionSource<bool>();

            // The token is still valid, so the shared source completes as success without a
            // network call.
            if (!isNeedForceRefresh && !IsNeedToRefreshAuthToken)
            {
                await SetResultToTaskCompletionSource(authTokenRefreshed);
            }
            else
            {
                await ConnectToken(isNeedToShowLoading, sourceForEvents, authTokenRefreshed);
            }

            // Tries the refresh grant. Every path completes the shared source, except a pending
            // error retry, which leaves it open until a retry finishes.
            async Task ConnectToken(bool isNeedToShowLoading, string sourceForEvents, Func<Task> authTokenRefreshed)
            {
                try
                {
                    ShowLoadingIfNeed(isNeedToShowLoading);

                    var serverResponse = await ConnectTokenAsync(false, GrantType.RefreshToken);

                    HideLoadingIfNeed(isNeedToShowLoading);

                    if (serverResponse.InternalError.HasValue)
                    {
                        // An invalid grant means the refresh token was rejected. Registered users
                        // fail the refresh; guests try to get a fresh guest token instead.
                        if (serverResponse.InternalError.Value.ErrorCode == (int)InternalErrorCode.InvalidGrant)
                        {
                            if (UserManager.Instance.UserData?.IsRegistered == true)
                            {
                                RemoveUserAndShowLoginPopup();
                            }
                            else
                            {
                                await ConnectGuestToken(isNeedToShowLoading, sourceForEvents, authTokenRefreshed);
                            }
                        }
                        else
                        {
                            // Other errors go to ErrorHandler with a retry action that reruns this
                            // refresh unawaited. This call then stays pending on the shared source
                            // until a retry completes it.
                            ErrorHandler.HandleError(serverResponse.InternalError.Value, () =>
                            {
                                ConnectToken(isNeedToShowLoading,
                                    sourceForEvents, authTokenRefreshed).FireAndForget("no name");
                            }, null, sourceForEvents);
                            await _tokenRefreshCompletionSource.Task;
                        }
                    }
                    else
                    {
                        await SetResultToTaskCompletionSource(authTokenRefreshed);
                    }
                }
                catch (Exception e)
                {
                    // Any exception hides the HUD and fails the refresh for this caller and all
                    // waiters.
                    Debug.LogError(e);
                    HideLoadingIfNeed(isNeedToShowLoading);
                    RemoveUserAndShowLoginPopup();
                }
            }

            // Same flow for the guest grant, with errors retried through ErrorHandler the same
            // way.
            async Task ConnectGuestToken(bool isNeedToShowLoading, string sourceForEvents,
                Func<Task> authTokenRefreshed)
            {
                ShowLoadingIfNeed(isNeedToShowLoading);

                try
                {
                    var serverResponse = await ConnectTokenAsync(false, GrantType.GuestToken);

                    HideLoadingIfNeed(isNeedToShowLoading);

                    if (serverResponse.InternalError.HasValue)
                    {
                        ErrorHandler.HandleError(serverResponse.InternalError.Value, () =>
                        {
                            ConnectGuestToken(isNeedToShowLoading, sourceForEvents,
                                authTokenRefreshed).FireAndForget("no name");
                        }, null, sourceForEvents);
                        await _tokenRefreshCompletionSource.Task;
                    }
                    else
                    {
                        await SetResultToTaskCompletionSource(authTokenRefreshed);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    HideLoadingIfNeed(isNeedToShowLoading);
                    RemoveUserAndShowLoginPopup();
                }
            }

            void ShowLoadingIfNeed(bool isNeedToShowLoading)
            {
                if (isNeedToShowLoading)
                {
                    LoadingHUDManager.Instance.Show();
                }
            }

            void HideLoadingIfNeed(bool isNeedToShowLoading)
            {
                if (isNeedToShowLoading)
                {
                    LoadingHUDManager.Instance.Hide();
                }
            }

            // Runs the starting caller's callback before waiters are released with true, so its
            // work comes before theirs.
            async Task SetResultToTaskCompletionSource(Func<Task> authTokenRefreshed)
            {
                if (authTokenRefreshed != null)
                {
                    await authTokenRefreshed();
                }

                _tokenRefreshCompletionSource.SetResult(true);

                // The field is cleared only after a yield. A call arriving in between still sees
                // the completed source and takes its result instead of starting a new refresh.
                await Task.Yield();

                _tokenRefreshCompletionSource = null;
            }

            // Completes the shared source with false before invoking cantRefreshToken. Because it
            // is async void, callers do not wait for the field reset after the yield.
            async void RemoveUserAndShowLoginPopup()
            {
                _tokenRefreshCompletionSource.SetResult(false);

                cantRefreshToken?.Invoke();

                await Task.Yield();

                _tokenRefreshCompletionSource = null;
            }
        }

        /// <summary>
        /// Passes the request to the AuthService and stores nothing.
        /// </summary>
        public async Task<ServerResponseMessage<AuthResponse>> SendPhoneNumberAsync(string phoneNumber)
        {
            return await _initializationService.SendPhoneNumberAsync(phoneNumber);
        }
    }
}
