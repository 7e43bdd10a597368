/*
 * Fills a profile-edit popup with the intent's user name and avatar sprite, and SetAvatarSprite
 * lets callers swap the shown avatar later through the selectedImage field of the base view.
 */
using IxbeLor.Auth.Controllers;
using UnityEngine;

namespace IxbeLor.Auth.Views
{
    public class EditProfilePopupView : BaseProfileDataEditView<EditProfilePopupControllerIntent>
    {
        public override void Initialize()
        {
            SetName(Intent.UserName);
            SetAvatarSprite(Intent.AvatarSprite);
        }

        public void SetAvatarSprite(Sprite avatarSprite)
        {
            selectedImage.sprite = avatarSprite;
        }
    }
}
