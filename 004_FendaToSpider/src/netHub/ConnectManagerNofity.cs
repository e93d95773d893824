/*
 * Sets up the notify socket link, a reduced copy of the main manager with no heartbeat, room id or
 * re-login. StartInit stores the address and builds send and receive tasks around the
 * ConnectHelperNofity and PackageMonitorNofity singletons. It gives them one CountdownEvent of
 * count 1, then starts the connect, both tasks and the monitor scan. The send overloads wrap a
 * SocketMessage in a SendBuffer and queue it on the notify send task.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;

namespace FendaTo.Spider.netHub
{
    public class ConnectManagerNofity
    {

        private PackageMonitorNofity packageMonitor;
        private SendThreadNofity sendThread;
        private ReceiveThreadNofity receiveThread;

        private CountdownEvent countdownEvent;

        private static ConnectManagerNofity _instance;

        private ConnectHelperNofity connectHelper;

        /// <summary>
        /// Read by ConnectHelperNofity on every connect attempt, retries included.
        /// </summary>
        public string Address;

        public static ConnectManagerNofity Instance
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
                _instance = new ConnectManagerNofity();
            }
        }

        public void StartInit(string socketUrl)
        {
            Address = socketUrl;
            // Closed until ConnectHelperNofity signals an open socket.
            state = WebSocketState.Closed;

            packageMonitor = PackageMonitorNofity.Instance;
            connectHelper = ConnectHelperNofity.Instance;
            sendThread = new SendThreadNofity(connectHelper, packageMonitor);
            receiveThread = new ReceiveThreadNofity(connectHelper, packageMonitor);

            // ConnectHelperNofity signals it once after connecting. ReceiveThreadNofity waits on
            // it before its first receive.
            countdownEvent = new CountdownEvent(1);
            connectHelper.setCountdown(countdownEvent);
            sendThread.setCountdown(countdownEvent);
            receiveThread.setCountdown(countdownEvent);

            // The connect runs on a pool thread. The tasks started next begin at once, and the
            // monitor scan starts its timed loop here.
            connectHelper.Start();
            sendThread.StartTask();
            receiveThread.StartTask();
            packageMonitor.StartTask();
        }

        /// <summary>
        /// If the tracked buffer outlives its timeout, PackageMonitorNofity's scan calls the
        /// callback with a "timeout" entry.
        /// </summary>
        public void send(SocketMessage msg, Action<Dictionary<string, string>> response)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg, response);

            sendThread.pushTask(buffer);
        }

        public void send(SocketMessage msg)
        {
            SendBuffer buffer = this.wrapJuanMessage(msg);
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
        /// ConnectHelperNofity sets it to Open. ReceiveThreadNofity reads it before each receive.
        /// </summary>
        public WebSocketState state = WebSocketState.Closed;
    }
}
