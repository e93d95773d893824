/*
 * Holds the one ClientWebSocket of the main link and opens it on a pool thread. Start marks the
 * helper running and launches StartTask. StartTask connects to ConnectManager.Instance.Address and
 * retries after a delay on failure. On success it signals the shared CountdownEvent and sets
 * ConnectManager's state to Open. The receive and heartbeat tasks wait on that event and then use
 * the public socket field, so setCountdown has to come before Start. destoryThread stops further
 * retries and closes the socket.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    public class ConnectHelper
    {

        private const string rootName = "[ConnectHelper]";
        public string[] SubProtocols { get; private set; }
        /// <summary>
        /// HandleEventSync appends close events here under eventQueueLock.
        /// </summary>
        private readonly Queue<EventArgs> eventQueue = new Queue<EventArgs>();
        private readonly object eventQueueLock = new object();

        private Logger logger = LogManager.GetCurrentClassLogger();

        private static ConnectHelper _instance;

        /// <summary>
        /// Public so the receive and send tasks can read it. Null means no connection is open or
        /// being opened, and StartTask refuses to begin while it is set.
        /// </summary>
        public ClientWebSocket socket;
        /// <summary>
        /// Set by Start and cleared by destoryThread; a failed connect is tried again only while it
        /// is set.
        /// </summary>
        private bool isStart = true;
        private CountdownEvent countdownEvent;
        /// <summary>
        /// Seconds, turned into the delay between connect attempts by TimeSpan.FromSeconds.
        /// </summary>
        private float perFrameTime = 5;

        public static ConnectHelper Instance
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
                _instance = new ConnectHelper();
            }
        }

        public void Start()
        {
            isStart = true;
            // Returns at once. The connect outcome is seen only through countdownEvent and
            // ConnectManager.state.
            Task.Run(StartTask);
        }

        private async void StartTask()
        {
            // A socket that is still set means an earlier attempt or connection exists, so this
            // attempt is dropped.
            if (socket != null)
            {
                HandleError(new Exception("Socket is busy."));
                return;
            }

            socket = new ClientWebSocket();

            // Null or empty entries are skipped, so only real names are offered to the server.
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
                // Building the Uri sits inside the try, so a malformed address takes the same
                // retry path as a refused connect.
                var uri = new Uri(ConnectManager.Instance.Address);

                await socket.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                logger.Error("ConnectHelper Socket 连接失败:{e}", e.Message);
                SocketDispose();
                // Waits perFrameTime seconds (5) before retrying, and retries without limit while
                // the address cannot be reached, until destoryThread.
                Thread.Sleep(TimeSpan.FromSeconds(perFrameTime));
                if (isStart)
                {
                    // Not awaited: each failed attempt starts a new async chain on this thread
                    // after the blocking sleep.
                    StartTask();
                }
                return;
            }

            logger.Error("ConnectHelper SendThread start");
            HandleOpen();
            // Releases the tasks waiting on the event. The event starts at 1, so this one Signal
            // sets it, and a second Signal on the same event would throw.
            countdownEvent.Signal();
            // Set after the Signal, so a task released by it can still read Closed for a moment.
            // The receive loop keeps polling until this is Open.
            ConnectManager.Instance.state = WebSocketState.Open;

        }

        public void WriteToConsole(string message, ConsoleColor consoleColor)
        {
            var previousForegroundColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(message);
            Console.ForegroundColor = previousForegroundColor;
        }

        private void HandleOpen()
        {

        }

        /// <summary>
        /// Dispose errors are swallowed so the field is always cleared, which lets the next
        /// StartTask pass its busy check.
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
            // Wraps the code and reason in CloseEventArgs and queues them under the lock.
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

        [Conditional("UNITY_WEB_SOCKET_LOG")]
        private static void Log(string msg)
        {
        }

        /// <summary>
        /// Must run before Start, since a successful connect calls Signal on this field.
        /// </summary>
        public void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }

        /// <summary>
        /// isStart is cleared first, so a connect that fails after this point does not try again.
        /// </summary>
        public void destoryThread()
        {
            isStart = false;
            closeClientSocket();
        }

        private void closeClientSocket()
        {
            if (socket != null)
            {
                try
                {
                    // The close is not awaited; the old socket is disposed once it ends. The field is
                    // set to null at once, so a receive already in progress may still hold the old
                    // socket.
                    ClientWebSocket closing = socket;
                    socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ContinueWith(t => closing.Dispose());
                }
                catch (IOException e)
                {

                }
                socket = null;
            }

        }
    }
}
