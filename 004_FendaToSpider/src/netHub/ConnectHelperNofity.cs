/*
 * Opens and holds the ClientWebSocket of the notify link in the same pattern as the main helper,
 * but tied to ConnectManagerNofity. Start runs StartTask on a pool thread, which connects to
 * ConnectManagerNofity.Instance.Address. On success it signals the CountdownEvent given through
 * setCountdown and marks the notify state Open, which releases the notify send and receive tasks.
 * A failed connect disposes the socket, sleeps perFrameTime seconds and calls StartTask again.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class ConnectHelperNofity
    {

        private const string rootName = "[ConnectHelperNofity]";
        public string[] SubProtocols { get; private set; }
        private readonly Queue<EventArgs> eventQueue = new Queue<EventArgs>();
        private readonly object eventQueueLock = new object();

        private Logger logger = LogManager.GetCurrentClassLogger();

        private static ConnectHelperNofity _instance;

        /// <summary>
        /// Read directly by the notify receive task. StartTask only builds a new socket while this
        /// is null.
        /// </summary>
        public ClientWebSocket socket;
        private CountdownEvent countdownEvent;
        /// <summary>
        /// Seconds between a failed connect and the next attempt.
        /// </summary>
        private float perFrameTime = 5;

        public static ConnectHelperNofity Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }

                return _instance;
            }
        }

        public static void CreateInstance()
        {
            if (_instance == null)
            {
                _instance = new ConnectHelperNofity();
            }
        }

        public void Start()
        {
            Task.Run(StartTask);
        }

        private async void StartTask()
        {
            // Skips the attempt when a socket already exists, whether it is connected or still
            // connecting.
            if (socket != null)
            {
                HandleError(new Exception("Socket is busy."));
                return;
            }

            socket = new ClientWebSocket();

            if (SubProtocols != null)
            {
                foreach (var item in SubProtocols)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        socket.Options.AddSubProtocol(item);
                    }
                }
            }

            try
            {
                // A malformed address throws inside the try and is handled like a refused connect.
                var uri = new Uri(ConnectManagerNofity.Instance.Address);

                await socket.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                SocketDispose();
                Console.WriteLine("socket 链接错误");
                Thread.Sleep(TimeSpan.FromSeconds(perFrameTime));
                Console.WriteLine("socket 重新链接%c",e);
                // Not awaited: each retry begins a new async chain from this thread after the
                // sleep.
                StartTask();
                return;
            }

            logger.Error("ConnectHelper SendThread start");
            HandleOpen();
            // Needs setCountdown to have run. The event starts at 1, so this single Signal sets it
            // and releases the waiting tasks.
            countdownEvent.Signal();
            logger.Error("ConnectHelper Socket 连接成功");
            // Marks the notify link Open; SendThreadNofity and ReceiveThreadNofity check it.
            ConnectManagerNofity.Instance.state = WebSocketState.Open;

        }

        private void HandleOpen()
        {

        }

        /// <summary>
        /// Disposal errors are ignored. Clearing the field is what lets the next StartTask pass its
        /// busy check.
        /// </summary>
        private void SocketDispose()
        {
            try
            {
                socket.Dispose();
            }
            catch (Exception e)
            {
                // ignored
            }
            socket = null;
        }

        private void HandleClose(UInt16 code, string reason)
        {
            HandleEventSync(new CloseEventArgs(code, reason));
        }

        private void HandleError(Exception exception)
        {
        }

        private void HandleEventSync(EventArgs eventArgs)
        {
            lock (eventQueueLock)
            {
                eventQueue.Enqueue(eventArgs);
            }
        }

        /// <summary>
        /// Empties the event queue, dropping each queued event without acting on it.
        /// </summary>
        internal void Update()
        {
            while (eventQueue.Count > 0)
            {
                lock (eventQueueLock)
                {
                    eventQueue.Dequeue();
                }
            }
        }

        [Conditional("UNITY_WEB_SOCKET_LOG")]
        private static void Log(string msg)
        {
        }

        /// <summary>
        /// Has to be set before Start, because a successful connect signals this field.
        /// </summary>
        public void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }
    }
}
