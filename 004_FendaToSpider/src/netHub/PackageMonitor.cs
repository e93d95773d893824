/*
 * Tracks buffers waiting for a reply on the main link in a HashSet guarded by a lock. preSend adds
 * a buffer. preReceive removes and returns the one whose request id matches an incoming message,
 * while preReceiveAction returns the first whose action matches and leaves it in the set. A scan
 * loop started by StartTask wakes every SCAN_INTERVAL_TIME ms. For each buffer older than its own
 * timeout, it removes the buffer and calls its callback with a "timeout" map.
 */
using FendaTo.Spider.netHub;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class PackageMonitor
    {

        private static PackageMonitor _instance;
        /// <summary>
        /// 10000 ms, so SCAN_BEGIN_DELAY is 20000 ms; the scan loop below waits SCAN_INTERVAL_TIME
        /// between passes.
        /// </summary>
        public static int SCAN_INTERVAL_TIME = 10000;
        /// <summary>
        /// Computed once from SCAN_INTERVAL_TIME during static initialisation. Changing the
        /// interval later does not change it.
        /// </summary>
        public static int SCAN_BEGIN_DELAY = SCAN_INTERVAL_TIME * 2;
        private const string rootName = "[PackageMonitor]";

        public static PackageMonitor Instance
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
                _instance = new PackageMonitor();
            }
        }
        /// <summary>
        /// Also serves as the lock object for every access below.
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

        /// <summary>
        /// Returns at the first await of the scan. A second call would start a second scan loop
        /// over the same set.
        /// </summary>
        internal void StartTask()
        {
            ConnectTaskUni();
        }

        private async void ConnectTaskUni()
        {
            bool isClosed = false;
            while (!isClosed)
            {
                // Iterates a copy so that entries can be removed during the loop; the loop has no
                // exit.
                await Task.Delay(SCAN_INTERVAL_TIME);
                List<SendBuffer> list;
                lock (hashSet)
                {
                    list = new List<SendBuffer>(hashSet);
                }
                foreach (SendBuffer sendBuffer in list)
                {
                    // Milliseconds since the Unix epoch, so sendTime must use the same unit. For
                    // example, a buffer sent at 1000 with timeout 5000 expires once now passes
                    // 6000, and the 10-second scan can report it up to one interval late.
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
                        // The callback runs after the lock is released, so a slow callback does
                        // not hold up the send and receive sides.
                        Dictionary<string, string> map = new Dictionary<string, string>();
                        map.Add("timeout", "");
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
                        // Returns straight after Remove, so the foreach never moves on over a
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
                    // The first match in set order wins, so with several pending buffers of one
                    // action, which one is returned is not defined. The buffer is left in the set.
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
