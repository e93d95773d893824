/*
 * A background loop takes queued SendBuffers in FIFO order and writes them to the
 * ConnectHelperNofity socket, sending only while ConnectManagerNofity reports the state Open.
 * pushTask enqueues under the queue's lock from any thread. setCountdown must supply the event
 * before StartTask, because the loop waits for it first. Unlike SendThread, sends here take no
 * lock, each message carries the whole ActionEntity, and failures go to the NLog logger.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    internal class SendThreadNofity
    {
        private bool mRunning = true;

        private Queue<SendBuffer> sendQueue = new Queue<SendBuffer>();
        private Logger logger = LogManager.GetCurrentClassLogger();
        private ConnectHelperNofity connectHelper;
        private CountdownEvent countdownEvent;
        private bool isSendTaskRunning;
        private PackageMonitorNofity packageMonitor;

        public SendThreadNofity(ConnectHelperNofity connectHelper, PackageMonitorNofity packageMonitor)
        {
            this.connectHelper = connectHelper;
            this.packageMonitor = packageMonitor;
        }
        public void StartTask()
        {
            Task.Run(StartUniTask);
        }

        private async void StartUniTask()
        {
            countdownEvent.Wait();
            isSendTaskRunning = true;
            while (isSendTaskRunning)
            {
                SendBuffer task = null;
                // Buffers wait in the queue until the state is Open, keeping their order.
                if (sendQueue.Count > 0 && ConnectManagerNofity.Instance.state == WebSocketState.Open)
                {
                    lock (sendQueue)
                    {
                        task = sendQueue.Dequeue();
                    }
                    if (task != null)
                    {
                        if (task.response != null)
                        {
                            // Buffers with a reply callback go to packageMonitor before the send;
                            // one with null data is then dropped unsent.
                            packageMonitor.preSend(task);
                        }
                        if (task.message.action.data != null)
                        {
                            // toByteDataNofity serializes action, id and data together; a failed
                            // send is logged and the loop goes on.
                            try
                            {
                                await connectHelper.socket.SendAsync(new ArraySegment<byte>(task.message.toByteDataNofity()), task.message.type, true, CancellationToken.None);
                            }
                            catch (Exception e)
                            {
                                logger.Error("SendThreadNofity 发送消息失败:{e}", e.Message);
                            }
                        }
                    }
                }
            }
        }

        private void HandleError(Exception exception)
        {
        }

        private SendBuffer getNextTask()
        {
            return sendQueue.Dequeue();
        }

        internal void pushTask(SendBuffer task)
        {
            // The lock guards the queue against the send loop's Dequeue on another thread.
            lock (sendQueue)
            {
                sendQueue.Enqueue(task);
            }
        }

        /// <summary>
        /// Call before StartTask; the loop blocks on this event before its first pass.
        /// </summary>
        internal void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }
    }
}
