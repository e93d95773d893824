/*
 * A background loop takes queued SendBuffers in FIFO order and writes them to the ConnectHelper
 * socket, sending only while ConnectManager reports the state Open. Heartbeats skip the queue, and
 * both paths share one semaphore slot so only one SendAsync runs at a time. Callers enqueue
 * through pushTask from any thread. setCountdown must supply the event before StartTask, and the
 * loop waits for it. The loop runs until destoryThread clears its flag and empties the queue. A
 * failed send is printed in red and does not stop the loop.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    internal class SendThread
    {
        private bool mRunning = true;

        private Queue<SendBuffer> sendQueue = new Queue<SendBuffer>();
        private Logger logger = LogManager.GetCurrentClassLogger();
        private ConnectHelper connectHelper;
        private CountdownEvent countdownEvent;
        private bool isSendTaskRunning;
        private PackageMonitor packageMonitor;
        // The socket takes one send at a time, so the send task and the heartbeat take turns.
        private SemaphoreSlim sendLock = new SemaphoreSlim(1);

        public SendThread(ConnectHelper connectHelper, PackageMonitor packageMonitor)
        {
            this.connectHelper = connectHelper;
            this.packageMonitor = packageMonitor;
        }
        /// <summary>
        /// Returns at once; the loop runs on a thread-pool thread and blocks there until the
        /// countdown event is signalled.
        /// </summary>
        public void StartTask()
        {
            Task.Run(StartUniTask);
        }

        private async void StartUniTask()
        {
            // setCountdown must have supplied the event before this runs; nothing is sent until
            // its count reaches zero.
            countdownEvent.Wait();
            isSendTaskRunning = true;
            while (isSendTaskRunning)
            {
                SendBuffer task = null;
                // Buffers pushed while the socket is not open stay queued in order and go out once
                // the state is Open again.
                if (sendQueue.Count > 0 && ConnectManager.Instance.state == WebSocketState.Open)
                {
                    lock (sendQueue)
                    {
                        task = sendQueue.Dequeue();
                    }
                    if (task != null)
                    {
                        if (task.response != null)
                        {
                            // Only buffers with a reply callback go to packageMonitor, and they go
                            // before the send.
                            packageMonitor.preSend(task);
                        }
                        // A buffer whose data is null is dequeued and dropped without a send, even
                        // if packageMonitor has already received it.
                        if (task.message.action.data != null)
                        {
                            await sendLock.WaitAsync();
                            try
                            {
                                // toByteData encodes only action.data, not the action name or id,
                                // and endOfMessage is true, so each buffer goes out as one whole
                                // message of message.type.
                                await connectHelper.socket.SendAsync(new ArraySegment<byte>(task.message.toByteData()), task.message.type, true, CancellationToken.None);
                            }
                            catch (Exception ex)
                            {
                                // The failed buffer is not requeued; the loop moves on to the next
                                // one.
                                WriteToConsole("SendThread 发送消息失败", ConsoleColor.Red);
                            }
                            finally
                            {
                                sendLock.Release();
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the previous foreground colour so only this line is coloured.
        /// </summary>
        public void WriteToConsole(string message, ConsoleColor consoleColor)
        {
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(message);
            Console.ForegroundColor = oldColor;
        }

        public void destoryThread()
        {
            // The loop sees the cleared flag on its next pass and ends; queued buffers not yet
            // sent are discarded.
            isSendTaskRunning = false;
            lock (sendQueue)
            {
                sendQueue.Clear();
            }
        }

        private void HandleError(Exception exception)
        {
        }

        private SendBuffer getNextTask()
        {
            return sendQueue.Dequeue();
        }

        /// <summary>
        /// Sends a heartbeat directly instead of queueing it, so it waits only for a send in
        /// progress, not behind queued traffic; nothing is sent unless the socket is open.
        /// </summary>
        public async void handlerHeartBeat(SendBuffer? buffer)
        {
            if (ConnectManager.Instance.state == WebSocketState.Open)
            {
                if (buffer == null)
                {
                    return;
                }

                if (buffer.message.action.data == null)
                {
                    return;
                }

                await sendLock.WaitAsync();
                try
                {
                    // Awaited, so a failed send is reported here; the heartbeat's thread does not
                    // wait for it.
                    await connectHelper.socket.SendAsync(new ArraySegment<byte>(buffer.message.toByteData()), buffer.message.type, true, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    WriteToConsole("SendThread 发送消息失败", ConsoleColor.Red);
                }
                finally
                {
                    sendLock.Release();
                }

            }
        }

        /// <summary>
        /// Callers push from their own threads while the send task dequeues, so the queue is used
        /// under its lock.
        /// </summary>
        internal void pushTask(SendBuffer task)
        {
            lock (sendQueue)
            {
                sendQueue.Enqueue(task);
            }
        }

        /// <summary>
        /// Must be called before StartTask, since the send loop waits on this event first.
        /// </summary>
        internal void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }
    }
}
