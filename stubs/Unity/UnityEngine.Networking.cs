// Stand-in for UnityEngine.Networking: UnityWebRequest over HttpClient (method, headers, raw body, form
// and multipart bodies, response code, text and data, result, error). SendWebRequest returns an
// operation that completes on the main thread (its SynchronizationContext), yieldable and awaitable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.contentType = contentType;
        }

        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null)
        {
        }

        public MultipartFormDataSection(byte[] data) : this(null, data)
        {
        }

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data), contentType ?? "text/plain; charset=" + (encoding ?? Encoding.UTF8).WebName)
        {
        }

        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType)
        {
        }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain")
        {
        }

        public MultipartFormDataSection(string data) : this(null, data)
        {
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = string.IsNullOrEmpty(name) ? "file" : name;
            sectionData = data;
            this.fileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            this.contentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public MultipartFormFileSection(byte[] data) : this(null, data, null, null)
        {
        }

        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null)
        {
        }

        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName)
        {
        }

        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName)
        {
        }

        public MultipartFormFileSection(string data, string fileName) : this(data, null, fileName)
        {
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] _data = new byte[0];

        public bool isDone { get; internal set; }

        public string error { get; internal set; }

        public byte[] data => GetData();

        public string text => GetText();

        protected virtual byte[] GetData() => _data;

        protected virtual string GetText() => _data == null ? null : Encoding.UTF8.GetString(_data);

        internal virtual void Receive(byte[] bytes)
        {
            _data = bytes ?? new byte[0];
            isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        /// <summary>
        /// Always 1 in this stub, even before or during the upload, whereas Unity reports how much
        /// of the body has been sent so far.
        /// </summary>
        public float progress => 1f;

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>A web request done with HttpClient; completion is posted to the main thread.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private static int _inFlight;

        /// <summary>Requests sent whose answer has not come in yet (the player waits for them when it runs faster than real time).</summary>
        public static int InFlight => Volatile.Read(ref _inFlight);

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<UnityWebRequest, long> Pending =
            new System.Collections.Concurrent.ConcurrentDictionary<UnityWebRequest, long>();

        /// <summary>True while a request sent less than <paramref name="maxAgeSeconds"/> ago (real time) waits for its answer.</summary>
        public static bool HasFreshRequests(double maxAgeSeconds)
        {
            long now = System.Diagnostics.Stopwatch.GetTimestamp();
            return Pending.Values.Any(start => (now - start) / (double)System.Diagnostics.Stopwatch.Frequency < maxAgeSeconds);
        }

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource _cts;
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri)
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public Uri uri
        {
            get => new Uri(url);
            set => url = value.AbsoluteUri;
        }

        public string method { get; set; } = kHttpVerbGET;

        public int timeout { get; set; }

        /// <summary>
        /// This stub stores the value but never uses it, so HttpClient applies its own redirect
        /// handling, whereas Unity stops following redirects at this limit (32 by default).
        /// useHttpContinue below is likewise stored and never used here.
        /// </summary>
        public int redirectLimit { get; set; } = 32;

        public bool chunkedTransfer { get; set; }

        public bool useHttpContinue { get; set; } = true;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public long responseCode { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public bool isDone { get; private set; }

        public bool isModifiable => _operation == null;

        public bool isNetworkError => result == Result.ConnectionError;

        public bool isHttpError => result == Result.ProtocolError;

        /// <summary>
        /// While the request runs this stub reports 0 and jumps to 1 on completion, whereas Unity
        /// reports partial progress as the body arrives. uploadProgress below works the same way.
        /// </summary>
        public float downloadProgress => isDone ? 1f : _operation == null ? -1f : 0f;

        public float uploadProgress => isDone ? 1f : _operation == null ? -1f : 0f;

        public ulong downloadedBytes => (ulong)(downloadHandler?._data?.Length ?? 0);

        public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);

        public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;

        public string GetRequestHeader(string name) => _requestHeaders.TryGetValue(name, out string v) ? v : null;

        public string GetResponseHeader(string name) => _responseHeaders.TryGetValue(name, out string v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders.Count == 0 && !isDone ? null : new Dictionary<string, string>(_responseHeaders);

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });

        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)) { contentType = "application/octet-stream" });

        public static UnityWebRequest Post(string uri, string postData) =>
            Post(uri, postData, "application/x-www-form-urlencoded");

        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData)) { contentType = contentType });

        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] });
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            string body = SerializeSimpleForm(formFields);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) =>
            Post(uri, multipartFormSections, GenerateBoundary());

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(body) { contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary) });
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            System.Random random = new System.Random();
            return Encoding.ASCII.GetBytes(new string(Enumerable.Range(0, 40).Select(_ => chars[random.Next(chars.Length)]).ToArray()));
        }

        public static string SerializeSimpleForm(Dictionary<string, string> formFields) =>
            string.Join("&", formFields.Select(p => EscapeURL(p.Key) + "=" + EscapeURL(p.Value)));

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string b = Encoding.UTF8.GetString(boundary);
            List<byte> body = new List<byte>();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(b).Append("\r\n");
                head.Append("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName))
                {
                    head.Append("; name=\"").Append(section.sectionName).Append('"');
                }
                if (!string.IsNullOrEmpty(section.fileName))
                {
                    head.Append("; filename=\"").Append(section.fileName).Append('"');
                }
                head.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType))
                {
                    head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                }
                head.Append("\r\n");
                body.AddRange(Encoding.UTF8.GetBytes(head.ToString()));
                body.AddRange(section.sectionData ?? new byte[0]);
                body.AddRange(Encoding.UTF8.GetBytes("\r\n"));
            }
            body.AddRange(Encoding.UTF8.GetBytes("--" + b + "--\r\n"));
            return body.ToArray();
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");

        /// <summary>Starts the request; the operation completes on the main thread when the answer is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            }
            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            _cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            SynchronizationContext context = Runtime.Context;
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, 0, e.Message, null, null);
                return _operation;
            }
            Interlocked.Increment(ref _inFlight);
            Pending[this] = System.Diagnostics.Stopwatch.GetTimestamp();
            Task.Run(async () =>
            {
                Result r;
                long code = 0;
                string err = null;
                byte[] bytes = null;
                Dictionary<string, string> headers = null;
                try
                {
                    using (HttpResponseMessage response = await Client.SendAsync(message, _cts.Token).ConfigureAwait(false))
                    {
                        code = (long)response.StatusCode;
                        bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        headers = response.Headers.Concat(response.Content.Headers)
                            .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                            .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                        if (code >= 400)
                        {
                            r = Result.ProtocolError;
                            err = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                        }
                        else
                        {
                            r = Result.Success;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    r = Result.ConnectionError;
                    err = _cts.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted";
                }
                catch (HttpRequestException e)
                {
                    r = Result.ConnectionError;
                    err = "Cannot connect to destination host" + (e.Message != null ? " (" + e.Message + ")" : "");
                }
                catch (Exception e)
                {
                    r = Result.ConnectionError;
                    err = e.Message;
                }
                context.Post(_ => Finish(r, code, err, bytes, headers), null);
                Pending.TryRemove(this, out _);
                Interlocked.Decrement(ref _inFlight);
            });
            return _operation;
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
            }
            foreach (KeyValuePair<string, string> header in _requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content ??= new ByteArrayContent(new byte[0]);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            string contentType = GetRequestHeader("Content-Type") ?? uploadHandler?.contentType;
            if (message.Content != null && !string.IsNullOrEmpty(contentType))
            {
                message.Content.Headers.Remove("Content-Type");
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            return message;
        }

        private void Finish(Result r, long code, string err, byte[] bytes, Dictionary<string, string> headers)
        {
            responseCode = code;
            result = r;
            error = err;
            if (headers != null)
            {
                _responseHeaders = headers;
            }
            if (bytes != null && downloadHandler != null)
            {
                downloadHandler.Receive(bytes);
            }
            if (downloadHandler != null)
            {
                downloadHandler.isDone = true;
            }
            isDone = true;
            _operation.Complete();
        }

        public void Abort() => _cts?.Cancel();

        public void Dispose()
        {
            _cts?.Dispose();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>A url-encoded or multipart form.</summary>
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string fileName, string mime)> _fields = new List<(string, byte[], string, string)>();
        private readonly byte[] _boundary = Networking.UnityWebRequest.GenerateBoundary();

        private bool Multipart => _fields.Any(f => f.fileName != null);

        public void AddField(string fieldName, string value) => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            _fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = Multipart ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(_boundary) + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (!Multipart)
                {
                    return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
                }
                return Networking.UnityWebRequest.SerializeFormSections(_fields.Select(f => f.fileName != null
                    ? (Networking.IMultipartFormSection)new Networking.MultipartFormFileSection(f.name, f.data, f.fileName, f.mime)
                    : new Networking.MultipartFormDataSection(f.name, f.data)).ToList(), _boundary);
            }
        }
    }
}
