/*
 * Wires up and controls the main socket link. StartInit stores the address, room id, token and
 * version, then builds the send, receive and heartbeat tasks around the shared ConnectHelper and
 * PackageMonitor singletons. They share one CountdownEvent with count 1, which ConnectHelper
 * signals once connected. The send overloads wrap a SocketMessage in a SendBuffer, optionally with
 * a reply callback, and queue it on the send task. reLogin tears the tasks down with release and
 * rebuilds them with login; the heartbeat task calls it when ping replies stop.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;

namespace FendaTo.Spider.netHub
{
    public class ConnectManager
    {

        private PackageMonitor packageMonitor;
        private HeartBeatThread heartBeatThread;
        private SendThread sendThread;
        private ReceiveThread receiveThread;

        private CountdownEvent countdownEvent;

        private static ConnectManager _instance;

        private ConnectHelper connectHelper;

        /// <summary>
        /// Read by ConnectHelper each time it builds the connect URI, so it must be set before
        /// connectHelper.Start.
        /// </summary>
        public string Address;

        public string roomID;

        public string token;

        public string version;

        public static ConnectManager Instance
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
                _instance = new ConnectManager();
            }
        }

        public void StartInit(string socketUrl, string roomID, string token,string version)
        {
            this.roomID = roomID;
            this.token = token;
            this.version = version;
            Address = socketUrl;
            // Stays Closed until ConnectHelper's successful connect sets it to Open. The receive
            // loop reads it to decide when to call ReceiveAsync.
            state = WebSocketState.Closed;

            packageMonitor = PackageMonitor.Instance;
            connectHelper = ConnectHelper.Instance;

            heartBeatThread = new HeartBeatThread(this);
            sendThread = new SendThread(connectHelper, packageMonitor);
            receiveThread = new ReceiveThread(connectHelper, packageMonitor, heartBeatThread);

            // A fresh event for each start, handed to every task so it can wait for the connect.
            // Its count of 1 is used up by ConnectHelper's single Signal.
            countdownEvent = new CountdownEvent(1);
            connectHelper.setCountdown(countdownEvent);
            heartBeatThread.setCountdown(countdownEvent);
            sendThread.setCountdown(countdownEvent);
            receiveThread.setCountdown(countdownEvent);

            // The connect is started first, but the receive and heartbeat tasks begin at once and
            // block on the event until it is signalled.
            connectHelper.Start();
            sendThread.StartTask();
            receiveThread.StartTask();
            heartBeatThread.StartTask();
            // Only StartInit starts the package monitor. login reuses the singleton, whose scan
            // loop is already running.
            packageMonitor.StartTask();

        }

        /// <summary>
        /// release sets state to Closed first, so the Open check in login does not stop the
        /// rebuild.
        /// </summary>
        public void reLogin()
        {
            WriteToConsole("reLogin socket ", ConsoleColor.Red);
            release();
            login();
        }

        public  void login()
        {
            WriteToConsole("login socket ", ConsoleColor.Red);
            // Only an Open link makes login return early.
            if (state == WebSocketState.Open)
            {
                WriteToConsole("login is executing,return.....", ConsoleColor.Red);
                return;
            }
            packageMonitor = PackageMonitor.Instance;
            connectHelper = ConnectHelper.Instance;

            // New task objects are built on each login, each set with a new CountdownEvent. The
            // previous ones are stopped only through release.
            heartBeatThread = new HeartBeatThread(this);
            sendThread = new SendThread(connectHelper, packageMonitor);
            receiveThread = new ReceiveThread(connectHelper, packageMonitor, heartBeatThread);

            countdownEvent = new CountdownEvent(1);
            connectHelper.setCountdown(countdownEvent);
            heartBeatThread.setCountdown(countdownEvent);
            sendThread.setCountdown(countdownEvent);
            receiveThread.setCountdown(countdownEvent);

            connectHelper.Start();
            sendThread.StartTask();
            receiveThread.StartTask();
            heartBeatThread.StartTask();
        }

        public void destroy()
        {
            release();
        }

        /// <summary>
        /// Sets Closed before anything else, so the receive loop stops calling ReceiveAsync. It
        /// then flags each task to stop and closes the socket. The null checks cover a release
        /// before any start.
        /// </summary>
        private void release()
        {
            state = WebSocketState.Closed;
            if (connectHelper != null)
            {
                connectHelper.destoryThread();
            }
            if (sendThread != null)
            {
                sendThread.destoryThread();
            }
            if (receiveThread != null)
            {
                receiveThread.destoryThread();
            }
            if (heartBeatThread != null)
            {
                heartBeatThread.destroyThread();
            }
        }

        public void WriteToConsole(string message, ConsoleColor consoleColor)
        {
            var previousForegroundColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(message);
            Console.ForegroundColor = previousForegroundColor;
        }


        /// <summary>
        /// When a reply is matched, ReceiveThread calls the callback with a map holding "success"
        /// and possibly "uuid". PackageMonitor calls it with a "timeout" entry if the buffer is
        /// still tracked past its timeout.
        /// </summary>
        public void send(SocketMessage msg, Action<Dictionary<string, string>> response)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg, response);

            sendThread.pushTask(buffer);
        }

        /// <summary>
        /// Heartbeats go through handlerHeartBeat instead of the normal task queue.
        /// </summary>
        public void sendHeartBeat(SocketMessage msg)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg);
            sendThread.handlerHeartBeat(buffer);
        }

        public void send(SocketMessage msg)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg);
            sendThread.pushTask(buffer);
        }


        /// <summary>
        /// Same as send(msg), but sets isInterval on the buffer before queuing it.
        /// </summary>
        public void send(SocketMessage msg,bool isInterval)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg);
            buffer.isInterval = isInterval;
            sendThread.pushTask(buffer);
        }

        private SendBuffer wrapJuanMessage(SocketMessage msg, Action<Dictionary<string, string>> response)
        {
            return new SendBuffer()
            {
                message = msg,
                response = response,
            };
        }

        private SendBuffer wrapJuanMessage(SocketMessage msg)
        {
            return new SendBuffer()
            {
                message = msg
            };
        }


        /// <summary>
        /// Shared link state. StartInit, release and ConnectHelper write it; login and the receive
        /// loop read it.
        /// </summary>
        public WebSocketState state = WebSocketState.Closed;
    }
}
