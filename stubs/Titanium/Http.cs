// Stand-in for the HTTP model of Titanium.Web.Proxy (the local HTTPS proxy, not served here):
// the request, response and headers of one session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Titanium.Web.Proxy.Http
{
    public enum TunnelType
    {
        Unknown,
        Https,
        Websocket
    }

    public class HttpWebClient
    {
        public Request Request { get; set; } = new Request();
        public Response Response { get; set; } = new Response();

        /// <summary>The CONNECT request of the tunnel the session runs in; null outside a tunnel.</summary>
        public ConnectRequest ConnectRequest { get; set; }

        public IPEndPoint UpStreamEndPoint { get; set; }
    }

    public class Request
    {
        public Uri RequestUri { get; set; }
        public string Url => RequestUri.OriginalString;
        public string Method { get; set; } = "GET";
        public Version HttpVersion { get; set; } = new Version(1, 1);
        public HeaderCollection Headers { get; } = new HeaderCollection();

        public string HeaderText => $"{Method} {RequestUri.PathAndQuery} HTTP/{HttpVersion}\r\n"
            + string.Concat(Headers.Select(header => $"{header.Name}: {header.Value}\r\n")) + "\r\n";
    }

    public class ConnectRequest
    {
        public TunnelType TunnelType { get; set; }
    }

    public class Response
    {
        public int StatusCode { get; set; }
        public string ContentType { get; set; }
        public Version HttpVersion { get; set; } = new Version(1, 1);
        internal byte[] Body { get; set; } = Array.Empty<byte>();
    }

    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class HeaderCollection : IEnumerable<HttpHeader>
    {
        private readonly List<HttpHeader> headers = new List<HttpHeader>();

        public void RemoveHeader(string name)
        {
            headers.RemoveAll(header => header.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Walks a copy, so a header can be removed while the headers are walked.</summary>
        public IEnumerator<HttpHeader> GetEnumerator()
        {
            return headers.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
