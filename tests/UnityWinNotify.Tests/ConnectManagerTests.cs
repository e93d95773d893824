/*
 * Runs UnityWinNotify's MainForm on its own UI thread and talks to its WebSocket port as a client.
 * Helper is an xUnit class fixture, so one window serves every test in ConnectManagerTests, and
 * each test opens its own connections through Connect. Frames adds one-frame send and receive to
 * any WebSocket: it serializes SocketMessage with toByteData and reads replies back as
 * ActionEntity. The tests cover messages the form sends and matches back to callbacks by id,
 * requests a client sends to the form, and forwarding between two clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using UnityWinNotify;
using Xunit;

/// <summary>
/// UnityWinNotify's window, run as its Main runs it, listening on a free port.
/// </summary>
public sealed class Helper : IDisposable
{
    public readonly int Port;
    public MainForm Form;

    public Helper()
    {
        // Binding to port 0 lets the system pick a free port, which is read and released so
        // MainForm can listen on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var shown = new ManualResetEvent(false);
        Exception failure = null;
        // The window runs on a thread of its own because Application.Run blocks until the form
        // closes.
        var ui = new Thread(() =>
        {
            try
            {
                Form = new MainForm(Port);
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            }
            catch (Exception e)
            {
                failure = e;
                // Setting the event on failure too ends the wait at once instead of after the full
                // 60 seconds.
                shown.Set();
            }
        });
        // WinForms needs a single-threaded apartment thread.
        ui.SetApartmentState(ApartmentState.STA);
        // A background thread does not keep the test process alive if the window never closes.
        ui.IsBackground = true;
        ui.Start();
        if (!shown.WaitOne(TimeSpan.FromSeconds(60)) || failure != null)
        {
            throw new InvalidOperationException("UnityWinNotify's window did not show on DISPLAY " + Environment.GetEnvironmentVariable("DISPLAY") + ": " + (failure?.ToString() ?? "no Shown within 60 s"));
        }
    }

    public async Task<ClientWebSocket> Connect()
    {
        var socket = new ClientWebSocket();
        var connect = socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/"), CancellationToken.None);
        // WhenAny with a ten-second delay bounds the wait, and Assert.Same fails the test if the
        // delay finished first.
        Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(10000)));
        return socket;
    }

    public void Dispose()
    {
        // A form may only be touched from the thread that created it, so Close goes through
        // Invoke; closing also ends Application.Run and the UI thread.
        Form.Invoke(new Action(Form.Close));
    }
}

public static class Frames
{
    public static Task Send(this WebSocket socket, SocketMessage message)
    {
        // Each message goes out as one complete text frame.
        return socket.SendAsync(new ArraySegment<byte>(message.toByteData()), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    public static async Task<SocketMessage.ActionEntity> Receive(this WebSocket socket)
    {
        var buffer = new byte[8192];
        var receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
        Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(10000)));
        // Only one receive call is read, so a reply must arrive whole and fit in 8192 bytes.
        return JsonConvert.DeserializeObject<SocketMessage.ActionEntity>(Encoding.UTF8.GetString(buffer, 0, receive.Result.Count));
    }
}

public class ConnectManagerTests : IClassFixture<Helper>
{
    private readonly Helper helper;

    public ConnectManagerTests(Helper helper)
    {
        this.helper = helper;
    }

    [Fact]
    public async Task AMessageSentWithSendReachesTheClientAndItsReplyTheCallback()
    {
        var client = await helper.Connect();
        var answer = new TaskCompletionSource<Dictionary<string, string>>();
        // The callback is registered for the reply to this message.
        helper.Form.connectManager.send(SocketMessage.getCloseSpider(), map => answer.TrySetResult(map));

        var sent = await client.Receive();
        Assert.Equal("CloseSpider", sent.action);
        // The reply reuses the received entity and so keeps its id, which is what ties it to the
        // callback.
        var reply = new SocketMessage { action = sent };
        // A reply past 125 bytes carries its length in two more bytes of the frame head.
        reply.action.data = new Dictionary<string, string> { { "success", new string('好', 100) } };
        // 100 copies of a three-byte UTF-8 character make the data 300 bytes long.
        await client.Send(reply);

        Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(10000)));
        // The callback receives the reply's data dictionary unchanged.
        Assert.Equal(reply.action.data, await answer.Task);
    }

    [Fact]
    public async Task MessagesSentTogetherEachGetTheirOwnReply()
    {
        var client = await helper.Connect();
        var ids = new List<string>();
        var answers = new List<Task<Dictionary<string, string>>>();
        // All ten thousand sends are queued before any reply is read.
        for (int i = 0; i < 10000; i++)
        {
            var message = SocketMessage.getCloseSpider();
            var answer = new TaskCompletionSource<Dictionary<string, string>>();
            ids.Add(message.action.id);
            answers.Add(answer.Task);
            helper.Form.connectManager.send(message, map => answer.TrySetResult(map));
        }
        // Replies come in while later messages are still being sent.
        for (int i = 0; i < 10000; i++)
        {
            var sent = await client.Receive();
            // Echoing each message's own id as success lets the final check tie every callback to
            // its message.
            sent.data = new Dictionary<string, string> { { "success", sent.id } };
            await client.Send(new SocketMessage { action = sent });
        }

        var all = Task.WhenAll(answers);
        Assert.Same(all, await Task.WhenAny(all, Task.Delay(10000)));
        // The comparison is order-sensitive: callback i must have received the reply to message i.
        Assert.Equal(ids, answers.Select(answer => answer.Result["success"]));
    }

    [Fact]
    public async Task ACameraRequestIsCarriedOutAndAnswered()
    {
        var studio = await helper.Connect();
        foreach (var request in new[] { SocketMessage.getOpeanCamera("60"), SocketMessage.getCloseCamera() })
        {
            await studio.Send(request);
            var reply = await studio.Receive();
            // Each answer carries the request's action name and id.
            Assert.Equal(request.action.action, reply.action);
            Assert.Equal(request.action.id, reply.id);
            // CloseCamera is True only when it killed the running program that OpeanCamera started.
            Assert.Equal("True", reply.data["success"]);
        }
    }

    [Fact]
    public async Task TheStudiosCloseSpiderReachesTheSpidersNotifyLink()
    {
        var studio = await helper.Connect();
        // Two connections to the same port; the CloseSpider sent on the first reaches the second.
        var spider = await helper.Connect();
        var closeSpider = SocketMessage.getCloseSpider();
        await studio.Send(closeSpider);

        Assert.Equal("CloseSpider", (await spider.Receive()).action);
        // The first connection gets its answer even though the second client never replies.
        var reply = await studio.Receive();
        Assert.Equal(closeSpider.action.id, reply.id);
        Assert.Equal("True", reply.data["success"]);
    }
}
