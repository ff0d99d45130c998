// Stand-in for UnityEngine.Networking.DownloadHandler and its kinds (Unity engine): DownloadHandlerBuffer,
// DownloadHandlerFile, DownloadHandlerTexture (+ UnityWebRequestTexture) and DownloadHandlerScript, whose
// protected callbacks UnityWebRequest calls on the main thread as the data streams in.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; internal set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;
        /// <summary>
        /// This stub always decodes the bytes as UTF-8, unlike Unity, which takes the encoding from
        /// the charset in the response's Content-Type header and falls back to UTF-8 only when
        /// there is none.
        /// </summary>
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) => ReceiveContentLength((int)contentLength);
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => 0f;
        public virtual void Dispose() { }

        internal void OnContentLength(ulong length) => ReceiveContentLengthHeader(length);
        internal bool OnData(byte[] chunk, int length) => ReceiveData(chunk, length);
        internal void OnComplete() => CompleteContent();
        internal float Progress() => GetProgress();
        internal virtual void OnFailed() { }

        protected static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (www.downloadHandler == null) throw new NullReferenceException("Cannot get content from a UnityWebRequest with a null DownloadHandler");
            if (!(www.downloadHandler is T handler)) throw new InvalidCastException("Cannot cast " + www.downloadHandler.GetType() + " to " + typeof(T));
            return handler;
        }
    }

    public abstract class DownloadHandlerScript : DownloadHandler
    {
        internal readonly byte[] preallocatedBuffer;

        public DownloadHandlerScript() { }

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            if (preallocatedBuffer == null || preallocatedBuffer.Length < 1) throw new ArgumentException("Cannot create preallocated download handler. Buffer is null or has no size.");
            this.preallocatedBuffer = preallocatedBuffer;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength) { lock (buffer) buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() { lock (buffer) return buffer.ToArray(); }

        public static string GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerBuffer>(www).text;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private FileStream stream;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) : this(path, false) { }

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path;
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (Exception e) { throw new ArgumentException("Cannot create file " + path, e); }
        }

        protected override bool ReceiveData(byte[] data, int dataLength) { stream.Write(data, 0, dataLength); return true; }
        protected override void CompleteContent() => Close();
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");

        internal override void OnFailed()
        {
            Close();
            if (removeFileOnAbort) try { File.Delete(path); } catch (IOException) { }
        }

        public override void Dispose() => Close();

        private void Close()
        {
            lock (path) { stream?.Dispose(); stream = null; }
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private Texture2D decoded;

        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored in this stub, unlike Unity, where it decides whether the
        /// decoded texture keeps a copy that scripts can read, for example with GetPixels.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        // Decoded on first access (main thread) from the received bytes.
        public Texture2D texture
        {
            get
            {
                if (decoded == null)
                {
                    decoded = new Texture2D(2, 2);
                    decoded.LoadImage(GetData());
                }
                return decoded;
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength) { lock (buffer) buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() { lock (buffer) return buffer.ToArray(); }

        public static Texture2D GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerTexture>(www).texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }
}
