// Part of the stand-in for the control server of the live-streaming studio: the realtime presenter
// socket (/realtime), a plain stand-in of the renderer that speaks the studio's text and audio.
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The presenter socket of a studio's realtime stream (url from liveStreamWssInfo). Each text frame
/// (Command SEND_TEXT) is answered with TextOver once the text would have been spoken, one text after
/// the other; audio and heartbeat frames are taken in. A link that drops without a close loses the
/// stream: its status becomes "2" and the studio is sent studioStreamStop.
/// </summary>
public class RealtimeSocket
{
    private readonly Store store;
    private readonly MainSocket hub;

    public RealtimeSocket(Store store, MainSocket hub)
    {
        this.store = store;
        this.hub = hub;
    }

    public async Task Accept(HttpContext context)
    {
        string studioId = context.Request.Query["studio_id"].ToString();
        string sessionId = context.Request.Query["session_id"].ToString();
        bool known;
        lock (store.Gate)
        {
            known = Stream(studioId, sessionId) != null;
        }
        if (!context.WebSockets.IsWebSocketRequest || !known)
        {
            SpiderSocket.Log($"realtime refused studio={studioId}");
            context.Response.StatusCode = known ? StatusCodes.Status400BadRequest : StatusCodes.Status404NotFound;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var link = new Link(socket);
        SpiderSocket.Log($"realtime connected studio={studioId}");
        DateTime speakingUntil = DateTime.Now;
        string text;
        while ((text = await link.Receive()) != null)
        {
            JsonObject payload;
            try
            {
                payload = (JsonNode.Parse(text) as JsonObject)?["Payload"] as JsonObject;
            }
            catch (JsonException)
            {
                payload = null;
            }
            if (payload == null || payload["SessionId"]?.ToString() != sessionId)
            {
                SpiderSocket.Log($"realtime frame ignored studio={studioId}");
                continue;
            }
            JsonObject data = payload["Data"] as JsonObject;
            switch (payload["Command"]?.ToString())
            {
                case "SEND_TEXT":
                    string words = data?["Text"]?.ToString() ?? "";
                    DateTime now = DateTime.Now;
                    speakingUntil = (speakingUntil > now ? speakingUntil : now).AddSeconds(Media.Seconds(words));
                    SpiderSocket.Log($"realtime text studio={studioId} seconds={Media.Seconds(words)}");
                    _ = SpeakDone(link, speakingUntil);
                    break;
                case "SEND_HEARTBEAT":
                    SpiderSocket.Log($"realtime heartbeat studio={studioId}");
                    break;
                default:
                    if (data?["IsFinal"]?.GetValueKind() == JsonValueKind.True)
                    {
                        SpiderSocket.Log($"realtime audio end studio={studioId} seq={data["Seq"]}");
                    }
                    break;
            }
        }
        SpiderSocket.Log($"realtime disconnected studio={studioId}");
        if (link.Aborted)
        {
            JsonObject stream;
            lock (store.Gate)
            {
                stream = Stream(studioId, sessionId);
                if (stream != null)
                {
                    stream["lost"] = true;
                    store.Save();
                }
            }
            if (stream != null)
            {
                RealtimeApi.Stopped(hub, stream);
            }
        }
    }

    /// <summary>TextOver once the text now being spoken is done.</summary>
    private static async Task SpeakDone(Link link, DateTime until)
    {
        TimeSpan wait = until - DateTime.Now;
        if (wait > TimeSpan.Zero)
        {
            await Task.Delay(wait);
        }
        await link.Post(new JsonObject
        {
            ["Header"] = new JsonObject { ["Code"] = 0 },
            ["Payload"] = new JsonObject { ["SpeakStatus"] = "TextOver", ["ErrorCode"] = "0" }
        });
    }

    /// <summary>The studio's stream of that session, or null. Called under the store's lock.</summary>
    private JsonObject Stream(string studioId, string sessionId)
    {
        return store.Where("streams", "studio_id", studioId).FirstOrDefault(row => Store.Text(row, "session_id") == sessionId);
    }
}
