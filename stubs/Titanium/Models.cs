// Stand-in for the endpoint and upstream-proxy models of Titanium.Web.Proxy (the local HTTPS
// proxy, not served here).
using System.Net;
using Titanium.Web.Proxy.EventArguments;

namespace Titanium.Web.Proxy.Models
{
    public interface IExternalProxy
    {
    }

    public enum ExternalProxyType
    {
        Http
    }

    public class ExternalProxy : IExternalProxy
    {
        public ExternalProxy()
        {
        }

        public ExternalProxy(string hostName, int port)
        {
            HostName = hostName;
            Port = port;
        }

        public string HostName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public bool BypassLocalhost { get; set; }
        public ExternalProxyType ProxyType { get; set; }
    }

    public class ExplicitProxyEndPoint
    {
        /// <summary>The stand-in listens nowhere, so it keeps no address.</summary>
        public ExplicitProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl)
        {
        }

        public event AsyncEventHandler<TunnelConnectSessionEventArgs> BeforeTunnelConnectRequest;
        public event AsyncEventHandler<TunnelConnectSessionEventArgs> BeforeTunnelConnectResponse;
    }
}
