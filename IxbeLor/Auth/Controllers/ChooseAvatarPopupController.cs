/*
 * Runs a popup where the user picks an avatar, either from presets or from the device gallery.
 * Show seeds the current selection from the intent, and the view's ImageChanged event replaces it.
 * Continue logs the choice, hands the sprite and index to the intent's Callback and closes. Taking
 * a photo first checks gallery read permission. A picked image is shrunk so that its longer side
 * is 500 pixels, then passed to the view through AddImage.
 */
using System;
using IxbeLor.Auth.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Auth.Controllers
{
    /// <summary>
    /// Input for the avatar popup: the caller's current sprite and preset index, a label used as
    /// the analytics source, a function from index to sprite, and the callback that receives the
    /// final choice.
    /// </summary>
    public class ChooseAvatarDisplayControllerIntent
    {
        public Action<Sprite, int?> Callback;
        public int? SpriteIndex;
        public Sprite AvatarSprite;
        public string SourceForAnalytics;
        public Func<int, Sprite> GetAvatarSprite;
    }

    public class ChooseAvatarPopupController : NavViewController<ChooseAvatarPopupView, ChooseAvatarDisplayControllerIntent>
    {
        /// <summary>
        /// The current selection is seeded from the intent in Show and overwritten on each
        /// ImageChanged; a null index is logged as custom_photo when Continue is clicked.
        /// </summary>
        private Sprite _avatarSprite;
        private int? _selectedImageIndex;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ContinueClicked += OnContinueClicked;
            View.TakePhotoButtonClicked += OnTakePhotoButtonClicked;
            View.ImageChanged += OnImageChanged;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ContinueClicked -= OnContinueClicked;
            View.TakePhotoButtonClicked -= OnTakePhotoButtonClicked;
            View.ImageChanged -= OnImageChanged;
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            MonoSingleton<Analytics>.Instance.LogEvent("viewed", "pop_up", Intent.SourceForAnalytics,
                "choose_a_picture");
        }

        public override void Show(object intent)
        {
            // The intent must be stored first, because the two fields below and ShowView read it.
            SetControllerIntent(intent);
            _selectedImageIndex = Intent.SpriteIndex;
            _avatarSprite = Intent.AvatarSprite;
            
            ShowView(Intent);
        }

        private void OnContinueClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "continue", Intent.SourceForAnalytics,
                "choose_a_picture",
                _selectedImageIndex == null ? "custom_photo" : _selectedImageIndex.ToString());
            // The callback runs before Close with the last selection set; if nothing changed, it
            // gets back the sprite and index the caller passed in.
            Intent.Callback?.Invoke(_avatarSprite, _selectedImageIndex);
            Close();
        }

        private void OnImageChanged(Sprite avatarSprite, int? imageIndex)
        {
            _avatarSprite = avatarSprite;
            _selectedImageIndex = imageIndex;
        }

        private void OnTakePhotoButtonClicked()
        {
            MonoSingleton<Analytics>.Instance.LogEvent("clicked", "edit_photo", Intent.SourceForAnalytics,
                "choose_a_picture");
            // Granted opens the picker at once; ShouldAsk asks and opens it only if the answer is
            // Granted; Denied opens the app settings and picks nothing.
            switch (NativeGallery.CheckPermission(NativeGallery.PermissionType.Read))
            {
                case NativeGallery.Permission.Granted:
                    TakePicture();
                    break;
                case NativeGallery.Permission.ShouldAsk:
                    if (NativeGallery.RequestPermission(NativeGallery.PermissionType.Read) ==
                        NativeGallery.Permission.Granted)
                    {
                        TakePicture();
                    }
                    break;
                case NativeGallery.Permission.Denied:
                    NativeGallery.OpenSettings();
                    break;
            }
        }

        private void TakePicture()
        {
            NativeGallery.GetImageFromGallery(path =>
            {
                var texture = NativeGallery.LoadImageAtPath(path, -1, false, true, false);
                // Only images with a side over 500 pixels are scaled. The longer side becomes 500
                // and the other keeps the ratio through an integer percentage: 1500x1000 gives
                // 50000/1500 = 33, so 1000*33/100 = 330 rather than 333.
                if (texture != null && (texture.width > 500 || texture.height > 500))
                {
                    int targetWidth;
                    int targetHeight;

                    if (texture.width > texture.height)
                    {
                        targetWidth = 500;
                        targetHeight = (texture.height * (targetWidth * 100 / texture.width)) / 100;
                    }
                    else
                    {
                        // Square or taller images come here: 800x800 gives 50000/800 = 62, so the
                        // width is 800*62/100 = 496.
                        targetHeight = 500;
                        targetWidth = (texture.width * (targetHeight * 100 / texture.height)) / 100;
                    }

                    TextureScaler.Scale(texture, targetWidth, targetHeight, FilterMode.Trilinear);
                }

                // A null texture is dropped without adding anything to the view.
                if (texture != null) View.AddImage(texture);
            }, "", "image/*");
        }
    }
}
