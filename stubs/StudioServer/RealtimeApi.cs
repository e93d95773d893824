// Part of the stand-in for the control server of the live-streaming studio: the calls of the realtime
// presenter stream of a studio (table "streams").
using System.Text.Json.Nodes;

/// <summary>
/// A studio's realtime stream: realtimeCreate makes it (it is up STARTUP_SECONDS later), the studio
/// asks for its status and for the url and session of its presenter socket (RealtimeSocket), and
/// realtimeClose stops it. A stream row: {id, studio_id, user_id, session_id, req_id, up_at (ms),
/// lost}.
/// </summary>
public static class RealtimeApi
{
    /// <summary>How long the renderer takes to bring a new stream up.</summary>
    public const double STARTUP_SECONDS = 2;

    /// <summary>The command the studio sends its audio frames with (it keeps the payload it is given).</summary>
    public const string AUDIO_COMMAND = "SEND_AUDIO";

    public static void Map(Api api, MainSocket hub)
    {
        Store store = api.Store;
        api.Post("/internal/studio/realtimeCreate", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            foreach (JsonObject old in store.Where("streams", "studio_id", studioId).ToList())
            {
                store.Remove("streams", old);
            }
            store.Add("streams", new JsonObject
            {
                ["id"] = store.NewId(),
                ["studio_id"] = studioId,
                ["user_id"] = Store.Text(call.User, "id"),
                ["session_id"] = Guid.NewGuid().ToString("N"),
                ["req_id"] = Guid.NewGuid().ToString("N"),
                ["up_at"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)(STARTUP_SECONDS * 1000),
                ["lost"] = false
            });
            return Reply.Ok();
        }, member: true);

        api.Post("/internal/studio/realtimeClose", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            List<JsonObject> streams = store.Where("streams", "studio_id", studioId).ToList();
            foreach (JsonObject stream in streams)
            {
                store.Remove("streams", stream);
            }
            // A lost stream has told the studio already.
            if (streams.Count > 0 && Status(streams[0]) != "2")
            {
                Stopped(hub, streams[0]);
            }
            return Reply.Ok();
        });

        api.Get("/internal/studio/studioStreamStatus", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            return Reply.Ok(new JsonObject { ["status"] = Status(store.Where("streams", "studio_id", studioId).FirstOrDefault()) });
        });

        api.Get("/internal/studio/liveStreamWssInfo", call =>
        {
            string studioId = call["studio_id"];
            JsonObject stream = store.Where("streams", "studio_id", studioId).FirstOrDefault();
            if (call.Studio(studioId, true, out _) == null || stream == null)
            {
                return Reply.Fail(404, "实时流不存在");
            }
            string sessionId = Store.Text(stream, "session_id");
            return Reply.Ok(new JsonObject
            {
                ["url"] = $"ws://{call.Http.Request.Host}/realtime?studio_id={Uri.EscapeDataString(studioId)}&session_id={sessionId}",
                ["payload"] = new JsonObject
                {
                    ["Payload"] = new JsonObject
                    {
                        ["ReqId"] = Store.Text(stream, "req_id"),
                        ["SessionId"] = sessionId,
                        ["Command"] = AUDIO_COMMAND,
                        ["Data"] = new JsonObject
                        {
                            ["Text"] = "",
                            ["Interrupt"] = false,
                            ["Audio"] = "",
                            ["Seq"] = 0,
                            ["IsFinal"] = false
                        }
                    }
                }
            });
        });
    }

    /// <summary>"1" up, "2" lost, "0" none (or not up yet).</summary>
    public static string Status(JsonObject stream)
    {
        if (stream == null)
        {
            return "0";
        }
        if (Store.Text(stream, "lost") == "true")
        {
            return "2";
        }
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() >= (long)stream["up_at"] ? "1" : "0";
    }

    /// <summary>Tells the studio's sockets that its realtime stream has stopped.</summary>
    public static void Stopped(MainSocket hub, JsonObject stream)
    {
        string studioId = Store.Text(stream, "studio_id");
        SpiderSocket.Log($"realtime stream stopped studio={studioId}");
        hub.SendToStudio(studioId, Store.Text(stream, "user_id"), MainSocket.Frame("system.success", "studioStreamStop", new JsonObject { ["studio_id"] = studioId }));
    }
}
