/*
 * Drives the spider's notify link from the server side. The NotifyLink fixture sends all NLog
 * output to an in-memory target, listens on a free port, starts ConnectManagerNofity against it
 * and accepts its websocket. Tests can then push frames through Socket and read what the link
 * logged. Both tests share the one link and socket.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using FendaTo.Spider.netHub;
using NLog;
using NLog.Targets;
using Xunit;

/// <summary>
/// The spider's notify link (netHub ConnectManagerNofity), started once, against a websocket
/// server of the test's own that sends it frames.
/// </summary>
public sealed class NotifyLink : IDisposable
{
    public readonly MemoryTarget Log = new MemoryTarget { Layout = "${message}" };
    private readonly HttpListener listener = new HttpListener();
    public readonly WebSocket Socket;

    public NotifyLink()
    {
        // The layout keeps only the message, so the asserts match the logged text itself.
        LogManager.Setup().LoadConfiguration(c => c.ForLogger().WriteTo(Log));
        var port = StudioServerProcess.FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        ConnectManagerNofity.Instance.StartInit($"ws://127.0.0.1:{port}/");
        // GetContext blocks until the link connects, which is why StartInit must come first.
        // Result then waits for the upgrade.
        Socket = listener.GetContext().AcceptWebSocketAsync(null).Result.WebSocket;
    }

    public void Dispose()
    {
        listener.Close();
    }
}

public class NotifyLinkTests : IClassFixture<NotifyLink>
{
    private readonly NotifyLink link;

    public NotifyLinkTests(NotifyLink link)
    {
        this.link = link;
    }

    [Fact]
    public async Task AFrameWithoutActionIsLoggedAndReadingGoesOn()
    {
        // The first frame has no action. The wait below is for the second frame's log line, so by
        // then the first frame has been read and has not stopped the reading.
        foreach (var frame in new[] { "{\"cmd\":\"user.ping\"}", "{\"action\":\"Other\",\"id\":\"1\"}" })
        {
            await link.Socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        var end = DateTime.Now.AddSeconds(20);
        while (DateTime.Now < end && !link.Log.Logs.Any(l => l.Contains("\"action\":\"Other\"")))
        {
            await Task.Delay(100);
        }
        var logs = link.Log.Logs.ToList();
        Assert.Contains(logs, l => l.Contains("ReceiveThread mesData:{\"cmd\":\"user.ping\"}"));
        Assert.Contains(logs, l => l.Contains("ReceiveThread mesData:{\"action\":\"Other\""));
        Assert.Equal(WebSocketState.Open, ConnectManagerNofity.Instance.state);
    }

    [Fact]
    public async Task ARequestWithoutReplyTimesOut()
    {
        var answer = new TaskCompletionSource<Dictionary<string, string>>();
        ConnectManagerNofity.Instance.send(SocketMessage.getCmd("QueryState"), map => answer.TrySetResult(map));

        var buffer = new byte[8192];
        var received = await link.Socket.ReceiveAsync(buffer, CancellationToken.None);
        // The request frame is checked whole: action and data.cmd are both QueryState, and the id
        // is exactly 13 digits.
        Assert.Matches("^{\"action\":\"QueryState\",\"id\":\"\\d{13}\",\"data\":{\"cmd\":\"QueryState\"}}$", Encoding.UTF8.GetString(buffer, 0, received.Count));

        // The socket never replies, so the callback must fire on its own within 25 seconds, with a
        // single key, timeout, whose value is empty.
        Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(25))));
        Assert.Equal(new Dictionary<string, string> { { "timeout", "" } }, await answer.Task);
    }
}
