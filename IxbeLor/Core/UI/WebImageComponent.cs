/*
 * Shows a downloaded sprite in an Image, falling back to a default sprite or hiding the image.
 * Each download request records its URL, and only the latest request may apply its result.
 * Destroying the object cancels the most recent download.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Core.UI
{
    public class WebImageComponent : MonoBehaviour
    {
        [SerializeField] private Image image;
        public Sprite defaultSprite;
        public bool isShowDefaultSpriteOnAwake;

        public Sprite Sprite
        {
            get => image.sprite;
            set => image.sprite = value;
        }

        private Sprite _webSprite;

        private CancellationTokenSource _cts;
        private CancellationToken _ct;
        private string _asyncSpriteUrl;

        private void Awake()
        {
            if (isShowDefaultSpriteOnAwake == false)
                image.enabled = false;
            else UpdateImageSprite();
        }

        private void OnDestroy()
        {
            _cts?.Cancel();
        }

        public async Task SetWebImageAsync(string url)
        {
            try
            {
                // Each call creates a fresh token source, and OnDestroy cancels only the newest
                // one.
                _cts = new CancellationTokenSource();
                _ct = _cts.Token;

                _asyncSpriteUrl = url;
                if (string.IsNullOrEmpty(url))
                {
                    // An empty URL keeps any earlier web sprite. This call shows that sprite or
                    // the default, or hides the image if neither exists.
                    UpdateImageSprite();
                    return;
                }

                var sprite = await FileLoader.Instance.DownloadSpriteAsync(url, cancellationToken: _ct);
                _ct.ThrowIfCancellationRequested();

                // Drops a result that finished after a newer request had replaced the URL.
                if (_asyncSpriteUrl != url)
                    return;

                _webSprite = sprite;
                UpdateImageSprite();
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
        }

        private void UpdateImageSprite()
        {
            if (defaultSprite == null && _webSprite == null)
            {
                image.enabled = false;
                return;
            }

            // A web sprite takes priority over the default.
            image.sprite = _webSprite != null ? _webSprite : defaultSprite;
            image.enabled = defaultSprite != null || _webSprite != null;
        }

        public void SetImageEnabled(bool setEnabled)
        {
            image.enabled = setEnabled;
        }

        public void ResetComponent()
        {
            // The default sprite is kept, so a later update can still show it.
            _webSprite = null;
            image.sprite = null;
            SetImageEnabled(false);
        }
    }
}
