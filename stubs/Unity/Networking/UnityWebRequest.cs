// Part of the stand-in of the Unity engine (stubs/Unity): UnityWebRequest doing real HTTP with System.Net.Http
// (file:// urls read local files). The transfer runs asynchronously, holding no worker while it waits; its end
// is observed on the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's enum also has DataProcessingError, which this stub lacks, so a request here ends
        /// only in one of these values.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        internal sealed class Outcome
        {
            public long code;
            public Result result;
            public string error;
        }

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource aborted = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        volatile float progress;

        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; }

        public bool isDone { get; private set; }

        public float downloadProgress { get { return isDone ? 1 : progress; } }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        // Stops the transfer; the request then ends as a ConnectionError "Request aborted".
        public void Abort() { aborted.Cancel(); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(),
                new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] });
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = WWWForm.NewBoundary();
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(),
                new UploadHandlerRaw(WWWForm.Multipart(multipartFormSections, boundary)) { contentType = "multipart/form-data; boundary=" + boundary });
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            operation = new UnityWebRequestAsyncOperation(this, Task.Run(Transfer));
            Engine.AddOperation(operation);
            return operation;
        }

        internal void Apply(Outcome outcome)
        {
            responseCode = outcome.code;
            result = outcome.result;
            error = outcome.error;
            isDone = true;
            if (downloadHandler != null) downloadHandler.isDone = true;
        }

        async Task<Outcome> Transfer()
        {
            try
            {
                if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(url.Substring(7));
                    while (path.StartsWith("//")) path = path.Substring(1);
                    byte[] bytes = File.ReadAllBytes(path);
                    await Receive(new MemoryStream(bytes), bytes.Length, CancellationToken.None);
                    return new Outcome { code = 200, result = Result.Success };
                }
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                using (CancellationTokenSource cancel = CancellationTokenSource.CreateLinkedTokenSource(aborted.Token))
                {
                    if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                    }
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (request.Headers.TryAddWithoutValidation(header.Key, header.Value) || request.Content == null) continue;
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        await Receive(await response.Content.ReadAsStreamAsync(cancel.Token), response.Content.Headers.ContentLength ?? -1, cancel.Token);
                        int code = (int)response.StatusCode;
                        if (code >= 400)
                            return new Outcome { code = code, result = Result.ProtocolError, error = "HTTP/1.1 " + code + " " + response.ReasonPhrase };
                        return new Outcome { code = code, result = Result.Success };
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return new Outcome { result = Result.ConnectionError, error = aborted.IsCancellationRequested ? "Request aborted" : "Request timeout" };
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            {
                return new Outcome { result = Result.ConnectionError, error = "Cannot resolve destination host" };
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host" };
            }
            catch (Exception e)
            {
                return new Outcome { result = Result.ConnectionError, error = e.Message };
            }
        }

        async Task Receive(Stream body, long length, CancellationToken cancel)
        {
            using (body)
            {
                downloadHandler?.Begin();
                byte[] buffer = new byte[81920];
                long total = 0;
                for (int n; (n = await body.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0;)
                {
                    downloadHandler?.Receive(buffer, n);
                    total += n;
                    if (length > 0) progress = (float)total / length;
                }
                downloadHandler?.End(url);
            }
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly Task<UnityWebRequest.Outcome> transfer;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task<UnityWebRequest.Outcome> transfer)
        {
            webRequest = request;
            this.transfer = transfer;
        }

        public UnityWebRequest webRequest { get; }

        internal override bool IsFinished() { return transfer.IsCompleted; }

        internal override void Finish() { webRequest.Apply(transfer.Result); }
    }
}
