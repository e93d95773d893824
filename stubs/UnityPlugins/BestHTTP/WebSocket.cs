// Stand-in for BestHTTP (Best HTTP/2 for Unity): a real websocket client on
// System.Net.WebSockets.ClientWebSocket. Its events run on Unity's main thread; a failed
// connection raises OnError, the server's close raises OnClosed.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityPlugins;

namespace BestHTTP.WebSocket
{
    public enum WebSocketStates
    {
        Connecting,
        Open,
        Closing,
        Closed,
        Unknown
    }

    public class WebSocket
    {
        public Action<WebSocket> OnOpen;
        public Action<WebSocket, string> OnMessage;
        public Action<WebSocket, UInt16, string> OnClosed;
        public Action<WebSocket, string> OnError;
        /// <summary>Called by Open with the request that makes the connection, to change it (its proxy).</summary>
        public Action<WebSocket, HTTPRequest> OnInternalRequestCreated;
        /// <summary>Keeps the connection checked with pings while it is open.</summary>
        public bool StartPingThread { get; set; }

        private readonly Uri uri;
        private readonly ClientWebSocket client = new ClientWebSocket();
        private readonly CancellationTokenSource connecting = new CancellationTokenSource();
        private Task sending = Task.CompletedTask;
        private volatile WebSocketStates state = WebSocketStates.Unknown;

        public WebSocket(Uri uri)
        {
            this.uri = uri;
        }

        public WebSocketStates State => state;

        public void Open()
        {
            // The request handed to OnInternalRequestCreated is only shown to the handler and
            // never used to connect, so a proxy set on it changes nothing here, while BestHTTP
            // makes its connection with that request.
            HTTPRequest request = new HTTPRequest();
            OnInternalRequestCreated?.Invoke(this, request);
            // A direct connection, not the system's proxy.
            client.Options.Proxy = null;
            client.Options.KeepAliveInterval = StartPingThread ? TimeSpan.FromSeconds(1) : TimeSpan.Zero;
            state = WebSocketStates.Connecting;
            MainThread.Ensure();
            Task.Run(Run);
        }

        public void Send(string message)
        {
            if (state != WebSocketStates.Open)
            {
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            Queue(() => client.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
        }

        public void Close()
        {
            if (state == WebSocketStates.Open)
            {
                state = WebSocketStates.Closing;
                Queue(() => client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
            }
            else if (state == WebSocketStates.Connecting)
            {
                state = WebSocketStates.Closing;
                connecting.Cancel();
            }
        }

        /// <summary>Sends one frame at a time, in the order asked.</summary>
        private void Queue(Func<Task> send)
        {
            lock (client)
            {
                sending = sending.ContinueWith(_ => send()).Unwrap();
            }
        }

        private async Task Run()
        {
            try
            {
                await client.ConnectAsync(uri, connecting.Token);
                state = WebSocketStates.Open;
                MainThread.Post(() => OnOpen?.Invoke(this));
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (client.State == WebSocketState.CloseReceived)
                        {
                            await client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        }
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            string text = Encoding.UTF8.GetString(message.ToArray());
                            MainThread.Post(() => OnMessage?.Invoke(this, text));
                        }
                        message.SetLength(0);
                    }
                }
                Closed((UInt16)(client.CloseStatus ?? WebSocketCloseStatus.Empty), client.CloseStatusDescription ?? "");
            }
            catch (Exception e)
            {
                // A close asked for while connecting or closing ends as a close, anything else as an error.
                if (state == WebSocketStates.Closing)
                {
                    Closed((UInt16)WebSocketCloseStatus.NormalClosure, "");
                }
                else
                {
                    state = WebSocketStates.Closed;
                    MainThread.Post(() => OnError?.Invoke(this, e.Message));
                }
            }
            client.Dispose();
        }

        private void Closed(UInt16 code, string reason)
        {
            state = WebSocketStates.Closed;
            MainThread.Post(() => OnClosed?.Invoke(this, code, reason));
        }
    }
}
