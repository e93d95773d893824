// Stand-in for Proyecto26 RestClient for Unity: the request options, the response and the error
// that rejects a request's promise.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }
        public string Method { get; set; }
        /// <summary>Seconds; none when unset.</summary>
        public int? Timeout { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public Dictionary<string, string> Params { get; set; }
        public Dictionary<string, string> SimpleForm { get; set; }
        /// <summary>Where the body goes (for example a DownloadHandlerFile); a buffer when unset.</summary>
        public DownloadHandler DownloadHandler { get; set; }
        /// <summary>The UnityWebRequest that RestClient made for these options, once sent; kept when it fails.</summary>
        public UnityWebRequest Request { get; internal set; }
    }

    public class ResponseHelper
    {
        public ResponseHelper(UnityWebRequest request)
        {
            Request = request;
        }

        public UnityWebRequest Request { get; private set; }
        public long StatusCode => Request.responseCode;
        public string Text => Request.downloadHandler?.text;
    }

    public class RequestException : Exception
    {
        public RequestException(string message, long statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public long StatusCode { get; private set; }
    }
}
