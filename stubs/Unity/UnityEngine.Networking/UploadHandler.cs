// Stand-in for UnityEngine.Networking.UploadHandler, UploadHandlerRaw and UploadHandlerFile (Unity engine):
// the request body UnityWebRequest streams out (progress in UnityWebRequest.uploadProgress).
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        public virtual byte[] data => null;
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        private readonly byte[] bytes;
        public UploadHandlerRaw(byte[] data) { bytes = data; }
        public override byte[] data => bytes;
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        internal readonly string path;
        public UploadHandlerFile(string filePath) { path = filePath; }
    }
}
