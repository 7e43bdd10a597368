/*
 * Downloads remote files into a FileLoader folder under Application.persistentDataPath and turns
 * them into textures or sprites. DownloadFileAsync returns local paths at once and returns cached
 * files by their formatted path. Other URLs go to EnqueueFile, which shares one DownloadTask per
 * URL so concurrent callers await the same result, and which caps running downloads at
 * ConcurrentDownloadsLimit. DownloadTextureAsync sits on top with its own per-URL
 * TaskCompletionSource map, which keeps finished textures in memory until RemoveFromCache drops
 * them. Failed requests and cancellation yield null, except that the texture path rethrows
 * cancellation.
 */
namespace IxbeLor.Core.Utils {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.Networking;
    public class FileLoader {
        private static FileLoader instance;
        /// <summary>
        /// Created on first access with ShortFileNameFormatter, so cached files are named by the
        /// URL's last path segment.
        /// </summary>
        public static FileLoader Instance => instance ?? (instance = new FileLoader(new ShortFileNameFormatter()));
        private string LocalDownloadPath { get; } = System.IO.Path.Combine(Application.persistentDataPath, "FileLoader");
        protected readonly Dictionary<string, DownloadTask> DownloadingFiles = new Dictionary<string, DownloadTask>();
        /// <summary>
        /// Holds the completion task of each download in flight; the limit is checked against its
        /// count.
        /// </summary>
        protected readonly HashSet<Task> ActiveDownloads = new HashSet<Task>();
        protected readonly Dictionary<string, TaskCompletionSource<Texture2D>> DownloadingTextures = new Dictionary<string, TaskCompletionSource<Texture2D>>();
        private const int ConcurrentDownloadsLimit = 50;
        private IPathFormatter _pathFormatter;

        public FileLoader(IPathFormatter pathFormatter) {
            _pathFormatter = pathFormatter;
        }

        public bool IsFileDownloaded(string url)
            => !string.IsNullOrEmpty(url) && System.IO.File.Exists(_pathFormatter.URLToFullPath(LocalDownloadPath, url));

        protected class DownloadTask {
            public Action<float> ProgressCallback;
            public TaskCompletionSource<string> Tcs;
        }

        protected async Task<string> EnqueueFile(string url, Action<float> progressCallback = null, CancellationToken cancellationToken = default) {
            // A second request for a URL already queued or downloading awaits the first one's
            // result; its own progress callback and token are not used.
            if (DownloadingFiles.TryGetValue(url, out DownloadTask fileDownloadTask)) {
                Debug.Log(@"File is already being downloaded");
                return await fileDownloadTask.Tcs.Task;
            }
            fileDownloadTask = new DownloadTask() {
                ProgressCallback = progressCallback,
                Tcs = new TaskCompletionSource<string>()
            };
            // Registered before waiting for a free slot, so duplicates arriving during the wait
            // also join this task.
            DownloadingFiles[url] = fileDownloadTask;
            // Waits until some running download finishes, then checks the count again before
            // starting.
            while (ActiveDownloads.Count >= ConcurrentDownloadsLimit) {
                await Task.WhenAny(ActiveDownloads);
            }
            if (cancellationToken.IsCancellationRequested) {
                DownloadingFiles.Remove(url);
                fileDownloadTask.Tcs.SetResult(default);
                return default;
            }
            Debug.Log(@"Starting download """ + url + @"""");
            ActiveDownloads.Add(fileDownloadTask.Tcs.Task);
            var downloadStartTime = DateTime.UtcNow;
            var request = UnityWebRequest.Get(url);
            var asyncOp = request.SendWebRequest();
            while (!asyncOp.isDone && !cancellationToken.IsCancellationRequested) {
                try {
                    progressCallback?.Invoke(asyncOp.progress);
                    // Polls progress every 100 ms; cancellation throws from Task.Delay, is
                    // swallowed here, and ends the loop through its condition.
                    await Task.Delay(100, cancellationToken: cancellationToken);
                } catch (System.OperationCanceledException) {
                }
            }
            progressCallback?.Invoke(asyncOp.progress);
            Debug.Log(
                $@"Downloaded ""{url}"" {request.downloadedBytes} bytes in {(DateTime.UtcNow - downloadStartTime).TotalSeconds} seconds");
            ActiveDownloads.Remove(fileDownloadTask.Tcs.Task);
            // A failed or cancelled request clears the entry so a later call can retry, and
            // waiters get null.
            if (request.result != UnityWebRequest.Result.Success || cancellationToken.IsCancellationRequested) {
                DownloadingFiles.Remove(url);
                fileDownloadTask.Tcs.SetResult(default);
                return default;
            }
            System.IO.Directory.CreateDirectory(LocalDownloadPath);
            var localPath = _pathFormatter.URLToFullPath(LocalDownloadPath, url);
            await System.IO.File.WriteAllBytesAsync(localPath, request.downloadHandler.data,
                CancellationToken.None);
            // A successful entry stays in DownloadingFiles, so later EnqueueFile calls for this
            // URL return this path without downloading.
            fileDownloadTask.Tcs.SetResult(localPath);
            return localPath;
        }

        public Task<string> DownloadFileAsync(string url, Action<float> progressCallback = null,
            CancellationToken cancellationToken = default) {
            //if file is local, skip caching
            var isLocalFile = url.StartsWith("/");
            if (isLocalFile) {
                Debug.LogWarning(@"File is local");
                return Task.FromResult(url);
            }
            var localPath = _pathFormatter.URLToFullPath(LocalDownloadPath, url);
            // The existence of the formatted file is the only cache check; its size and content
            // are not looked at.
            if (System.IO.File.Exists(localPath)) {
                Debug.LogWarning($@"File is cached at {localPath}");
                return Task.FromResult(localPath);
            }
            Debug.LogWarning($@"File is not cached. Downloading ""{url}""");
            return EnqueueFile(url, progressCallback, cancellationToken);
        }

        public async Task<Texture2D> DownloadTextureAsync(string url, Action<float> progressCallback = null,
            CancellationToken cancellationToken = default) {
            if (string.IsNullOrWhiteSpace(url)) {
                return default;
            }
            // Concurrent and later calls for a URL share this source, so a finished URL returns
            // the same Texture2D instance.
            if (DownloadingTextures.TryGetValue(url, out TaskCompletionSource<Texture2D> tcs)) {
                return await tcs.Task;
            }
            tcs = new TaskCompletionSource<Texture2D>();
            DownloadingTextures[url] = tcs;
            var path = await DownloadFileAsync(url, progressCallback, cancellationToken);
            if (cancellationToken.IsCancellationRequested) {
                RemoveFromCache(url);
                tcs.TrySetResult(default);
                // Waiters sharing this URL get null, and the entry is removed so the next call
                // retries, before cancellation is thrown to this caller.
                cancellationToken.ThrowIfCancellationRequested();
            }
            if (string.IsNullOrEmpty(path)) {
                RemoveFromCache(url);
                tcs.SetResult(default);
                return default;
            }
            var data = await System.IO.File.ReadAllBytesAsync(path, CancellationToken.None);
            if (cancellationToken.IsCancellationRequested) {
                RemoveFromCache(url);
                tcs.TrySetResult(default);
                cancellationToken.ThrowIfCancellationRequested();
            }
            // LoadImage replaces the 2x2 placeholder size with the image's own; true marks the
            // texture non-readable, which frees its CPU copy.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(data, true);
            texture.wrapMode = TextureWrapMode.Clamp;
            tcs.SetResult(texture);
            return texture;
        }

        public async Task<Sprite> DownloadSpriteAsync(string url, Action<float> progressCallback = null, CancellationToken cancellationToken = default) {
            var texture2D = await DownloadTextureAsync(url, progressCallback, cancellationToken);
            return texture2D == null
                ? default
                : Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height),
                    new Vector2(0.5f, 0.5f));
        }

        public bool RemoveFromCache(string url) {
            if (string.IsNullOrWhiteSpace(url)) {
                return false;
            }
            // Drops only the in-memory texture entry; the file on disk stays, and
            // DownloadFileAsync still returns it.
            if (DownloadingTextures.Remove(url))
                return true;
            return false;
        }

    }
}
