// Stand-in for BestHTTP (Best HTTP/2 for Unity): the global proxy setting and the internal request
// that a websocket hands to OnInternalRequestCreated.
using System;

namespace BestHTTP
{
    public static class HTTPManager
    {
        /// <summary>The proxy every new request starts with; null for a direct connection.</summary>
        public static HTTPProxy Proxy { get; set; }
    }

    public class HTTPProxy
    {
        public HTTPProxy(Uri address, Credentials credentials, bool isTransparent)
        {
            Address = address;
            Credentials = credentials;
        }

        public Uri Address { get; private set; }
        public Credentials Credentials { get; private set; }
    }

    public class Credentials
    {
    }

    public class HTTPRequest
    {
        public HTTPProxy Proxy { get; set; } = HTTPManager.Proxy;
    }
}
