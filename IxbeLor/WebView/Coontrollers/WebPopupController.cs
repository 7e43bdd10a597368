/*
 * Controls a popup that shows a title bar and loads a URL in a UniWebView component placed below
 * it. Show stores the intent and shows the view with its title. After the view has loaded, the
 * controller yields once, then creates the web view, or closes the popup when the URL is empty.
 * Closing comes from the view's close button or from the web view's own close request, and
 * unloading the view destroys the web view component.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace IxbeLor.WebView.Coontrollers
{
    public class WebPopupIntent
    {
        public string Title;
        public string Url;
    }

    public class WebPopupController : NavViewController<Views.WebPopupView, WebPopupIntent, Views.WebPopupViewIntent>
    {
        private UniWebView _webView;

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            ShowView(new Views.WebPopupViewIntent()
            {
                Title = Intent.Title
            });
        }

        /// <summary>
        /// This is async void and no caller awaits it, so exceptions are logged here before being
        /// rethrown.
        /// </summary>
        protected override async void OnViewLoadFinished()
        {
            try
            {
                base.OnViewLoadFinished();
                await Task.Yield();
                if (!string.IsNullOrEmpty(Intent.Url))
                {
                    ShowWebView(Intent.Url);
                }
                else
                {
                    Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            DestroyWebView();
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.CloseButtonClicked += Close;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.CloseButtonClicked -= Close;
        }

        private void ShowWebView(string url)
        {
            // Removes any earlier instance first, so at most one web view component belongs to
            // this popup.
            DestroyWebView();
            _webView = View.WebViewGameObject.AddComponent<UniWebView>();
            // The bar height is in canvas units, and multiplying by the canvas scale factor gives
            // screen pixels. For a 100-unit bar at scale 1.5 the frame starts at y = 148 and is
            // Screen.height - 148 tall, so it overlaps the bar by 2 pixels.
            var webViewTopBarHeight = View.WebViewTopBarRectHeight * transform.GetComponentInParent<Canvas>().scaleFactor;
            _webView.Frame = new Rect(0, webViewTopBarHeight - 2, Screen.width, Screen.height - (webViewTopBarHeight - 2));
            _webView.OnShouldClose += OnWebShouldClose;
            _webView.Load(url);
            _webView.Show();
        }

        private void DestroyWebView()
        {
            if (_webView != null)
            {
                _webView.OnShouldClose -= OnWebShouldClose;
                Destroy(_webView);
            }
        }

        /// <summary>
        /// Returning true lets the web view close, and the popup closes along with it.
        /// </summary>
        private bool OnWebShouldClose(UniWebView webview)
        {
            Close();
            return true;
        }
    }
}
