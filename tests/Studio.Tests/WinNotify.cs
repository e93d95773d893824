using System.Net;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// UnityWinNotify as the tests stand for it: a websocket listener on the studio's NOTIFY_HOST that
/// keeps each request and answers it with its action, its id and success "True", or "False" for
/// the actions it is told to refuse. It listens before the app starts (Player.StartApp), and takes
/// each link the studio opens to it.
/// </summary>
public sealed class WinNotify : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly List<JObject> requests = new List<JObject>();
    private readonly HashSet<string> refused = new HashSet<string>();
    /// <summary>How many requests Next has taken.</summary>
    private int taken;

    public WinNotify()
    {
        listener.Prefixes.Add(CommonUtil.NOTIFY_HOST.Replace("ws://", "http://"));
        listener.Start();
        Task.Run(Accept);
    }

    private async Task Accept()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            _ = Task.Run(() => Serve(socket));
        }
    }

    private async Task Serve(WebSocket socket)
    {
        var buffer = new byte[8192];
        while (true)
        {
            WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close)
            {
                return;
            }
            JObject request = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
            lock (requests)
            {
                requests.Add(request);
            }
            string success;
            lock (refused)
            {
                success = refused.Contains((string)request["action"]) ? "False" : "True";
            }
            string answer = $"{{\"action\":\"{request["action"]}\",\"id\":\"{request["id"]}\",\"data\":{{\"success\":\"{success}\"}}}}";
            await socket.SendAsync(Encoding.UTF8.GetBytes(answer), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }

    /// <summary>The actions of every request received, in order.</summary>
    public List<string> Actions
    {
        get
        {
            lock (requests)
            {
                return requests.Select(r => (string)r["action"]).ToList();
            }
        }
    }

    public void Refuse(string action)
    {
        lock (refused)
        {
            refused.Add(action);
        }
    }

    /// <summary>Runs frames until the studio has asked that action (after the requests already
    /// taken) and gives its data.</summary>
    public JObject Next(string action)
    {
        JObject found = null;
        Assert.True(Player.FramesUntil(() =>
        {
            lock (requests)
            {
                int i = requests.FindIndex(taken, r => (string)r["action"] == action);
                if (i >= 0)
                {
                    found = requests[i];
                    taken = i + 1;
                }
            }
            return found != null;
        }, 10), "no request " + action);
        return (JObject)found["data"];
    }

    public void Dispose()
    {
        listener.Close();
    }
}
