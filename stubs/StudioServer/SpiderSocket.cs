// Part of the stand-in for the control server of the live-streaming studio (see Program.cs).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The spider's side of the control server: it answers pings, binds each spider to its studio_id
/// and token through the binding exchange, and keeps every interact.spider message per studio.
/// Bound, Lost and Comment tell the studio's side (MainSocket) of the binding, its loss and each
/// comment.
/// </summary>
public class SpiderSocket
{
    /// <summary>The bound token of each studio.</summary>
    public readonly ConcurrentDictionary<string, string> Tokens = new();

    /// <summary>The interact.spider payloads kept for each studio, oldest first.</summary>
    public readonly ConcurrentDictionary<string, ConcurrentQueue<JsonNode>> Messages = new();

    /// <summary>The first link of a studio and token is bound (studio_id, token).</summary>
    public event Action<string, string> Bound;

    /// <summary>The last bound link of a studio and token has gone (studio_id, token).</summary>
    public event Action<string, string> Lost;

    /// <summary>An accepted interact.spider message (studio_id, token, its data).</summary>
    public event Action<string, string, JsonObject> Comment;

    /// <summary>How many connected links are bound to each studio and token.</summary>
    private readonly Dictionary<(string, string), int> links = new();

    /// <summary>Whether a connected spider is bound to that studio with that token.</summary>
    public bool IsBound(string studioId, string token)
    {
        lock (links)
        {
            return links.GetValueOrDefault((studioId, token)) > 0;
        }
    }

    public async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        Log("spider connected");
        string studioId = null;
        (string, string)? binding = null;
        bool asked = false;
        string text;
        while ((text = await Receive(socket)) != null)
        {
            var message = JsonNode.Parse(text);
            var data = message?["data"];
            switch (message?["cmd"]?.ToString())
            {
                case "user.ping":
                    Log($"spider user.ping studio={data?["studio_id"]}");
                    await Send(socket, new { cmd = "user.ping", data = new { } });
                    if (!asked)
                    {
                        asked = true;
                        await Send(socket, new { method = "sendResponse", data = new { interact_type = "0" } });
                    }
                    break;
                case "user.spiderRelation":
                    studioId = data?["studio_id"]?.ToString();
                    if (string.IsNullOrEmpty(studioId))
                    {
                        Log("spider relation refused: no studio_id");
                        break;
                    }
                    Tokens[studioId] = data["token"]?.ToString();
                    Log($"spider bound studio={studioId} token={Tokens[studioId]}");
                    if (binding != (studioId, Tokens[studioId]))
                    {
                        Unbind(binding);
                        binding = (studioId, Tokens[studioId]);
                        Bind(binding.Value);
                    }
                    await Send(socket, new { method = "spiderRelation", cmd = "system.success" });
                    break;
                case "user.noticeMain":
                    Log($"spider user.noticeMain studio={studioId}");
                    break;
                case "interact.spider":
                    var id = data?["studio_id"]?.ToString();
                    if (id == null || id != studioId || data["token"]?.ToString() != Tokens.GetValueOrDefault(id))
                    {
                        Log($"spider interact.spider refused: {text}");
                        break;
                    }
                    Messages.GetOrAdd(id, _ => new ConcurrentQueue<JsonNode>()).Enqueue(data);
                    Log($"spider interact.spider studio={id} {data.ToJsonString()}");
                    Comment?.Invoke(id, Tokens[id], data.AsObject());
                    break;
            }
        }
        Log($"spider disconnected studio={studioId}");
        Unbind(binding);
    }

    private void Bind((string, string) binding)
    {
        int count;
        lock (links)
        {
            count = links.GetValueOrDefault(binding) + 1;
            links[binding] = count;
        }
        if (count == 1)
        {
            Bound?.Invoke(binding.Item1, binding.Item2);
        }
    }

    private void Unbind((string, string)? binding)
    {
        if (binding == null)
        {
            return;
        }
        int count;
        lock (links)
        {
            count = links[binding.Value] - 1;
            links[binding.Value] = count;
        }
        if (count == 0)
        {
            Lost?.Invoke(binding.Value.Item1, binding.Value.Item2);
        }
    }

    /// <summary>Prints one line of the server's log, with the time it happened.</summary>
    public static void Log(string line)
    {
        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");
    }

    private static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[8192];
        using var text = new MemoryStream();
        try
        {
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                text.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
        }
        catch (WebSocketException)
        {
            return null;
        }
        return Encoding.UTF8.GetString(text.ToArray());
    }

    private static Task Send(WebSocket socket, object message)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message));
        return socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
    }
}
