/*
 * Queues outgoing messages and sends them from one background task to the most recently connected
 * client. SendBuffer pairs a message with an optional reply callback, a timeout and the time it
 * was made. Before sending, the task registers every buffer that has a callback with
 * PackageMonitor, so that replies and timeouts can find it. pushTask is called from other threads
 * and only takes effect once the task has passed the shared countdown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class SendBuffer
{
    public SocketMessage message;
    public Action<Dictionary<string, String>> response;
    public string getRequestId() { return message.getMessageId(); }
    public long timeout = DEFAULT_TIMEOUT;
    /// <summary>
    /// Stamped in Unix-epoch milliseconds when the buffer is made, so the time it spends in the
    /// queue counts toward the timeout.
    /// </summary>
    public long sendTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    private static long DEFAULT_TIMEOUT = 10000;
}

internal class SendThread
{
    private ConnectHelper connectHelper;
    private CountdownEvent countdownEvent;
    private Queue<SendBuffer> sendQueue = new Queue<SendBuffer>();
    private bool mRunning = true;
    private bool isSendTaskRunning;
    private PackageMonitor packageMonitor;

    public SendThread(ConnectHelper connectHelper, PackageMonitor packageMonitor)    {
        this.connectHelper = connectHelper;
        this.packageMonitor = packageMonitor;
    }

    public void StartTask()    {
        Task.Run(ConnectTask);
    }

    async Task ConnectTask()    {
        countdownEvent.Wait();

        // pushTask queues nothing until this is set, so buffers pushed before the countdown is
        // signalled are dropped.
        isSendTaskRunning = true;
        do
        {
            // Sends to the connected client, the newest one; a buffer that waits for a reply is
            // registered before it is sent.
            if (sendQueue.Count > 0)
            {
                // Only this loop dequeues, so a count seen above zero still holds a buffer here.
                SendBuffer task = getNextTask();
                if (task.response != null)
                {
                    // If the buffer were registered after sending, a fast reply could reach
                    // preReceive first and be taken for a request.
                    packageMonitor.preSend(task);
                }
                try
                {
                    connectHelper.sendFrame(connectHelper.socketClienCon, task.message.toByteData());
                }
                catch (Exception e)
                {
                    // A buffer whose send failed stays registered, so PackageMonitor's scan later
                    // gives its callback the timeout result.
                    HandleError(e);
                }
            }
            else
            {
                // Polls every 10 ms while the queue is empty.
                Thread.Sleep(10);
            }
        } while (mRunning);
    }

    private void HandleError(Exception exception)    {
        Console.WriteLine("SendThread 发送消息失败:" + exception.Message);
    }

    private SendBuffer getNextTask()    {
        lock (sendQueue)
        {
            return sendQueue.Dequeue();
        }
    }

    internal void setCountdown(CountdownEvent countdownEvent)    {
        this.countdownEvent = countdownEvent;
    }

    internal void pushTask(SendBuffer task)    {
        if (isSendTaskRunning)
        {
            // Callers push from their own threads while the send task dequeues.
            lock (sendQueue)
            {
                this.sendQueue.Enqueue(task);
            }
        }
    }
}
