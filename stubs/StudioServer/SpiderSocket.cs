// Part of the stand-in for the control server of the live-streaming studio (see Program.cs).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The spider's side of the control server: it answers pings and binds each spider to its studio_id
/// and the token of a signed-in user through the binding exchange. Bound, Lost and Comment tell the
/// studio's side (MainSocket) of the binding, its loss and each interact.spider message.
/// </summary>
public class SpiderSocket
{
    /// <summary>The bound token of each studio.</summary>
    public readonly ConcurrentDictionary<string, string> Tokens = new();

    /// <summary>The first link of a studio and token is bound (studio_id, token).</summary>
    public event Action<string, string> Bound;

    /// <summary>The last bound link of a studio and token has gone (studio_id, token).</summary>
    public event Action<string, string> Lost;

    /// <summary>An accepted interact.spider message (studio_id, token, its data).</summary>
    public event Action<string, string, JsonObject> Comment;

    /// <summary>How many connected links are bound to each studio and token.</summary>
    private readonly Dictionary<(string, string), int> links = new();

    private readonly Store store;

    public SpiderSocket(Store store)
    {
        this.store = store;
    }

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
        var link = new Link(socket);
        Log("spider connected");
        string studioId = null;
        (string, string)? binding = null;
        bool asked = false;
        string text;
        while ((text = await link.Receive()) != null)
        {
            var message = JsonNode.Parse(text);
            var data = message?["data"];
            switch (message?["cmd"]?.ToString())
            {
                case "user.ping":
                    Log($"spider user.ping studio={data?["studio_id"]}");
                    link.Post(JsonSerializer.SerializeToNode(new { cmd = "user.ping", data = new { } }));
                    if (!asked)
                    {
                        asked = true;
                        link.Post(JsonSerializer.SerializeToNode(new { method = "sendResponse", data = new { interact_type = "0" } }));
                    }
                    break;
                case "user.spiderRelation":
                    string relation = data?["studio_id"]?.ToString();
                    if (string.IsNullOrEmpty(relation))
                    {
                        Log("spider relation refused: no studio_id");
                        break;
                    }
                    bool signedIn;
                    lock (store.Gate)
                    {
                        signedIn = store.Where("users", "token", data["token"]?.ToString() ?? "").Any();
                    }
                    if (!signedIn)
                    {
                        Log($"spider relation refused: unknown token={data["token"]}");
                        link.Post(JsonSerializer.SerializeToNode(new { method = "spiderRelation", cmd = "system.error", message = "登录已失效，请重新登录" }));
                        break;
                    }
                    studioId = relation;
                    Tokens[studioId] = data["token"]?.ToString();
                    Log($"spider bound studio={studioId} token={Tokens[studioId]}");
                    if (binding != (studioId, Tokens[studioId]))
                    {
                        Unbind(binding);
                        binding = (studioId, Tokens[studioId]);
                        Bind(binding.Value);
                    }
                    link.Post(JsonSerializer.SerializeToNode(new { method = "spiderRelation", cmd = "system.success" }));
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
}
