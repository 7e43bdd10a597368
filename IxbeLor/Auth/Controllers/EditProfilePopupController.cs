/*
 * Runs the profile editing popup, which keeps a pending name, avatar sprite and preset avatar
 * index and sends them to the server on Apply. The avatar is chosen in a nested
 * ChooseAvatarPopupController, whose callback writes the choice back into this controller and the
 * view. Apply sends the avatar and name concurrently, reloads user info and passes the sprite to
 * the intent's UpdateProfileData. It closes only if both sends report success. A refresh button
 * fills the name with a server-generated username.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Auth.Views;
using IxbeLor.Content;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.LoadingHUD.Managers;
using IxbeLor.Managers;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.Auth.Controllers
{
    public class EditProfilePopupControllerIntent
    {
        public Action<Sprite> UpdateProfileData;
        public string UserName;
        public Sprite AvatarSprite;
    }

    public class EditProfilePopupController : NavViewController<EditProfilePopupView, EditProfilePopupControllerIntent>
    {
        /// <summary>
        /// These pending edits are seeded from the intent in OnViewLoadStarted and sent only on
        /// Apply; a null index means the avatar is not a preset, so an empty preset name is sent.
        /// </summary>
        private string _name;
        private Sprite _selectedImageSprite;
        private int? _defaultAvatarIndex;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ChangeAvatarClicked += OnChangeAvatarClicked;
            View.RefreshNameClicked += OnRefreshNameClicked;
            View.NameEndEdit += OnNameEndEdit;
            View.ApplyButtonClicked += OnApplyButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ChangeAvatarClicked -= OnChangeAvatarClicked;
            View.RefreshNameClicked -= OnRefreshNameClicked;
            View.NameEndEdit -= OnNameEndEdit;
            View.ApplyButtonClicked -= OnApplyButtonClicked;
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            // The index is cleared on every load, so an Apply without opening the avatar popup
            // sends no preset name.
            _defaultAvatarIndex = null;
            _selectedImageSprite = Intent.AvatarSprite;
            _name = Intent.UserName;
            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", "profile", "choose_your_avatar");
        }

        private void OnChangeAvatarClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "edit_avatar", "profile", "choose_your_avatar");
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            // The index is reread from the stored user data on each opening, while the sprite
            // passed on is the current unsaved one. A negative lookup result becomes null; a null
            // result stays null, since a lifted comparison with a null operand is false.
            _defaultAvatarIndex = LazySingleton<AvatarAssetsProvider>.Instance.IndexByName(LazySingleton<UserManager>.Instance.UserData.AvatarId);
            _defaultAvatarIndex = _defaultAvatarIndex < 0 ? null : _defaultAvatarIndex;
            PopupNavManager.Instance.ShowPopup<ChooseAvatarPopupController>(new ChooseAvatarDisplayControllerIntent
            {
                Callback = OnImageChanged,
                AvatarSprite = _selectedImageSprite,
                SpriteIndex = _defaultAvatarIndex,
                SourceForAnalytics = "profile",
                GetAvatarSprite = index => LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(index).Sprite
            });
        }

        /// <summary>
        /// The avatar popup calls this; the choice is stored and shown at once, but nothing is sent
        /// until Apply.
        /// </summary>
        private void OnImageChanged(Sprite avatarSprite, int? spriteIndex)
        {
            _defaultAvatarIndex = spriteIndex;
            _selectedImageSprite = avatarSprite;
            View.SetAvatarSprite(avatarSprite);
        }

        private void OnRefreshNameClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "edit_username", "profile");
            GenerateRandomUsernameAsync().FireAndForget("no name");
        }

        /// <summary>
        /// The name is stored without checks; an empty or unchanged name is later skipped by
        /// SendUserName.
        /// </summary>
        private void OnNameEndEdit(string newName)
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "edit_username", "profile");
            _name = newName;
        }

        /// <summary>
        /// As an async void handler, its exceptions cannot reach a caller, so the catch below logs,
        /// closes and hides the HUD itself.
        /// </summary>
        private async void OnApplyButtonClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "continue", "profile", "choose_your_avatar");
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                // Both requests run at once, and result holds their outcomes in call order.
                var result =
                    await Task.WhenAll(
                        SendUsersAvatar(),
                        SendUserName());

                await LazySingleton<UserManager>.Instance.GetUserInfoAsync(false);
                // This runs after the user info reload whether or not both sends succeeded, so the
                // caller gets the local sprite even on failure.
                Intent.UpdateProfileData?.Invoke(_selectedImageSprite);

                // On a reported failure the popup stays open, and the HUD is hidden on both paths.
                if (result.All(item => item))
                {
                    Close();
                }

                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception on updating profile data " + e.Message);
                Close();
                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
        }

        /// <summary>
        /// Returns false only when the server result carries an internal error; an exception here
        /// is logged and still counted as success.
        /// </summary>
        private async Task<bool> SendUsersAvatar()
        {
            try
            {
                // The avatar is encoded and uploaded on every Apply, even when it was not changed.
                var pngImageData = _selectedImageSprite.texture.EncodeToPNG();
                var defaultAvatarName = _defaultAvatarIndex == null
                    ? string.Empty
                    : LazySingleton<AvatarAssetsProvider>.Instance.AvatarByIndex(_defaultAvatarIndex.Value).Name;

                var result = await LazySingleton<UserManager>.Instance.UpdateUserAvatarAsync(pngImageData,
                    defaultAvatarName);

                if (result.InternalError != null)
                {
                    ErrorHandler.HandleError(result.InternalError.Value, null, null, "edit_profile");
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return true;
        }

        private async Task<bool> SendUserName()
        {
            try
            {
                // No request is made, and success is returned, when the name is empty or equal
                // (ordinal, case-sensitive) to the one the popup opened with.
                if (string.IsNullOrEmpty(_name) || _name.Equals(Intent.UserName)) return true;
                var result = await LazySingleton<UserManager>.Instance.UpdateUserNameAsync(_name);
                if (result.InternalError != null)
                {
                    ErrorHandler.HandleError(result.InternalError.Value, null, null, "edit_profile");
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return true;
        }

        private async Task GenerateRandomUsernameAsync()
        {
            try
            {
                LazySingleton<LoadingHUDManager>.Instance.Show();
                var username = await LazySingleton<UserManager>.Instance.GenerateUserNameAsync();
                // A missing response or data yields an empty name, which the view shows and which
                // makes SendUserName skip the update.
                _name = username.Response?.Data?.Username ?? "";
                View.SetName(_name);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                LazySingleton<LoadingHUDManager>.Instance.Hide();
            }
        }
    }
}
