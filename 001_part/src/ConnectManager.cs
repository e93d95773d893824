/*
 * StartInit builds a new socket each time and points webSocket at it, and Retry ignores close and
 * error events from any socket that is no longer current. Both send and OnOpen call Flush, so
 * messages queued while the link was down leave in order once it opens. Callbacks wait in
 * responses under their message id until OnMessage sees a reply carrying that id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP.WebSocket;
using Newtonsoft.Json;

/// <summary>
/// The studio's link to the UnityWinNotify helper on this machine (CommonUtil.NOTIFY_HOST). It
/// connects again 5 s after each failure or close, and keeps what is sent meanwhile until the
/// link is open. A reply carries its request's id and reaches that request's callback.
/// </summary>
public class ConnectManager
{
    private const float RETRY_SECONDS = 5;

    private static ConnectManager instance = null;
    private static readonly object obj = new object();

    private WebSocket webSocket;
    private readonly Queue<SocketMessage> sendQueue = new Queue<SocketMessage>();
    /// <summary>
    /// Keyed by message id. A second request whose id is already waiting replaces the first
    /// request's callback.
    /// </summary>
    private readonly Dictionary<string, Action<Dictionary<string, string>>> responses = new Dictionary<string, Action<Dictionary<string, string>>>();

    public static ConnectManager Instance
    {
        get
        {
            // The lock stops two threads from each creating an instance on first access.
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new ConnectManager();
                }
                return instance;
            }
        }
    }

    private bool IsOpen
    {
        get { return webSocket != null && webSocket.State == WebSocketStates.Open; }
    }

    public void StartInit()
    {
        CommonUtil.LogInfo("ConnectManager connect " + CommonUtil.NOTIFY_HOST);
        webSocket = new WebSocket(new Uri(CommonUtil.NOTIFY_HOST));
        webSocket.OnOpen += OnOpen;
        webSocket.OnMessage += OnMessage;
        webSocket.OnClosed += (ws, code, reason) => Retry(ws);
        webSocket.OnError += (ws, error) => Retry(ws);
        webSocket.Open();
    }

    public void send(SocketMessage msg)
    {
        // Messages are always queued first, even when the link is open, so nothing overtakes
        // messages that are still waiting.
        sendQueue.Enqueue(msg);
        Flush();
    }

    public void send(SocketMessage msg, Action<Dictionary<string, string>> response)
    {
        // The callback is registered before the send, so a reply that comes back at once still
        // finds it.
        responses[msg.getMessageId()] = response;
        send(msg);
    }

    private void OnOpen(WebSocket ws)
    {
        CommonUtil.LogInfo("ConnectManager open");
        Flush();
    }

    private void OnMessage(WebSocket ws, string message)
    {
        SocketMessage.ActionEntity reply = JsonConvert.DeserializeObject<SocketMessage.ActionEntity>(message);
        // A reply with no id, or with an id that nobody waits for, is dropped.
        if (reply != null && reply.id != null && responses.TryGetValue(reply.id, out Action<Dictionary<string, string>> response))
        {
            // The entry is removed before the call, so each callback runs at most once.
            responses.Remove(reply.id);
            response(reply.data);
        }
    }

    private void Retry(WebSocket ws)
    {
        // Events from a socket that a later StartInit has replaced do not schedule a reconnect.
        if (ws != webSocket)
        {
            return;
        }
        MBSingleton<UICustomUpdater>.Instance.SetTimer(RETRY_SECONDS, StartInit);
    }

    private void Flush()
    {
        while (IsOpen && sendQueue.Count > 0)
        {
            webSocket.Send(Encoding.UTF8.GetString(sendQueue.Dequeue().toByteData()));
        }
    }
}
