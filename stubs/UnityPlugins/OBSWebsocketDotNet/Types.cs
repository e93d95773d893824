// Stand-in for obs-websocket-dotnet (OBSWebsocketDotNet.Types): the stream service settings and
// the stream status that OBS reports.
namespace OBSWebsocketDotNet.Types
{
    public class StreamingService
    {
        public StreamingServiceSettings Settings { get; set; }
    }

    public class StreamingServiceSettings
    {
        public string Server { get; set; }
        public string Key { get; set; }
    }

    public class OutputStatus
    {
        public bool IsActive { get; set; }
    }
}
