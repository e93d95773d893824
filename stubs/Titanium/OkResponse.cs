// Stand-in for Titanium.Web.Proxy's ready-made 200 response (the local HTTPS proxy, not served here).
using Titanium.Web.Proxy.Http;

namespace Titanium.Web.Proxy.Http.Responses
{
    public class OkResponse : Response
    {
        public OkResponse(byte[] body)
        {
            StatusCode = 200;
            Body = body;
        }
    }
}
