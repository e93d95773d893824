// Part of the stand-in for the control server of the live-streaming studio: the speech socket
// (/xunfei), a plain stand-in of the online text-to-speech service the studio's XunfeiWebSocket uses.
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Each text frame (the service's request JSON {data {text}}, or the bare text) is answered with
/// XFVoiceResult frames {code, message, sid, data {audio, ced, status}}: the base64 of silent 16 kHz
/// 16-bit PCM as long as the text would take to say, in pieces of CHUNK_SECONDS; status 1 while more
/// follow, 2 on the last; ced is how many characters of the text the audio so far covers.
/// </summary>
public static class XunfeiSocket
{
    public const double CHUNK_SECONDS = 1;

    public static async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var link = new Link(socket);
        SpiderSocket.Log("xunfei connected");
        string frame;
        while ((frame = await link.Receive()) != null)
        {
            string text = Text(frame);
            string sid = Guid.NewGuid().ToString("N");
            int bytes = (int)(Media.Seconds(text) * Media.SAMPLE_RATE) * 2;
            int chunk = (int)(CHUNK_SECONDS * Media.SAMPLE_RATE) * 2;
            SpiderSocket.Log($"xunfei text seconds={Media.Seconds(text)}");
            for (int sent = 0; sent < bytes; sent += chunk)
            {
                int size = Math.Min(chunk, bytes - sent);
                bool last = sent + size >= bytes;
                await link.Post(new JsonObject
                {
                    ["code"] = 0,
                    ["message"] = "success",
                    ["sid"] = sid,
                    ["data"] = new JsonObject
                    {
                        ["audio"] = Convert.ToBase64String(new byte[size]),
                        ["ced"] = ((long)text.Length * (sent + size) / bytes).ToString(),
                        ["status"] = last ? 2 : 1
                    }
                });
            }
        }
        SpiderSocket.Log("xunfei disconnected");
    }

    /// <summary>The text to speak: data.text of a request, else the frame itself.</summary>
    private static string Text(string frame)
    {
        try
        {
            if (JsonNode.Parse(frame) is JsonObject request && request["data"] is JsonObject data && data["text"] is JsonValue text)
            {
                return text.ToString();
            }
        }
        catch (JsonException)
        {
        }
        return frame;
    }
}
