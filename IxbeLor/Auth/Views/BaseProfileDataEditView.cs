/*
 * Generic profile edit view that turns its close, change-avatar, refresh-name and apply buttons
 * and the name field's end of editing into C# events, so subscribers do the real avatar and name
 * work. SubscribeToUiEvents and UnsubscribeFromUiEvents pass the same handler methods, so that
 * RemoveListener finds the listeners added earlier. SetName pushes a value back into the field
 * without raising NameEndEdit again.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Auth.Views {
    public class BaseProfileDataEditView<T> : NavView<T> where T: class, new() {
        [SerializeField] protected TMP_InputField nameInputField;
        [SerializeField] protected Image selectedImage;
        [SerializeField] protected Button closeButton;
        [SerializeField] private Button changeAvatarButton;
        [SerializeField] private Button refreshNameButton;
        [SerializeField] private Button applyButton;

        /// <summary>
        /// Each event starts with an empty handler, so it is not null by default and can be raised
        /// with no subscribers.
        /// </summary>
        public event Action ChangeAvatarClicked = () => { };
        public event Action RefreshNameClicked = () => { };
        public event Action<string> NameEndEdit = editedValue => { };
        public event Action ApplyButtonClicked = () => { };
        
        
        public override void SubscribeToUiEvents() {
            base.SubscribeToUiEvents();
            
            
            // Close is not defined in this class, so it comes from the base view; the protected
            // field lets derived views reach the same button.
            closeButton.onClick.AddListener(Close);
            changeAvatarButton.onClick.AddListener(OnChangeAvatarClicked);
            refreshNameButton.onClick.AddListener(OnRefreshNameClicked);
            applyButton.onClick.AddListener(OnApplyButtonClicked);
            nameInputField.onEndEdit.AddListener(OnNameEndEdit);
        }

        public override void UnsubscribeFromUiEvents() {
            base.UnsubscribeFromUiEvents();
            
            
            closeButton.onClick.RemoveListener(Close);
            changeAvatarButton.onClick.RemoveListener(OnChangeAvatarClicked);
            refreshNameButton.onClick.RemoveListener(OnRefreshNameClicked);
            applyButton.onClick.RemoveListener(OnApplyButtonClicked);
            nameInputField.onEndEdit.RemoveListener(OnNameEndEdit);
        }

        private void OnChangeAvatarClicked() {
            ChangeAvatarClicked?.Invoke();
        }
        
        private void OnRefreshNameClicked() {
            RefreshNameClicked?.Invoke();
        }
        
        private void OnNameEndEdit(string editedValue) {
            NameEndEdit?.Invoke(editedValue);
        }
        
        private void OnApplyButtonClicked() {
            ApplyButtonClicked?.Invoke();
        }

        public void SetName(string nameText) {
            // SetTextWithoutNotify skips the field's callbacks, so a name set from code does not
            // come back as NameEndEdit.
            nameInputField.SetTextWithoutNotify(nameText);
        }
    }
}
