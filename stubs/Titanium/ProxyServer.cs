// Stand-in for Titanium.Web.Proxy's ProxyServer (the local HTTPS proxy host, not served here).
// It keeps the settings, handlers and endpoints the spider gives it; it does not listen, decrypt
// or change the system proxy.
using System;
using System.Collections.Generic;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Models;

namespace Titanium.Web.Proxy
{
    public delegate void ExceptionHandler(Exception exception);

    public class ProxyServer : IDisposable
    {
        private readonly List<ExplicitProxyEndPoint> proxyEndPoints = new List<ExplicitProxyEndPoint>();

        public CertificateManager CertificateManager { get; } = new CertificateManager();

        /// <summary>Receives the exceptions of the proxy and of its handlers ("thrown in user event").</summary>
        public ExceptionHandler ExceptionFunc { get; set; }

        public int TcpTimeWaitSeconds { get; set; }
        public int ConnectionTimeOutSeconds { get; set; }
        public bool ReuseSocket { get; set; }
        public bool EnableConnectionPool { get; set; }
        public bool ForwardToUpstreamGateway { get; set; }
        public IExternalProxy UpStreamHttpProxy { get; set; }
        public IExternalProxy UpStreamHttpsProxy { get; set; }

        public IEnumerable<ExplicitProxyEndPoint> ProxyEndPoints => proxyEndPoints;

        public event AsyncEventHandler<SessionEventArgs> BeforeRequest;
        public event AsyncEventHandler<SessionEventArgs> BeforeResponse;
        public event AsyncEventHandler<SessionEventArgs> AfterResponse;
        public event AsyncEventHandler<CertificateValidationEventArgs> ServerCertificateValidationCallback;
        public event AsyncEventHandler<CertificateSelectionEventArgs> ClientCertificateSelectionCallback;

        public void AddEndPoint(ExplicitProxyEndPoint endPoint)
        {
            proxyEndPoints.Add(endPoint);
        }

        /// <summary>The stand-in listens nowhere and leaves the system proxy as it is.</summary>
        public void Start(bool changeSystemProxySettings)
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
            proxyEndPoints.Clear();
        }
    }

    /// <summary>The root and site certificates; the stand-in makes and installs none.</summary>
    public class CertificateManager
    {
        public bool SaveFakeCertificates { get; set; }

        public void CreateRootCertificate(bool persistToFile)
        {
        }

        public void TrustRootCertificateAsAdmin(bool machineTrusted)
        {
        }
    }
}
