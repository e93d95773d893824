/*
 * Fetches a live-streaming page with browser-like headers, cuts a JSON blob assigned to a script
 * variable out of the HTML with a regular expression, and reads the live stream id from a cache
 * entry keyed by the page owner's id. GetUserLiveRoomId blocks the calling thread on each HTTP
 * step, and it throws InvalidOperationException when the blob or the id cannot be found.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.WebSockets;

namespace JalveVo.Spider
{
    public class KuaishouWebSocket
    {
        private string apiHost = "https://live.kuaishou.com/live_graphql";

        private string token = "";

        private string cookie = "";

        private string webSocketUrl = "";

        private string liveRoomId = "YM0008000";

        private string liveUrl = "https://live.kuaishou.com/u/YM0008000";

        /// <summary>
        /// Copied into the default headers of the HttpClient that GetUserLiveRoomId creates, so
        /// every request it makes carries them.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>
        {
            { "Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9" },
             { "User-Agent", "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/107.0.0.0 Safari/537.36" }
        };

        private string userLiveInfo = "";

        public string GetUserLiveRoomId()
        {
             // Trimming the slashes makes the last path segment the owner id. For example,
             // ".../u/YM0008000/" becomes ".../u/YM0008000", and the split ends in "YM0008000".
             // The trimmed value is written back to the field.
             this.liveUrl = this.liveUrl.Trim('/');
            string[] segments = liveUrl.Split('/');
            string principalId = segments[segments.Length - 1];
            // A new client per call, disposed when the using block ends.
            using (HttpClient httpClient = new HttpClient())
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                // Blocks until the page arrives. EnsureSuccessStatusCode throws
                // HttpRequestException on any non-2xx status, so a failed fetch never reaches the
                // regex.
                HttpResponseMessage response = httpClient.GetAsync(liveUrl).Result;
                response.EnsureSuccessStatusCode();
                string result = response.Content.ReadAsStringAsync().Result;
                // Group 1 is the lazily matched text between "__CAPTCHA_INFO__=" and the first
                // following ";(function(){var s;..." fragment. That text must be valid JSON for
                // the DeserializeObject call below.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"__CAPTCHA_INFO__=(.*?);\(function\(\)\{var s;\(s=document\.currentScript\|\|document\.scripts\[document\.scripts\.length-1]\)\.parentNode\.r");
                System.Text.RegularExpressions.Match match = regex.Match(result);
                if (match.Success)
                {
                    JObject jsonObject  = JsonConvert.DeserializeObject<JObject>(match.Groups[1].Value);
                    // The key must equal the page's cache entry character for character, including
                    // the empty authToken. For principal YM0008000 it is
                    // $ROOT_QUERY.webLiveDetail({"authToken":"","principalId":"YM0008000"}).
                    string cacheKey = "$ROOT_QUERY.webLiveDetail({\"authToken\":\"\",\"principalId\":\"" + principalId + "\"})";
                    string liveStreamId = jsonObject["clients"]["graphqlServerClient"][cacheKey]["liveStream"]["json"]["liveStreamId"].ToString();
                    // An empty id throws the same exception type as a failed match, so callers
                    // cannot tell the two cases apart by type.
                    if (string.IsNullOrEmpty(liveStreamId))
                    {
                        throw new InvalidOperationException("liveRoomId获取失败");
                    }

                    return liveStreamId;
                }

                throw new InvalidOperationException("Regular expression match failed");
            }
        }

        private void onMessage(WebSocket ws, byte[] message)
        {
        }


    }
}
