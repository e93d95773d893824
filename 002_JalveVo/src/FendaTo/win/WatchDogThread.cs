/*
 * The constructor starts WatchTask on the thread pool, and the loop never ends. Every 5 s it
 * compares the current time with curTime, which the proxy refreshes through UpdateCurTime, and
 * pushes true or false to the view model. handlerException pushes a text status instead, and the
 * next pass of the loop overwrites it within 5 s.
 */
using JalveVo.win.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.win
{
    /// <summary>
    /// 看门狗：记下直播数据最后一次到达的时间，每 5 秒把 Alive/Dead 报给界面；
    /// 超过 TIMEOUT_SECONDS 没有数据就是 Dead。
    /// </summary>
    public class WatchDogThread
    {
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read at every check. For example, with 30, data last seen 31 s ago reports false.
        /// </summary>
        public static int TIMEOUT_SECONDS = 30;

        private MainViewModel mainViewModel;

        /// <summary>
        /// Set at construction, so the first 30 s count as alive before any data arrives.
        /// </summary>
        private DateTime curTime = DateTime.Now;

        public WatchDogThread(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
            Task.Run(() => this.WatchTask());
        }

        /// <summary>
        /// 每收到一帧或一个响应的直播数据时调用
        /// </summary>
        public void UpdateCurTime()
        {
            this.curTime = DateTime.Now;
        }

        /// <summary>
        /// 代理的处理方法抛出了异常
        /// </summary>
        public void handlerException()
        {
            logger.Error("处理直播数据出错");
            mainViewModel.UpdateHeartbeatStatus($"Exception - {DateTime.Now:HH:mm:ss}");
        }

        private void WatchTask()
        {
            while (true)
            {
                // A stall can take up to TIMEOUT_SECONDS plus one 5 s sleep to show.
                mainViewModel.UpdateHeartbeatStatus((DateTime.Now - curTime).TotalSeconds <= TIMEOUT_SECONDS);
                Thread.Sleep(5 * 1000);
            }
        }
    }
}
