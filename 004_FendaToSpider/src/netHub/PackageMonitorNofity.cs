/*
 * Keeps the pending-reply set for the notify link, mirroring the main monitor. Buffers enter
 * through preSend. They leave through preReceive, which matches on request id, or through the
 * timed scan, which calls each expired buffer's callback with a "timeout" entry. preReceiveAction
 * finds a buffer by action without removing it. All access to the set goes through a lock on the
 * set itself.
 */
using FendaTo.Spider.netHub;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class PackageMonitorNofity
    {

        private static PackageMonitorNofity _instance;
        /// <summary>
        /// 10000 ms and 20000 ms; the scan loop here waits SCAN_INTERVAL_TIME between passes.
        /// </summary>
        public static int SCAN_INTERVAL_TIME = 10000;
        /// <summary>
        /// Fixed at static initialisation as twice the interval, 20000 ms.
        /// </summary>
        public static int SCAN_BEGIN_DELAY = SCAN_INTERVAL_TIME * 2;
        private const string rootName = "[PackageMonitor]";

        public static PackageMonitorNofity Instance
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
                _instance = new PackageMonitorNofity();
            }
        }
        /// <summary>
        /// Shared by the send, receive and scan sides, and also used as the lock.
        /// </summary>
        HashSet<SendBuffer> hashSet = new HashSet<SendBuffer>();

        /// <summary>
        /// The send task adds, the receive task and the scan read and remove: each use of the set
        /// holds its lock.
        /// </summary>
        internal void preSend(SendBuffer buffer)
        {
            lock (hashSet)
            {
                this.hashSet.Add(buffer);
            }
        }

        internal void StartTask()
        {
            // Fire-and-forget: returns at the first await inside ConnectTaskUni.
            ConnectTaskUni();
        }

        private async void ConnectTaskUni()
        {
            bool isClosed = false;
            while (!isClosed)
            {
                // Iterates a copy so that timed-out entries can be removed; the loop has no exit.
                await Task.Delay(SCAN_INTERVAL_TIME);
                List<SendBuffer> list;
                lock (hashSet)
                {
                    list = new List<SendBuffer>(hashSet);
                }
                foreach (SendBuffer sendBuffer in list)
                {
                    // Unix time in milliseconds. For example, with sendTime 2000 and timeout 3000
                    // the buffer expires once now passes 5000. Because the scan runs every 10 s, a
                    // timeout can fire up to one interval late.
                    long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                    if (now - sendBuffer.sendTime > sendBuffer.timeout)
                    {
                        lock (hashSet)
                        {
                            // A reply that came since the copy has taken it already.
                            if (!hashSet.Remove(sendBuffer))
                            {
                                continue;
                            }
                        }
                        Dictionary<string, string> map = new Dictionary<string, string>();
                        map.Add("timeout", "");
                        // Called with the lock released, so the callback's run time does not block
                        // preSend or preReceive.
                        sendBuffer.response.Invoke(map);
                    }
                }
            }
        }

        public SendBuffer preReceive(SocketMessage.ActionEntity mes)
        {
            lock (hashSet)
            {
                foreach (SendBuffer sendBuffer in hashSet)
                {
                    if (mes.id == sendBuffer.getRequestId())
                    {
                        // Returns at once after Remove, so the foreach never advances over a
                        // changed set.
                        hashSet.Remove(sendBuffer);
                        return sendBuffer;
                    }
                }
            }
            return null;
        }

        public SendBuffer preReceiveAction(string mestype)
        {
            lock (hashSet)
            {
                foreach (SendBuffer sendBuffer in hashSet)
                {
                    // Returns the first buffer whose action equals mestype and keeps it in the
                    // set. Among several matches, the order follows HashSet enumeration.
                    if (mestype == sendBuffer.getAction())
                    {
                        return sendBuffer;
                    }
                }
            }
            return null;
        }

    }
}
