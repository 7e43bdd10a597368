/*
 * Exposes the cash box popup's collect button as a CollectClicked event, which
 * BonusCashBoxPopupController subscribes to. The button listener is attached and detached with the
 * base view's UI subscriptions.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.CashBox.Views
{
    public class BonusCashBoxPopupView : NavView<EmptyIntent>
    {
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
