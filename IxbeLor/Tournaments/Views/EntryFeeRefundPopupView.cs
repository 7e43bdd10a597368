/*
 * Shows the refund message carried by the intent. Both the close button and the continue button go
 * to one handler, which only raises CloseButtonClicked and does not call Close itself.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Tournaments.Views
{
    public class EntryFeeRefundPopupView : NavView<EntryFeeRefundIntent>
    {
        [SerializeField] private TextMeshProUGUI entryFeeRefundText;

        [Header("UI Buttons")]
        [SerializeField] private Button closeButton;
        [SerializeField] private Button continueButton;

        public event Action CloseButtonClicked = delegate { };

        public override void Initialize()
        {
            entryFeeRefundText.text = Intent.RefundMessage;
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            // Continue shares the close handler, so subscribers cannot tell the two buttons apart.
            continueButton.onClick.AddListener(OnCloseButtonClicked); 
        }
        
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            continueButton.onClick.RemoveListener(OnCloseButtonClicked);
        }
        
        private void OnCloseButtonClicked()
        {
            CloseButtonClicked();
        }
    }
}
