// Stand-in for UnityEngine.Networking.IMultipartFormSection, MultipartFormDataSection and
// MultipartFormFileSection (Unity engine): parts of a multipart/form-data body for UnityWebRequest.Post.
using System;
using System.Text;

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
        private readonly string name, type;
        private readonly byte[] bytes;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form data section without body data");
            this.name = name; bytes = data; type = contentType;
        }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(byte[] data) : this(null, data) { }
        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? ""), contentType) { }
        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain; encoding=utf-8") { }
        public MultipartFormDataSection(string data) : this(null, data) { }

        public string sectionName => name;
        public byte[] sectionData => bytes;
        public string fileName => null;
        public string contentType => type;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string name, file, type;
        private readonly byte[] bytes;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            this.name = name; bytes = data;
            file = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            type = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? ""), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName) { }
        public MultipartFormFileSection(string data, string fileName) : this(data, null, fileName) { }

        public string sectionName => name;
        public byte[] sectionData => bytes;
        public string fileName => file;
        public string contentType => type;
    }
}
