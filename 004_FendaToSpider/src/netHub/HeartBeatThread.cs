/*
 * Keeps the main link alive and detects its loss. After the connect event is set, SendTask sends a
 * heartbeat every 5 seconds through ConnectManager. It then checks how long it has been since
 * updateTime last ran, which ReceiveThread calls on each user.ping reply. A gap over 10 seconds
 * ends the loop with a marker string, and the continuation set up in StartTask then calls reLogin
 * on the manager.
 */
using FendaTo.Spider.netHub;
using Newtonsoft.Json.Linq;
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class HeartBeatThread
    {
        private CountdownEvent countdownEvent;
        private const string rootName = "[HeartBeatThread]";

        private static HeartBeatThread _instance;

        public ConnectManager connectManager;

        /// <summary>
        /// Time of the last ping reply. It is reset when SendTask starts, so the first check
        /// measures from the connect.
        /// </summary>
        private DateTime curTime = DateTime.Now;

        /// <summary>
        /// Cleared by destroyThread, or by the loop itself on a timeout.
        /// </summary>
        private bool isStart = true;

        public HeartBeatThread(ConnectManager connectManager)
        {
            this.connectManager = connectManager;
        }

        public void updateTime()
        {
            this.curTime = DateTime.Now;
        }

        public void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }

        public void StartTask()
        {
            Task<string> result = Task.Run(() => { return this.SendTask(); });

            // Also runs after destroyThread ends the loop, but then the result is empty and no
            // reLogin happens.
            result.GetAwaiter().OnCompleted(() =>
            {
                Console.WriteLine("HeartBeatThread 失败" + result.Result);

                if (result.Result == "心跳中断")
                {
                    connectManager.reLogin();
                }
            });
        }

        public string SendTask()
        {
            String result = "";
            // Blocks until ConnectHelper signals the connect.
            countdownEvent.Wait();
            updateTime();
            Console.WriteLine("HeartBeatThread start");
            while (isStart)
            {
                //发送心跳包
                SocketMessage heartBeat = SocketMessage.getHeartBeat();
                // Goes through the singleton rather than the connectManager field. Both refer to
                // the same object when the manager came from Instance.
                ConnectManager.Instance.sendHeartBeat(heartBeat);

                // Checked right after each send with 5-second sleeps between. For example, with
                // the last reply at t=0, the checks at t=5 and t=10 pass, since 10 is not over 10,
                // and the check at t=15 fails.
                if ((DateTime.Now - curTime).TotalSeconds > 10)
                {
                    this.isStart = false;
                    Console.WriteLine("HeartBeatThread 失败");
                    result = "心跳中断";
                }
                else
                {
                    Thread.Sleep(5 * 1000);
                }
            }

            return result;
        }

        public void destroyThread()
        {
            this.isStart = false;
        }



    }


}
