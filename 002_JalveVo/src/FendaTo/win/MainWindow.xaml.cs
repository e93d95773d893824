/*
 * The constructor does all the start-up in this order: it reads the positional arguments, sets the
 * static liveType from the url, starts both socket managers with the urls from Settings, builds
 * the watchdog and the proxy, and only then points the WebView2 at the live page. Messages from
 * the proxy come back through the callback and are added to the bound list. The listener methods
 * CallbackMethod1, Loign and cpmu all go through the Dispatcher, because the WebView2 can only be
 * used on the window's thread.
 */
using FendaTo.Spider.entity;
using FendaTo.Spider.netHub;
using JalveVo.win;
using JalveVo.win.Model;
using JalveVo.win.Properties;
using JalveVo.win.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace FendaTo.win
{
    /// <summary>
    /// 爬虫的主窗口：读工作室传来的命令行，连上控制服务器和通知服务，开代理，
    /// 在 WebView2 里打开直播页，并显示收到的弹幕。
    /// </summary>
    public partial class MainWindow : Window, ProxyController.IProxyControllerCallback
    {
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 直播平台，由直播地址得出
        /// </summary>
        public static Live liveType = Live.init;

        private MainViewModel mainViewModel = new MainViewModel();

        private WatchDogThread watchDogThread;

        private ProxyController proxyController;

        private string liveUrl;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = mainViewModel;

            // 工作室(ExeUtil.startExeJob2 / startExeJobTikTok2)传参的顺序：
            // 工作室id、直播地址、token、代理地址或"-1"、测试标志、unionid
            string[] args = Environment.GetCommandLineArgs();
            // The window needs six arguments after the exe path in args[0]. With fewer, indexing
            // throws before any connection starts.
            string studioId = args[1];
            liveUrl = args[2];
            string token = args[3];
            // Passed to StartProxy unchanged, including the value "-1".
            string proxyUrl = args[4];
            // The test flag and the unionid are only logged.
            logger.Info($"studio:{studioId} live:{liveUrl} proxy:{proxyUrl} test:{args[5]} unionid:{args[6]}");

            liveType = RegexUtils.DetectWebsite(liveUrl);

            string version = typeof(MainWindow).Assembly.GetName().Version.ToString();
            ConnectManager.Instance.StartInit(Settings.Default.SocketUrl, studioId, token, version);
            ConnectManagerNofity.Instance.StartInit(Settings.Default.NotifyUrl);

            watchDogThread = new WatchDogThread(mainViewModel);
            proxyController = new ProxyController(watchDogThread);
            // InvokeAsync puts the add on the window's thread, which owns the bound collection,
            // without making the proxy wait.
            proxyController.setCallBack(messageInfo => Dispatcher.InvokeAsync(() => mainViewModel.ListBoxItemCollection.Add(messageInfo)));
            proxyController.setListener(this);
            // The callback and the listener are both set before the proxy starts.
            proxyController.StartProxy(proxyUrl);

            // The page loads last, after the proxy is running.
            webView.Source = new Uri(liveUrl);
        }

        protected override void OnClosed(EventArgs e)
        {
            proxyController.Stop();
            proxyController.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// 在直播页发一条弹幕(美团)
        /// </summary>
        public void CallbackMethod1(string message)
        {
            Dispatcher.InvokeAsync(() => DevToolsContext.sendcommentsMT(message, webView.CoreWebView2));
        }

        /// <summary>
        /// 登录请求完成：已登录就回到直播页
        /// </summary>
        public void Loign(int value)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                // For Live.meituan the login state is read from the current url. Every other
                // platform is checked asynchronously through the page's CoreWebView2.
                bool login = liveType == Live.meituan
                    ? DevToolsContext.HandleLoginMeituan(webView.Source)
                    : await DevToolsContext.HandleLoginALibabaAsync(webView.CoreWebView2);
                if (login)
                {
                    // On success the view returns to the live url taken from the arguments.
                    webView.CoreWebView2.Navigate(liveUrl);
                }
            });
        }

        /// <summary>
        /// 直播消息订阅开始：关掉产品目录
        /// </summary>
        public void cpmu()
        {
            Dispatcher.InvokeAsync(() => DevToolsContext.HandleChanPinMuLu(webView.CoreWebView2));
        }

        /// <summary>
        /// 美团直播消息里的 c 对象(ProxyController.DecodeMessage4metiuan 读 imMsgDTO.batchComments)
        /// </summary>
        public class RootObject
        {
            public ImMsgDTO imMsgDTO;
        }

        public class ImMsgDTO
        {
            public List<BatchComment> batchComments;
        }

        public class BatchComment
        {
            public string content;
            public ImUserDTO imUserDTO;
        }

        public class ImUserDTO
        {
            public string userName;
            public string userType;
        }
    }
}
