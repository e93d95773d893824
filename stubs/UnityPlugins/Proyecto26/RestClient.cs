// Stand-in for Proyecto26 RestClient for Unity: REST requests sent with UnityWebRequest, whose
// results come back through RSG promises, settled on Unity's main thread when the request ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RSG;
using UnityEngine.Networking;
using UnityPlugins;

namespace Proyecto26
{
    public static class RestClient
    {
        public static IPromise<ResponseHelper> Get(RequestHelper options) => Request(options, "GET");
        public static IPromise<ResponseHelper> Post(RequestHelper options) => Request(options, "POST");

        private static IPromise<ResponseHelper> Request(RequestHelper options, string method)
        {
            options.Method = method;
            return Request(options);
        }

        /// <summary>
        /// Params go to the query string and SimpleForm is sent as an url-encoded form. Resolves
        /// on success; rejects with a RequestException on a network error or an HTTP error status.
        /// </summary>
        public static IPromise<ResponseHelper> Request(RequestHelper options)
        {
            string uri = options.Uri;
            if (options.Params != null && options.Params.Count > 0)
            {
                uri += (uri.Contains("?") ? "&" : "?") + Encode(options.Params);
            }
            UnityWebRequest request = new UnityWebRequest(uri, options.Method ?? "GET");
            options.Request = request;
            if (options.SimpleForm != null)
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Encode(options.SimpleForm)));
                request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            }
            request.downloadHandler = options.DownloadHandler ?? new DownloadHandlerBuffer();
            if (options.Timeout.HasValue)
            {
                request.timeout = options.Timeout.Value;
            }
            if (options.Headers != null)
            {
                foreach (KeyValuePair<string, string> header in options.Headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            Promise<ResponseHelper> promise = new Promise<ResponseHelper>();
            MainThread.Instance.StartCoroutine(Send(request, promise));
            return promise;
        }

        private static IEnumerator Send(UnityWebRequest request, Promise<ResponseHelper> promise)
        {
            yield return request.SendWebRequest();
            ResponseHelper response = new ResponseHelper(request);
            if (request.result == UnityWebRequest.Result.Success)
            {
                promise.Resolve(response);
            }
            else
            {
                promise.Reject(new RequestException(request.error, request.responseCode));
            }
        }

        private static string Encode(Dictionary<string, string> fields)
        {
            return string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")));
        }
    }
}
