/*
 * Popup view with a title label, a top bar whose height the controller uses to place the web view,
 * a GameObject that receives the web view component, and a close button that raises
 * CloseButtonClicked.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.WebView.Views
{
    public class WebPopupViewIntent
    {
        public string Title;
    }
    
    public class WebPopupView : NavView<WebPopupViewIntent>
    {
        /// <summary>
        /// Starts with an empty handler, so Invoke works even when no one has subscribed.
        /// </summary>
        public event Action CloseButtonClicked = () => { };
        
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private RectTransform webViewTopBarRect;
        [SerializeField] private GameObject webViewGameObject;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Height in the rect's local units, before canvas scaling; the controller multiplies it by
        /// the canvas scale factor.
        /// </summary>
        public float WebViewTopBarRectHeight => webViewTopBarRect.rect.height;
        public GameObject WebViewGameObject => webViewGameObject;
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseButtonClicked);
        }

        public override void Initialize()
        {
            base.Initialize();
            titleText.text = Intent.Title;
        }
        
        private void OnCloseButtonClicked()
        {
            CloseButtonClicked.Invoke();
        }
    }
}
