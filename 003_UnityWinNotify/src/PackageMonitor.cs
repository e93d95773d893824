/*
 * Tracks sent messages that wait for a reply. The send task adds a buffer before sending it, and
 * preReceive removes the buffer whose request id matches an incoming message. A background scan
 * removes buffers older than their timeout and calls their callback with a dictionary that holds
 * only the key "timeout". Whichever removes a buffer first delivers its result, so a callback gets
 * the reply or the timeout, never both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal class PackageMonitor
{
    private const string rootName = "[PackageMonitor]";
    private static PackageMonitor _instance;
    public static int SCAN_INTERVAL_TIME = 10000;
    /// <summary>
    /// Set once, when the type starts up, from the interval: 2 × 10000 = 20000 ms. Changing
    /// SCAN_INTERVAL_TIME later leaves this value as it is.
    /// </summary>
    public static int SCAN_BEGIN_DELAY = SCAN_INTERVAL_TIME * 2;
    HashSet<SendBuffer> hashSet = new HashSet<SendBuffer>();

    public static PackageMonitor Instance    {
        get {
            if (_instance == null)
                CreateInstance();
            return _instance;
        }
    }

    public static void CreateInstance()    {
        _instance = new PackageMonitor();
    }

    /// <summary>
    /// The send thread adds, the receive tasks and the scan remove: each use of the set holds its lock.
    /// </summary>
    internal void preSend(SendBuffer buffer)    {
        lock (hashSet)
        {
            hashSet.Add(buffer);
        }
    }

    internal void StartTask()    {
        Task.Run(ConnectTask);
    }

    async Task ConnectTask()    {
        bool isClosed = false;
        while (!isClosed)
        {
            // Each pass waits 20000 ms by default. With the default 10000 ms timeout, an
            // unanswered message gets its timeout callback about 10 to 30 seconds after its
            // SendBuffer was made, depending on where the scans fall.
            await Task.Delay(SCAN_BEGIN_DELAY);
            List<SendBuffer> list;
            lock (hashSet)
            {
                // Scans a copy, so the lock is not held during the loop and replies can still be
                // removed meanwhile.
                list = hashSet.ToList();
            }
            foreach (SendBuffer buffer in list)
            {
                var time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long msinterval = (long)time.TotalMilliseconds;
                if (msinterval - buffer.sendTime > buffer.timeout)
                {
                    lock (hashSet)
                    {
                        // A reply that came since the copy has taken it already.
                        if (!hashSet.Remove(buffer))
                        {
                            continue;
                        }
                    }
                    var dict = new Dictionary<string, string>();
                    dict.Add("timeout", "");
                    // Called outside the lock, so other threads can use the set while the callback
                    // runs.
                    buffer.response(dict);
                }
            }
        }
    }

    internal SendBuffer preReceive(SocketMessage mes)    {
        lock (hashSet)
        {
            foreach (SendBuffer buffer in hashSet)
            {
                if (mes.getMessageId() == buffer.getRequestId())
                {
                    // Returning right after Remove keeps the loop from advancing its enumerator
                    // over a changed set, which would throw.
                    hashSet.Remove(buffer);
                    return buffer;
                }
            }
        }
        // With no match, handleMessage treats the message as a request.
        return null;
    }
}
