// Stand-in for the event arguments of Titanium.Web.Proxy (the local HTTPS proxy, not served here):
// one session's request, response and body, kept in memory.
using System;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Http.Responses;
using Titanium.Web.Proxy.Models;
using Titanium.Web.Proxy.StreamExtended.Network;
using Titanium.Web.Proxy.WebSockets;

namespace Titanium.Web.Proxy.EventArguments
{
    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e);

    public class SessionEventArgsBase
    {
        public HttpWebClient HttpClient { get; } = new HttpWebClient();
        public IPEndPoint ClientLocalEndPoint { get; set; }
        public IExternalProxy CustomUpStreamProxy { get; set; }
    }

    public class TunnelConnectSessionEventArgs : SessionEventArgsBase
    {
        public bool DecryptSsl { get; set; } = true;
    }

    public class SessionEventArgs : SessionEventArgsBase
    {
        /// <summary>Decodes the frames of this session's websocket, one decoder per session.</summary>
        public WebSocketDecoder WebSocketDecoder { get; } = new WebSocketDecoder();

        public event EventHandler<DataEventArgs> DataReceived;

        public Task<byte[]> GetResponseBody()
        {
            return Task.FromResult(HttpClient.Response.Body);
        }

        public Task<string> GetResponseBodyAsString()
        {
            return Task.FromResult(Encoding.UTF8.GetString(HttpClient.Response.Body));
        }

        public void SetResponseBody(byte[] body)
        {
            HttpClient.Response.Body = body;
        }

        public void SetResponseBodyString(string body)
        {
            SetResponseBody(Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Answers the client with a 200 html page instead of the server's response.</summary>
        public void Ok(string html)
        {
            Respond(new OkResponse(Encoding.UTF8.GetBytes(html)) { ContentType = "text/html; charset=utf-8" });
        }

        public void Respond(Response response)
        {
            HttpClient.Response = response;
        }

        /// <summary>The stand-in holds no server connection to close.</summary>
        public void TerminateServerConnection()
        {
        }
    }

    public class CertificateValidationEventArgs
    {
        public SslPolicyErrors SslPolicyErrors { get; set; }
        public bool IsValid { get; set; }
    }

    public class CertificateSelectionEventArgs
    {
    }

    public class MultipartRequestPartSentEventArgs
    {
    }
}
