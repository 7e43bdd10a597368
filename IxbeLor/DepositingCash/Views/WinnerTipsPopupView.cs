/*
 * Shows a tip chosen by the intent's tipType from an inspector-set list, setting the popup's image
 * and text from the matching entry. Close and deposit button clicks are forwarded as events, with
 * listeners added and removed in matching pairs.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Navigation;
using IxbeLor.DepositingCash.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.DepositingCash.Views {
    public class WinnerTipsPopupViewIntent {
        public WinnerTipType tipType;
    }
    
    public class WinnerTipsPopupView : NavView<WinnerTipsPopupViewIntent> {
        public event Action CloseClicked = () => { };
        public event Action DepositClicked = () => { };

        [SerializeField] private Image tipImage;
        [SerializeField] private TextMeshProUGUI tipText;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button depositButton;

        [SerializeField] private List<WinnerTipData> tipsDataList;

        public override void SubscribeToUiEvents() {
            base.SubscribeToUiEvents();

            closeButton.onClick.AddListener(OnCloseClicked);
            depositButton.onClick.AddListener(OnDepositClicked);
        }

        public override void UnsubscribeFromUiEvents() {
            base.UnsubscribeFromUiEvents();

            closeButton.onClick.RemoveListener(OnCloseClicked);
            depositButton.onClick.RemoveListener(OnDepositClicked);
        }
        
        public override void Initialize() {
            base.Initialize();

            // Find returns the first entry with this tip type, or null if none matches. On null,
            // the image and text keep whatever they held before.
            var desiredTipData = tipsDataList.Find(data => data.tipType == Intent.tipType);

            if (desiredTipData != null) {
                tipImage.sprite = desiredTipData.tipSprite;
                tipText.text = desiredTipData.tipText;
            }
        }

        private void OnCloseClicked() => CloseClicked.Invoke();

        private void OnDepositClicked() => DepositClicked.Invoke();
        
        /// <summary>
        /// Inspector-set entry pairing a tip type with its text and sprite; TextArea gives the text
        /// a multi-line edit box.
        /// </summary>
        [Serializable]
        private class WinnerTipData {
            [SerializeField] public WinnerTipType tipType;
            [TextArea] [SerializeField] public string tipText;
            [SerializeField] public Sprite tipSprite;
        }
    }
}
