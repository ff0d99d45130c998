// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation (Unity engine):
// real HTTP through one shared HttpClient on a worker task (file:// URLs read the local file); what the
// project can observe (DownloadHandlerScript callbacks, isDone/error, completion) happens on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
            kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false, AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.None,
            PooledConnectionLifetime = TimeSpan.FromMinutes(2)
        }) { Timeout = Timeout.InfiniteTimeSpan };

        private const int ChunkSize = 65536;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly SemaphoreSlim mainThreadChunks = new SemaphoreSlim(64);
        private string verb = kHttpVerbGET;
        private Uri target;
        private UploadHandler upload;
        private DownloadHandler download;
        private UnityWebRequestAsyncOperation operation;
        private volatile bool sent, done, aborted, disposed;
        private long received, expected = -1, uploaded, uploadTotal, code = -1;
        private string errorText;
        private Result outcome = Result.InProgress;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) : this(url) { this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri) { this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { download = downloadHandler; upload = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri, method) { download = downloadHandler; upload = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));

        // As in Unity: the string body is URL-encoded and sent as a form.
        public static UnityWebRequest Post(string uri, string postData) => Post(new UnityWebRequest(uri), postData);
        public static UnityWebRequest Post(Uri uri, string postData) => Post(new UnityWebRequest(uri), postData);
        private static UnityWebRequest Post(UnityWebRequest r, string postData)
        {
            var raw = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
            return Setup(r, raw, "application/x-www-form-urlencoded");
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());
        public static UnityWebRequest Post(Uri uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary) =>
            Setup(new UnityWebRequest(uri), SerializeFormSections(multipartFormSections, boundary), "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary));
        public static UnityWebRequest Post(Uri uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary) =>
            Setup(new UnityWebRequest(uri), SerializeFormSections(multipartFormSections, boundary), "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary));

        private static UnityWebRequest Setup(UnityWebRequest r, byte[] body, string contentType)
        {
            r.method = kHttpVerbPOST;
            r.downloadHandler = new DownloadHandlerBuffer();
            if (body != null && body.Length > 0) r.uploadHandler = new UploadHandlerRaw(body) { contentType = contentType };
            return r;
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var b = new byte[40];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[System.Random.Shared.Next(chars.Length)];
            return b;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var ms = new MemoryStream();
            void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
            var bound = Encoding.UTF8.GetString(boundary);
            foreach (var s in multipartFormSections ?? new List<IMultipartFormSection>())
            {
                W("\r\n--" + bound + "\r\nContent-Disposition: form-data");
                if (!string.IsNullOrEmpty(s.sectionName)) W("; name=\"" + s.sectionName + "\"");
                if (!string.IsNullOrEmpty(s.fileName)) W("; filename=\"" + s.fileName + "\"");
                W("\r\n");
                if (!string.IsNullOrEmpty(s.contentType)) W("Content-Type: " + s.contentType + "\r\n");
                W("\r\n");
                var data = s.sectionData ?? Array.Empty<byte>();
                ms.Write(data, 0, data.Length);
            }
            W("\r\n--" + bound + "--");
            return ms.ToArray();
        }

        public string method
        {
            get => verb;
            set { CheckModifiable(); verb = string.IsNullOrEmpty(value) ? kHttpVerbGET : value.ToUpperInvariant(); }
        }

        public string url
        {
            get => target?.OriginalString;
            set
            {
                CheckModifiable();
                target = value == null ? null
                    : Uri.TryCreate(value, UriKind.Absolute, out var u) && u.Scheme != "" && !(u.IsFile && !value.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                        ? u : new Uri("http://" + value);
            }
        }

        public Uri uri { get => target; set { CheckModifiable(); target = value; } }
        public UploadHandler uploadHandler { get => upload; set { CheckModifiable(); upload = value; } }
        public DownloadHandler downloadHandler { get => download; set { CheckModifiable(); download = value; } }
        public int timeout { get; set; }
        /// <summary>
        /// This stub never reads this value, so redirects follow only the HttpClient handler's own
        /// limit. In Unity the request stops with an error after this many redirects, and 0 turns
        /// redirects off.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool isModifiable => !sent;
        public bool isDone => done;
        public long responseCode => Interlocked.Read(ref code);
        public Result result => done ? outcome : Result.InProgress;
        public bool isNetworkError => done && (outcome == Result.ConnectionError || outcome == Result.DataProcessingError);
        public bool isHttpError => done && outcome == Result.ProtocolError;
        public string error => done ? errorText : null;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public ulong uploadedBytes => (ulong)Interlocked.Read(ref uploaded);

        public float downloadProgress
        {
            get
            {
                if (download is DownloadHandlerScript s) return s.Progress();
                if (done) return 1f;
                var total = Interlocked.Read(ref expected);
                return sent && total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public float uploadProgress
        {
            get
            {
                if (done) return 1f;
                var total = Interlocked.Read(ref uploadTotal);
                return sent && total > 0 ? (float)Interlocked.Read(ref uploaded) / total : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;

        public string GetResponseHeader(string name)
        {
            lock (responseHeaders) return responseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            lock (responseHeaders) return responseHeaders.Count == 0 ? null : new Dictionary<string, string>(responseHeaders);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin SendWebRequest");
            sent = true;
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            if (target == null) { EngineLoop.Post(() => Finish(Result.ConnectionError, "No URL specified")); return operation; }
            if (aborted) { EngineLoop.Post(() => Finish(Result.ConnectionError, "Request aborted")); return operation; }
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase);
            Task.Run(() => Run(verb, target, headers, upload, download));
            return operation;
        }

        // Thread-safe and never throws: the project may call it from a finalizer.
        public void Abort()
        {
            if (done || aborted) return;
            aborted = true;
            try { cts.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose) download?.Dispose();
            if (disposeUploadHandlerOnDispose) upload?.Dispose();
        }

        private void CheckModifiable()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be modified");
        }

        private async Task Run(string verb, Uri uri, Dictionary<string, string> headers, UploadHandler up, DownloadHandler down)
        {
            var kind = Result.Success;
            string err = null;
            var ct = cts.Token;
            try
            {
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) throw new HttpRequestException(HttpRequestError.ConnectionError, "Cannot connect to destination host");
                    Interlocked.Exchange(ref code, 0);
                    using var fs = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    await Receive(fs, fs.Length, down, ct).ConfigureAwait(false);
                }
                else
                {
                    using var req = new HttpRequestMessage(new HttpMethod(verb), uri);
                    byte[] body = up?.data;
                    string file = (up as UploadHandlerFile)?.path;
                    if (body != null || file != null)
                    {
                        req.Content = new ProgressContent(this, body, file, !chunkedTransfer);
                        var type = headers.TryGetValue("Content-Type", out var t) ? t : up.contentType ?? "application/octet-stream";
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                        req.Headers.ExpectContinue = useHttpContinue && Interlocked.Read(ref uploadTotal) > 1024;
                    }
                    // When no User-Agent is set, this stub always sends this one fixed string.
                    // Unity's default User-Agent depends on the player and the platform.
                    if (!headers.ContainsKey("User-Agent")) req.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/2019.4 (UnityWebRequest/1.0)");
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using var resp = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                    lock (responseHeaders)
                    {
                        foreach (var h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                    }
                    Interlocked.Exchange(ref code, (long)resp.StatusCode);
                    if ((int)resp.StatusCode >= 400)
                    {
                        kind = Result.ProtocolError;
                        err = $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {(int)resp.StatusCode} {resp.ReasonPhrase}";
                    }
                    using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    await Receive(stream, resp.Content.Headers.ContentLength ?? -1, down, ct).ConfigureAwait(false);
                }
            }
            catch (Exception) when (aborted) { kind = Result.ConnectionError; err = "Request aborted"; }
            catch (Exception) when (ct.IsCancellationRequested) { kind = Result.ConnectionError; err = "Request timeout"; }
            catch (HttpRequestException e)
            {
                kind = Result.ConnectionError;
                err = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                    : e.HttpRequestError == HttpRequestError.ConnectionError ? "Cannot connect to destination host" : e.Message;
            }
            catch (Exception e) { kind = Result.ConnectionError; err = e.Message; }
            EngineLoop.Post(() => Finish(kind, err));
        }

        private async Task Receive(Stream stream, long length, DownloadHandler down, CancellationToken ct)
        {
            Interlocked.Exchange(ref expected, length);
            var script = down as DownloadHandlerScript;
            if (length >= 0 && down != null) OnHandler(script, () => down.OnContentLength((ulong)length));
            int size = script?.preallocatedBuffer?.Length > 0 ? script.preallocatedBuffer.Length : ChunkSize;
            while (true)
            {
                var chunk = new byte[size];
                int n = await stream.ReadAsync(chunk, 0, size, ct).ConfigureAwait(false);
                if (n == 0) break;
                Interlocked.Add(ref received, n);
                if (down == null) continue;
                if (script == null) { if (!down.OnData(chunk, n)) FailFromHandler(); ct.ThrowIfCancellationRequested(); continue; }
                await mainThreadChunks.WaitAsync(ct).ConfigureAwait(false);
                EngineLoop.Post(() =>
                {
                    try
                    {
                        if (aborted || done) return;
                        var buf = script.preallocatedBuffer ?? chunk;
                        if (buf != chunk) Buffer.BlockCopy(chunk, 0, buf, 0, n);
                        if (!script.OnData(buf, n)) FailFromHandler();
                    }
                    catch (Exception e) { Debug.LogException(e); FailFromHandler(); }
                    finally { mainThreadChunks.Release(); }
                });
            }
        }

        // Built-in handlers work on the worker; script handlers are called on the main thread, in order.
        private void OnHandler(DownloadHandlerScript script, Action call)
        {
            if (script == null) call();
            else EngineLoop.Post(() => { if (!aborted && !done) call(); });
        }

        private void FailFromHandler()
        {
            aborted = true;
            try { cts.Cancel(); } catch (ObjectDisposedException) { }
        }

        private void Finish(Result kind, string err)
        {
            if (done) return;
            var down = download;
            try
            {
                if (down != null)
                {
                    if (kind == Result.ConnectionError) down.OnFailed();
                    else down.OnComplete();
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                if (down != null) down.isDone = true;
                outcome = kind;
                errorText = err;
                if (kind == Result.ConnectionError) Interlocked.Exchange(ref code, Math.Max(0, Interlocked.Read(ref code)));
                done = true;
                operation.SetDone();
            }
        }

        // Request body that counts bytes as they go out, for uploadProgress.
        private sealed class ProgressContent : HttpContent
        {
            private readonly UnityWebRequest owner;
            private readonly byte[] body;
            private readonly string file;
            private readonly bool sendLength;

            public ProgressContent(UnityWebRequest owner, byte[] body, string file, bool sendLength)
            {
                this.owner = owner; this.body = body; this.file = file; this.sendLength = sendLength;
                Interlocked.Exchange(ref owner.uploadTotal, body?.LongLength ?? new FileInfo(file).Length);
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                Interlocked.Exchange(ref owner.uploaded, 0);
                using var source = body != null ? (Stream)new MemoryStream(body, false) : new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                var buf = new byte[ChunkSize];
                int n;
                while ((n = await source.ReadAsync(buf, 0, buf.Length, owner.cts.Token).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buf, 0, n, owner.cts.Token).ConfigureAwait(false);
                    // Only the request's uploadedBytes counter advances here.
                    // UploadHandler.progress stays at 0 in this stub, unlike Unity, where it
                    // follows the share of the body already sent.
                    Interlocked.Add(ref owner.uploaded, n);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = Interlocked.Read(ref owner.uploadTotal);
                return sendLength;
            }
        }
    }
}
