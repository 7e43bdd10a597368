/*
 * Exposes the collect button of a bonus gift popup as a CollectClicked event, with the button
 * listener attached and detached alongside the base view's own UI subscriptions.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.BonusGift.Views
{
    public class BonusGiftPopupViewIntent
    {
        
    }
    
    public class BonusGiftPopupView : NavView<BonusGiftPopupViewIntent>
    {
        /// <summary>
        /// Starts with an empty handler, so it can be raised with no null check even when nothing
        /// has subscribed.
        /// </summary>
        public event Action CollectClicked = () => { };

        [Header("Buttons")]
        [SerializeField] private Button collectButton;
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            collectButton.onClick.AddListener(OnCollectClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            collectButton.onClick.RemoveListener(OnCollectClicked);
        }
        
        private void OnCollectClicked()
        {
            CollectClicked();
        }
    }
}
