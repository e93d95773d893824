// Part of the stand-in of the Unity engine (stubs/Unity): the download and upload handlers of UnityWebRequest,
// WWWForm and the multipart form sections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public bool isDone { get; internal set; }

        public string text
        {
            get
            {
                byte[] bytes = GetData();
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }

        protected virtual byte[] GetData() { return null; }

        // Called on the transfer's worker.
        internal virtual void Begin() { }

        internal virtual void Receive(byte[] buffer, int count) { }

        internal virtual void End(string url) { }

        /// <summary>
        /// Releases nothing in this stub, while Unity's Dispose frees the handler's native memory.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream received = new MemoryStream();

        internal override void Receive(byte[] buffer, int count)
        {
            lock (received) received.Write(buffer, 0, count);
        }

        protected override byte[] GetData()
        {
            lock (received) return received.ToArray();
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;

        public DownloadHandlerFile(string path) { this.path = path; }

        internal override void Begin()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            file = File.Create(path);
        }

        internal override void Receive(byte[] buffer, int count) { file.Write(buffer, 0, count); }

        internal override void End(string url) { file.Dispose(); }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly MemoryStream received = new MemoryStream();

        /// <summary>
        /// Both arguments are ignored. The clip's name is taken later from the request's url in
        /// End, and the AudioType is never used to choose a decoder as Unity does, since
        /// AudioClip.Decode gets only the bytes and that name.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }

        public AudioClip audioClip { get; private set; }

        /// <summary>
        /// Gives null when the request's handler is not a DownloadHandlerAudioClip, or before End
        /// has built the clip. Unity throws in those cases instead.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }

        internal override void Receive(byte[] buffer, int count) { received.Write(buffer, 0, count); }

        internal override void End(string url)
        {
            string name = url == null ? "" : Path.GetFileNameWithoutExtension(url.Split('?')[0]);
            audioClip = AudioClip.Decode(received.ToArray(), name);
        }

        protected override byte[] GetData() { return received.ToArray(); }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream received = new MemoryStream();
        Texture2D decoded;

        public DownloadHandlerTexture() { }

        // Nothing is decoded: a blank texture, of the image's size when the body is a PNG.
        public Texture2D texture
        {
            get
            {
                if (decoded != null || !isDone) return decoded;
                byte[] bytes = received.ToArray();
                bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                decoded = new Texture2D(png ? Size(bytes, 16) : 1, png ? Size(bytes, 20) : 1);
                return decoded;
            }
        }

        static int Size(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }

        /// <summary>
        /// Gives null for another handler type and, through texture, for an unfinished request,
        /// where Unity throws in both cases.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }

        internal override void Receive(byte[] buffer, int count) { received.Write(buffer, 0, count); }

        protected override byte[] GetData() { return received.ToArray(); }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        /// <summary>
        /// Empty here as well, where Unity frees the upload handler's native data.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }

        byte[] sectionData { get; }

        string fileName { get; }

        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
            : this(name, Encoding.UTF8.GetBytes(data ?? ""), "text/plain; charset=utf-8") { }

        public MultipartFormDataSection(string name, byte[] data, string contentType = null)
        {
            sectionName = name;
            sectionData = data;
            this.contentType = contentType;
        }

        public string sectionName { get; }

        public byte[] sectionData { get; }

        public string fileName { get { return null; } }

        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType ?? "application/octet-stream";
        }

        public string sectionName { get; }

        public byte[] sectionData { get; }

        public string fileName { get; }

        public string contentType { get; }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    // Fields only: url-encoded; with binary data: multipart/form-data.
    public class WWWForm
    {
        readonly List<IMultipartFormSection> fields = new List<IMultipartFormSection>();
        readonly string boundary = NewBoundary();
        bool binary;

        public void AddField(string fieldName, string value) { fields.Add(new MultipartFormDataSection(fieldName, value)); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binary = true;
            fields.Add(new MultipartFormFileSection(fieldName, contents, fileName ?? fieldName + ".dat", mimeType));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", binary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (binary) return Multipart(fields, boundary);
                List<string> pairs = new List<string>();
                foreach (IMultipartFormSection section in fields)
                    pairs.Add(WebUtility.UrlEncode(section.sectionName) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(section.sectionData)));
                return Encoding.UTF8.GetBytes(string.Join("&", pairs));
            }
        }

        internal static string NewBoundary() { return "----UnityFormBoundary" + Guid.NewGuid().ToString("N"); }

        internal static byte[] Multipart(IEnumerable<IMultipartFormSection> sections, string boundary)
        {
            MemoryStream body = new MemoryStream();
            foreach (IMultipartFormSection section in sections)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\""
                    + (section.fileName != null ? "; filename=\"" + section.fileName + "\"" : "") + "\r\n"
                    + (section.contentType != null ? "Content-Type: " + section.contentType + "\r\n" : "") + "\r\n";
                byte[] headBytes = Encoding.UTF8.GetBytes(head);
                body.Write(headBytes, 0, headBytes.Length);
                body.Write(section.sectionData ?? new byte[0], 0, section.sectionData?.Length ?? 0);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            return body.ToArray();
        }
    }
}
