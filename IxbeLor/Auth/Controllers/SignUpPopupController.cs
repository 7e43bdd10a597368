/*
 * Runs the guest sign-up popup, where a new player picks an avatar and a name before a guest
 * account is created. On load it requests a generated name and picks a random preset avatar, and
 * the avatar chooser and name field then update three shared fields. Apply starts a chain: guest
 * token, onboarding, avatar upload, name upload, and finally OnUserSignInCallback and Close. Each
 * step shows and hides the loading HUD and sends errors to ErrorHandler. The login button instead
 * opens the sign-in popup and reports success through OnUserLoginCallback.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Auth.Data;
using IxbeLor.Auth.Managers;
using IxbeLor.Auth.Views;
using IxbeLor.Content;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Utils;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.Auth.Controllers
{
    /// <summary>
    /// Settings passed in when the popup opens. OnUserSignInCallback runs after the guest sign-up
    /// chain succeeds, and OnUserLoginCallback runs after a sign-in from the login popup, each just
    /// before this popup closes.
    /// </summary>
    public class SignUpPopupIntent
    {
        public bool ShowCloseButton;
        public Action OnUserSignInCallback;
        public Action OnUserLoginCallback;
    }
    
    
    public class SignUpPopupController : NavViewController<SignUpPopupView, SignUpPopupIntent>
    {
        public const string GuestUserNamesPath = "guest-user-names";
        
        /// <summary>
        /// Index of the chosen preset avatar in AvatarAssetsProvider, used for the upload only
        /// while _customAvatarSprite is null.
        /// </summary>
        private int _avatarIndex;
        private Sprite _customAvatarSprite;
        /// <summary>
        /// The current name. An empty string blocks Apply, and the value is replaced by each
        /// generated name and each finished edit.
        /// </summary>
        private string _name = "";
        
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.LoginClicked += OnLoginClicked;
            View.ChangeAvatarClicked += OnChangeAvatarClicked;
            View.ApplyButtonClicked += OnApplyButtonClicked;
            View.RefreshNameClicked += OnRefreshNameClicked;
            View.NameEndEdit += OnNameEndEdit;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.LoginClicked -= OnLoginClicked;
            View.ChangeAvatarClicked -= OnChangeAvatarClicked;
            View.RefreshNameClicked -= OnRefreshNameClicked;
            View.NameEndEdit -= OnNameEndEdit;
            View.ApplyButtonClicked -= OnApplyButtonClicked;
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            GenerateRandomUsernameAsync().FireAndForget();

            _customAvatarSprite = null;
            // Random.Range with int bounds excludes the upper bound, so with 12 avatars the index
            // falls between 0 and 11.
            _avatarIndex = UnityEngine.Random.Range(0, LazySingleton<AvatarAssetsProvider>.Instance.AvatarElementsMap.Count);
            var element = LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(_avatarIndex);
            View.SetAvatarSprite(element.Sprite);
            Analytics.Instance.LogEvent(ViewedEvent.VIEWED, ViewedEvent.POP_UP, ViewedEvent.LANDING, ViewedEvent.CHOOSE_YOUR_AVATAR);
        }

        private void OnChangeAvatarClicked()
        {
            Analytics.Instance.LogEvent(ClickedEvents.CLICKED, ClickedEvents.EDIT_AVATAR, ViewedEvent.LANDING, ClickedEvents.CHOOSE_YOUR_AVATAR);
            // The chooser receives the current index and a lookup from index to sprite, and it
            // reports the choice back through OnImageChanged.
            PopupNavManager.Instance.ShowPopup<ChooseAvatarPopupController>(new ChooseAvatarDisplayControllerIntent()
            {
                Callback = OnImageChanged,
                SpriteIndex = _avatarIndex,
                SourceForAnalytics = ViewedEvent.LANDING,
                GetAvatarSprite = (index) =>
                {
                    var element = LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(index);
                    return element.Sprite;
                }
        });
        }

        /// <summary>
        /// A non-null index means a preset was chosen, so the custom sprite is cleared and the
        /// index drives the upload. A null index means a custom image, which is kept as a sprite
        /// while the old index stays as it is.
        /// </summary>
        private void OnImageChanged(Sprite avatarSprite, int? newSelectedImageIndex)
        {
            if (newSelectedImageIndex != null)
            {
                _avatarIndex = newSelectedImageIndex.Value;
                var element = LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(_avatarIndex);
                _customAvatarSprite = null;
                View.SetAvatarSprite(element.Sprite);
            }
            else
            {
                _customAvatarSprite = avatarSprite;
                View.SetAvatarSprite(avatarSprite);
            }
        }

        private void OnRefreshNameClicked()
        {
            GenerateRandomUsernameAsync().FireAndForget();
        }

        private void OnNameEndEdit(string newName)
        {
           _name = newName; 
        }

        private void OnApplyButtonClicked()
        {
            // With an empty name nothing happens: no analytics event and no token request.
            if (_name != "")
            {
                Analytics.Instance.LogEvent(ClickedEvents.CLICKED, ClickedEvents.CONNECT, ViewedEvent.LANDING, ClickedEvents.GUEST);
                Analytics.Instance.LogEvent(ClickedEvents.CLICKED, ClickedEvents.CONTINUE, ViewedEvent.LANDING, 
                    ClickedEvents.CHOOSE_YOUR_AVATAR);
                GetAuthToken();
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions are caught here and only
        /// logged, and on a service error ErrorHandler receives this same method as the retry
        /// action.
        /// </summary>
        private async void GetAuthToken()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                var authResponse = await LazySingleton<AuthManager>.Instance.ConnectTokenAsync(true, GrantType.GuestToken, null, null);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (authResponse.InternalError != null)
                {
                    ErrorHandler.HandleError(authResponse.InternalError.Value, GetAuthToken, sourceForEvents: ScreenInstances.SIGN_UP);
                }
                else
                {
                    // Onboarding is awaited before the avatar upload starts. SendUsersAvatar is
                    // async void, though, so this method returns before the avatar and name steps
                    // finish.
                    await StartOnboarding();
                    SendUsersAvatar();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
        }

        private async void SendUsersAvatar()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                // A custom sprite takes precedence when set, and Unity's object bool check also
                // counts a destroyed sprite as unset. The texture behind the chosen sprite is
                // encoded to PNG bytes.
                var imageToSend = (_customAvatarSprite 
                    ? _customAvatarSprite 
                    : LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(_avatarIndex).Sprite).texture.EncodeToPNG();

                // The preset's name is sent with the image, while a custom sprite is sent with an
                // empty string instead.
                var userResponse = await LazySingleton<UserManager>.Instance.UpdateUserAvatarAsync(imageToSend, 
                    _customAvatarSprite 
                        ? string.Empty 
                        : LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(_avatarIndex).Name);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (userResponse.InternalError != null)
                {
                    ErrorHandler.HandleError(userResponse.InternalError.Value, SendUsersAvatar, sourceForEvents: ScreenInstances.SIGN_UP);
                }
                else
                {
                    // // send user name
                    SendUserName();
                }
            }
            catch (Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Onboarding failures are only logged, so the sign-up chain continues to the avatar upload
        /// even when onboarding throws.
        /// </summary>
        private async Task StartOnboarding()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();

            try
            {
                await LazySingleton<UserOnboardingManager>.Instance.StartOnboarding();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            LazySingleton<LoadingHUDManager>.Instance.Hide();
        }

        private async void SendUserName()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            try
            {
                var userResponse = await LazySingleton<UserManager>.Instance.UpdateUserNameAsync(_name);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                if (userResponse.InternalError != null)
                {
                    // Unlike the other steps, a service error here gives ErrorHandler no retry
                    // action.
                    ErrorHandler.HandleError(userResponse.InternalError.Value, sourceForEvents: ScreenInstances.SIGN_UP);
                }
                else
                {
                    // A reply with no error but no Data counts as a failure: code -1 is humanized
                    // and SendUserName is offered as the retry.
                    if (userResponse.Response.Data != null)
                    {
                        Intent.OnUserSignInCallback?.Invoke();
                        Close();
                    }
                    else
                    {
                        ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(-1), SendUserName, sourceForEvents: ScreenInstances.SIGN_UP);
                    }
                }
            }
            catch (Exception e)
            {
                LazySingleton<LoadingHUDManager>.Instance.Hide();
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// GetRandomNameAsync catches its own exceptions, so the HUD is hidden again after
        /// generation. When generation fails, _name becomes empty and Apply stays blocked until the
        /// user enters a name.
        /// </summary>
        private async Task GenerateRandomUsernameAsync()
        {
            LazySingleton<LoadingHUDManager>.Instance.Show();
            _name = await GetRandomNameAsync();
            View.SetName(_name);
            LazySingleton<LoadingHUDManager>.Instance.Hide();
        }
        
        private async Task<string> GetRandomNameAsync()
        {
            var userName = "";
            try
            {
                var response = await LazySingleton<UserManager>.Instance.GenerateUserNameAsync();
                // A missing level anywhere in the reply yields an empty string instead of null.
                userName = response.Response?.Data?.Username ?? "";
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return userName;
        }

        private void OnLoginClicked()
        {
            Analytics.Instance.LogEvent(ClickedEvents.CLICKED, ClickedEvents.SIGN_IN, ViewedEvent.LANDING);
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // When the sign-in popup invokes OnLogin, the intent's login callback runs and this
            // popup closes as well.
            PopupNavManager.Instance.ShowPopup<SignInPopupController>(new SignInPopupControllerIntent()
            {
                SourceScreenForEvents = ViewedEvent.LANDING,
                OnLogin = () =>
                {
                    Intent.OnUserLoginCallback?.Invoke();
                    Close();
                }
            });
        }
    }
}
