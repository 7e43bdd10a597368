/*
 * Shows an avatar-picking popup where the user taps one of a set of preset images or supplies a
 * photo, and keeps a preview image and a highlight border in step with that choice.
 * SubscribeToUiEvents wires the buttons and UnsubscribeFromUiEvents clears them, while Initialize
 * reads the intent to preselect an avatar. Each change goes out through ImageChanged with the
 * sprite and a preset index, or a null index for a photo. Continue and take-photo clicks are only
 * forwarded as events. avatarsButton, avatarsBorder and Intent.GetAvatarSprite are all addressed
 * by the same index, so the two lists must line up.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Auth.Controllers;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views
{
    public class ChooseAvatarPopupView : NavView<ChooseAvatarDisplayControllerIntent>
    {
        [SerializeField] private Button takePhotoButton;
        [SerializeField] private Button continueButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Image selectedImage;

        /// <summary>
        /// Button i selects border i and preset sprite i, so reordering one list without the other
        /// breaks the highlight.
        /// </summary>
        [Space] [SerializeField] private List<Button> avatarsButton;
        [SerializeField] private List<GameObject> avatarsBorder;

        /// <summary>
        /// Each event starts with an empty handler, so invoking it with no subscribers never hits a
        /// null delegate.
        /// </summary>
        public event Action ContinueClicked = () => { };
        public event Action TakePhotoButtonClicked = () => { };
        /// <summary>
        /// The int? is the preset index, or null when the sprite was built by AddImage.
        /// </summary>
        public event Action<Sprite, int?> ImageChanged = (_, _) => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            takePhotoButton.onClick.AddListener(OnTakePhotoButtonClicked);
            continueButton.onClick.AddListener(OnContinueClicked);
            closeButton.onClick.AddListener(Close);
            
            for (var i = 0; i < avatarsButton.Count; i++)
            {
                // The loop variable is copied so each lambda keeps its own index; capturing i
                // directly would leave every lambda with avatarsButton.Count, which is out of
                // range.
                var buttonIndex = i;
                avatarsButton[i].onClick.AddListener(() =>
                {
                    OnAvatarButtonClicked(buttonIndex);
                });
            }
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            // RemoveAllListeners drops every listener added from code on these buttons, not only
            // the ones added above.
            takePhotoButton.onClick.RemoveAllListeners();
            continueButton.onClick.RemoveAllListeners();
            closeButton.onClick.RemoveAllListeners();
            
            for (var i = 0; i < avatarsButton.Count; i++)
            {
                avatarsButton[i].onClick.RemoveAllListeners();
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Without a preset index the intent's own AvatarSprite is shown; otherwise the preset
            // at SpriteIndex.
            selectedImage.sprite = Intent.SpriteIndex == null ? Intent.AvatarSprite : Intent.GetAvatarSprite(Intent.SpriteIndex.Value);

            foreach (var border in avatarsBorder)
            {
                border.SetActive(false);
            }

            // SpriteIndex must be a valid index into avatarsBorder.
            if (Intent.SpriteIndex != null) avatarsBorder[Intent.SpriteIndex.Value].SetActive(true);
        }

        /// <summary>
        /// Clearing every border before enabling one leaves at most one highlighted.
        /// </summary>
        private void OnAvatarButtonClicked(int selectedImageIndex, bool fireEvent = true)
        {
            foreach (var border in avatarsBorder)
            {
                border.SetActive(false);
            }

            avatarsBorder[selectedImageIndex].SetActive(true);
            var avatarSprite = Intent.GetAvatarSprite(selectedImageIndex);
            selectedImage.sprite = avatarSprite;

            if (fireEvent) 
                ImageChanged(selectedImage.sprite, selectedImageIndex);
        }

        private void OnContinueClicked()
        {
            ContinueClicked();
        }
        
        private void OnTakePhotoButtonClicked()
        {
            TakePhotoButtonClicked();
        }

        public void AddImage(Texture2D customTexture)
        {
            // The rect covers the whole texture and the pivot (0,0) is the sprite's bottom-left
            // corner.
            var spr = Sprite.Create(customTexture, new Rect(0, 0, customTexture.width, customTexture.height), new Vector2(0, 0));

            // No border stays lit because a photo matches none of the presets.
            foreach (var border in avatarsBorder)
            {
                border.SetActive(false);
            }

            selectedImage.sprite = spr;
            ImageChanged(spr, null);
        }
    }
}
