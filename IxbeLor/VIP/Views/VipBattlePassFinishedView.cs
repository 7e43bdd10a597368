/*
 * End-of-battle-pass screen that shows the user's avatar and name from its intent. A continue
 * button is re-raised as OnContinueClick.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.Views
{
    public class VipBattlePassFinishedViewIntent
    {
        /// <summary>
        /// Public fields, not properties. Both are read only once, in Initialize.
        /// </summary>
        public Sprite UserAvatar;
        public string UserName;
    }

    public class VipBattlePassFinishedView : NavView<VipBattlePassFinishedViewIntent>
    {
        public event Action OnContinueClick = () => { };

        [SerializeField] private Image avatarImage;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private Button continueButton;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            continueButton.onClick.AddListener(OnContinueClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            continueButton.onClick.RemoveListener(OnContinueClicked);
        }

        /// <summary>
        /// Intent values are copied at initialization only, so changes to the intent made later are
        /// not reflected.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            avatarImage.sprite = Intent.UserAvatar;
            nameText.text = Intent.UserName;
        }

        private void OnContinueClicked()
        {
            OnContinueClick();
        }
    }
}
