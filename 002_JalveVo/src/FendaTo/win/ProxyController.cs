/*
 * Runs a local HTTPS-decrypting proxy on the loopback address, port 7111, and reads live-room
 * traffic that passes through it. It turns the chat, gift, like and entry events it recognises
 * into entity objects, sends them to ConnectManager.Instance, and passes chats to the callback set
 * through setCallBack. StartProxy wires the handlers and starts the server. OnResponse either
 * subscribes WebSocket sessions to WebSocket_DataReceived, which routes each frame by URL to a
 * per-source decoder, or reads polled JSON bodies and hands their items to similar decoders. The
 * decoders share curTime for throttling, lastClientMsgId for dedupe, sec_uid for spotting the
 * anchor, and userDataCache for enriching entries and chats; setCallBack and setListener must run
 * before traffic arrives.
 */
using JalveVo.win;
using JalveVo.win.Model;
using FendaTo.Spider.entity;
using FendaTo.Spider.netHub;
using FendaToWin.protos.douyin.entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows;
using System.Windows.Markup;
using TikTok;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Http.Responses;
using Titanium.Web.Proxy.Models;
using Titanium.Web.Proxy.StreamExtended.Network;
using Titanium.Web.Proxy.WebSockets;
using static FendaTo.win.protos.douyin.entity.MemberMessageEnt;
using static FendaTo.win.ProxyController;

namespace FendaTo.win
{
    public class ProxyController : IDisposable
    {
        /// <summary>
        /// NLog logger for this class; it is written only when proxyServer.Start throws in
        /// StartProxy.
        /// </summary>
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created and configured in the constructor, started in StartProxy, stopped in Stop and
        /// disposed in Dispose.
        /// </summary>
        private readonly ProxyServer proxyServer;
        /// <summary>
        /// Assigned only in StartProxy, so calling Stop before StartProxy dereferences null and
        /// throws.
        /// </summary>
        private ExplicitProxyEndPoint explicitEndPoint;

        /// <summary>
        /// Every decoder branch that recognises a source calls UpdateCurTime on it, and
        /// ExceptionFunc calls handlerException on it, so it is told both when data flows and when
        /// a handler throws.
        /// </summary>
        private WatchDogThread watchDogThread;

        /// <summary>
        /// ListenToConsole keeps polling the queue until this source is cancelled; Dispose disposes
        /// it.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new();

        /// <summary>
        /// Holds (colour, text) pairs queued by the private WriteToConsole overload and drained one
        /// at a time by ListenToConsole on a thread-pool task.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<ConsoleColor?, string>> consoleMessageQueue = new();

        /// <summary>
        /// Gates ExceptionFunc: while it is true, each user-event exception restamps curTime and
        /// calls watchDogThread.handlerException.
        /// </summary>
        private bool ishanlderException = true;

        /// <summary>
        /// Shared timestamp. ExceptionFunc restamps it, and the member-message branches in
        /// DecodeMessage4tiktok and DecodeMessage4douyin send an entry only when more than 10
        /// seconds have passed since it, then restamp it. Example: stamp at t=0, entries arrive at
        /// t=5 (dropped), t=11 (sent, stamp becomes 11) and t=15 (dropped).
        /// </summary>
        private DateTime curTime = DateTime.Now;

        /// <summary>
        /// Set from the "data/life/live/user/info" response. The "data/life/live/comment" handler
        /// compares each comment's user_id with it to flag the anchor; until it is set it is null,
        /// so Equals returns false and no comment is flagged.
        /// </summary>
        private string sec_uid;


        /// <summary>
        /// Set through setCallBack and invoked for chat messages with no null check, so it must be
        /// assigned before any chat traffic is decoded.
        /// </summary>
        Action<MessageInfo> proxyDelegateFun;

        /// <summary>
        /// Keyed by aliId. NewDecodeMessage4alibaba fills it from audience lists, and
        /// DecodeMessage4alibaba reads it to add country and level to entry and chat messages for
        /// users seen earlier.
        /// </summary>
        private UserDataCache userDataCache = new UserDataCache();

        /// <summary>
        /// Must be set through setListener before login or event-stream responses pass through
        /// OnResponse, because listener is called without a null check.
        /// </summary>
        private IProxyControllerCallback listener;



        /// <summary>
        /// 最近一次的微信消息的唯一标识
        /// </summary>
        string lastClientMsgId = "";

        /// <summary>
        /// Builds and configures the proxy server and starts the console-queue listener, but opens
        /// no port; listening begins only in StartProxy.
        /// </summary>
        public ProxyController(WatchDogThread watchDogThread)
        {
            this.watchDogThread = watchDogThread;

            DateTime curTime = DateTime.Now;

            // Start listening to console messages
            Task.Run(() => ListenToConsole());

            // One ProxyServer instance serves this controller for its whole lifetime; StartProxy
            // and Stop reuse it.
            proxyServer = new ProxyServer();

            // Creates the root certificate that signs the per-host certificates needed to decrypt
            // HTTPS; with true it is also persisted to a file, so later runs reuse it.
            proxyServer.CertificateManager.CreateRootCertificate(true);

            // Installs the root certificate in the machine's trusted store, which needs
            // administrator rights. Without it, clients reject the generated host certificates and
            // decrypted HTTPS sessions fail.
            proxyServer.CertificateManager.TrustRootCertificateAsAdmin(true);

            // Titanium reports proxy-side exceptions here; only messages containing "thrown in
            // user event", which come from this class's own handlers, affect the watchdog.
            proxyServer.ExceptionFunc = async exception =>
            {
                // Goes straight to the console, because a ConsoleColor argument binds to the
                // public synchronous overload rather than the queued one.
                WriteToConsole("pl123ExceptionFunc" + exception.Message, ConsoleColor.Red);
                if (exception.Message.Contains("thrown in user event"))
                {
                    // When allowed, the time of this exception is recorded in curTime and the
                    // watchdog is told, once per qualifying exception.
                    if (ishanlderException)
                    {
                        curTime = DateTime.Now;
                        watchDogThread.handlerException();

                    }
                    else if ((DateTime.Now - curTime).TotalSeconds > 10)
                    {
                        // Once more than 10 seconds have passed since curTime, reporting is
                        // allowed again.
                        ishanlderException = true;
                    }
                }
            };


            // Sockets wait at most 10 seconds in TIME_WAIT, and idle connections time out after 15
            // seconds.
            proxyServer.TcpTimeWaitSeconds = 10;
            proxyServer.ConnectionTimeOutSeconds = 15;
            // With socket reuse and the connection pool both off, each proxied request opens a
            // fresh upstream connection.
            proxyServer.ReuseSocket = false;
            proxyServer.EnableConnectionPool = false;
            // Lets the proxy forward through an upstream gateway proxy configured on the system,
            // if one is configured.
            proxyServer.ForwardToUpstreamGateway = true;
            // Generated host certificates are written to disk so they are reused instead of
            // regenerated on each run.
            proxyServer.CertificateManager.SaveFakeCertificates = true;

        }
        /// <summary>
        /// Token observed only by the ListenToConsole loop.
        /// </summary>
        private CancellationToken CancellationToken => cancellationTokenSource.Token;

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Disposes the token source, then the server; the proxy is not stopped first here, so
            // callers stop it through Stop when needed.
            cancellationTokenSource.Dispose();
            proxyServer.Dispose();
        }

        /// <summary>
        /// 设置与代理服务器的外部连接失败后的连接策略
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        async Task<IExternalProxy> OnCustomUpStreamProxyFailureFunc(SessionEventArgsBase arg)
        {
            // 返回一个新的外部代理
            return new ExternalProxy()
            {
                BypassLocalhost = false,
                HostName = "127.0.0.10",
                Port = 9191,
                Password = "fake2",
                UserName = "fake2",
                UseDefaultCredentials = false
            };
        }


        /// <summary>
        /// 启动代理服务器
        /// </summary>
        public void StartProxy(string vpn)
        {
            // Handlers are attached before the endpoint is added and the server started, so no
            // session can pass through unobserved.
            proxyServer.BeforeRequest += OnRequest;
            proxyServer.BeforeResponse += OnResponse;
            // OnAfterResponse has an empty body; attaching it has no effect on traffic.
            proxyServer.AfterResponse += OnAfterResponse;
            proxyServer.ServerCertificateValidationCallback += OnCertificateValidation;
            proxyServer.ClientCertificateSelectionCallback += OnCertificateSelection;

            explicitEndPoint = new ExplicitProxyEndPoint(IPAddress.Loopback, 7111, true);
            explicitEndPoint.BeforeTunnelConnectRequest += OnBeforeTunnelConnectRequest;
            explicitEndPoint.BeforeTunnelConnectResponse += OnBeforeTunnelConnectResponse;
            // The endpoint must be added before Start, which opens the listening sockets.
            proxyServer.AddEndPoint(explicitEndPoint);

            try
            {
                // Throws if port 7111 is already bound; the catch logs the failure and the method
                // still goes on to the upstream-proxy setup.
                proxyServer.Start(true);
            }
            catch (Exception exception)
            {
                // Logs the bind failure to NLog and to the console; the exception itself is not
                // rethrown.
                logger.Error("启动代理失败，请确保端口7111未被占用", "");
                WriteToConsole("启动代理失败，请确保端口7111未被占用", ConsoleColor.Red);
                logger.Error("启动代理失败，端口7111被占用");
            }

            if (vpn != null && vpn != "-1")
            {
                string[] vpnUrl = vpn.Split(":");
                int.TryParse(vpnUrl[1], out int vpnPort);
                // Plain HTTP goes through the given proxy, and localhost is not exempted.
                proxyServer.UpStreamHttpProxy = new ExternalProxy(vpnUrl[0], vpnPort) { BypassLocalhost = false, ProxyType = ExternalProxyType.Http };

                // HTTPS also uses an HTTP-type upstream, so TLS traffic reaches it through CONNECT
                // tunnels.
                proxyServer.UpStreamHttpsProxy = new ExternalProxy(vpnUrl[0], vpnPort) { BypassLocalhost = false, ProxyType = ExternalProxyType.Http };
                // Uses the synchronous overload because a ConsoleColor is passed.
                WriteToConsole("设置上游代理", ConsoleColor.Red);
            }

            foreach (var endPoint in proxyServer.ProxyEndPoints)
            {

            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Detaches the same handlers StartProxy attached, so a later StartProxy does not
            // attach them a second time; requires StartProxy to have run so that explicitEndPoint
            // is set.
            explicitEndPoint.BeforeTunnelConnectRequest -= OnBeforeTunnelConnectRequest;
            explicitEndPoint.BeforeTunnelConnectResponse -= OnBeforeTunnelConnectResponse;
            proxyServer.BeforeRequest -= OnRequest;
            proxyServer.BeforeResponse -= OnResponse;
            proxyServer.ServerCertificateValidationCallback -= OnCertificateValidation;
            proxyServer.ClientCertificateSelectionCallback -= OnCertificateSelection;
            // Stops listening; the server object stays usable for another StartProxy until
            // Dispose.
            proxyServer.Stop();
        }



        /// <summary>
        /// 设置外部上游代理服务器
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        async Task<IExternalProxy> OnGetCustomUpStreamProxyFunc(SessionEventArgsBase arg)
        {
            return new ExternalProxy
            {
                BypassLocalhost = false,
                HostName = "127.0.0.9",
                Port = 9090,
                Password = "fake",
                UserName = "fake",
                UseDefaultCredentials = false
            };
        }



        /// <summary>
        /// 拦截所有的https信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async Task OnBeforeTunnelConnectRequest(object sender, TunnelConnectSessionEventArgs e)
        {
            // Host of the CONNECT target, known before any TLS handshake.
            string hostname = e.HttpClient.Request.RequestUri.Host;
            // The local address the client connected to on this proxy, not the remote client's
            // address.
            IPAddress clientIPAddress = e.ClientLocalEndPoint.Address;

            // 检查IP地址是否为本地地址
            if (!clientIPAddress.Equals(IPAddress.Loopback) && !clientIPAddress.Equals(IPAddress.IPv6Loopback))
            {
                // Binds the outgoing server socket to the same local address the client used; port
                // 0 lets the OS choose the source port.
                e.HttpClient.UpStreamEndPoint = new IPEndPoint(clientIPAddress, 0);
            }

            // Matches by substring, so any host containing that text, including subdomains, is
            // affected.
            if (hostname.Contains("dropbox.com"))
            {
                // The tunnel is passed through encrypted, so no fake certificate is issued and
                // none of the response handlers see its contents.
                e.DecryptSsl = false;
            }
        }


        /// <summary>
        /// Subscribed per WebSocket session in OnResponse; the sender is that session, and only
        /// data arriving from the server is received here.
        /// </summary>
        void WebSocket_DataReceived(object sender, DataEventArgs e)
        {
            var session = (SessionEventArgs)sender;
            // false marks the data as received rather than sent.
            WebSocketDataSentReceived(session, e, false);
        }

        /// <summary>
        /// Decodes a chunk of WebSocket bytes into frames and routes each frame by the session URL.
        /// Binary frames are tried against the URL fragments in order and the first match wins;
        /// text frames go to two sources; other opcodes are ignored. Decoder exceptions that are
        /// not caught inside a branch propagate out of the event handler.
        /// </summary>
        void WebSocketDataSentReceived(SessionEventArgs args, DataEventArgs e, bool sent)
        {
            // The URL of the upgrade request, so every frame of one session takes the same branch.
            string eventsUrl = args.HttpClient.Request.Url;

            // The session's decoder keeps state between calls, so one chunk can yield none, one or
            // several complete frames.
            var frames = args.WebSocketDecoder.Decode(e.Buffer, e.Offset, e.Count);
            foreach (var frame in frames)
            {
                if (frame.OpCode == WebsocketOpCode.Binary)
                {

                    // These frames are read as UTF-8 text, and DecodeMessage4alipay extracts the
                    // JSON from them.
                    if (eventsUrl.Contains("myws.alipay.com/websocket"))
                    {
                        watchDogThread.UpdateCurTime();
                        string text = System.Text.Encoding.UTF8.GetString((frame.Data.ToArray()));
                        // Called only after the watchdog timestamp is refreshed, so a frame that
                        // fails to decode still counts as traffic.
                        DecodeMessage4alipay(text);
                    }


                    else if (eventsUrl.Contains("gateway.facebook.com/ws/realtime?x-dgw-appid"))
                    {
                        watchDogThread.UpdateCurTime();
                        byte[] messageBytes = frame.Data.ToArray();
                        // The frame may carry non-JSON bytes around the payload, so the text is
                        // cut from the first "{" to the last "}".
                        string messageStr = Encoding.UTF8.GetString(messageBytes);


                        int jsonStartIndex = messageStr.IndexOf("{");
                        int jsonEndIndex = messageStr.LastIndexOf("}");

                        // Frames with no braces, or whose last "}" comes before the first "{", are
                        // dropped. Example: "ab}cd{" gives start 5 and end 2 and is skipped.
                        if (jsonStartIndex != -1 && jsonEndIndex != -1 && jsonEndIndex > jsonStartIndex)
                        {
                            // Example: "xx{\"a\":1}yy" gives start 2 and end 8, so the substring
                            // has length 7 and is "{\"a\":1}".
                            string jsonString = messageStr.Substring(jsonStartIndex, jsonEndIndex - jsonStartIndex + 1);

                            if (jsonString is not null)
                            {
                                try
                                {
                                    // Non-object JSON becomes null through "as" and is skipped;
                                    // malformed JSON throws and is swallowed by the empty catch.
                                    var jsonObject = JsonConvert.DeserializeObject(jsonString) as Newtonsoft.Json.Linq.JObject;
                                    if (jsonObject != null)
                                    {
                                        DecodeMessage4facebook(jsonObject);
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }


                        }
                    }


                    else if (eventsUrl.Contains("tiktok.com/webcast/"))
                    {
                        watchDogThread.UpdateCurTime();

                        byte[] messageBytes = frame.Data.ToArray();


                        // Two layers: the frame is a WssResponse protobuf whose Data field is
                        // gzip-compressed, and the decompressed bytes are a Response protobuf.
                        // There is no try here, so a malformed or non-gzip frame throws out of the
                        // handler.
                        byte[] msg = Decompress(WssResponse.Parser.ParseFrom(messageBytes).Data.ToByteArray());
                        var hex = BitConverter.ToString(msg, 0).Replace("-", string.Empty).ToLower();

                        var response = Response.Parser.ParseFrom(msg);

                        // Each message inside the Response is dispatched by its Method string.
                        DecodeMessage4tiktok(response);

                    }

                    else if (eventsUrl.Contains("https://titan-ws.yangkeduo.com/"))
                    {
                        watchDogThread.UpdateCurTime();

                        byte[] messageBytes = frame.Data.ToArray();

                        // Drops the first 16 bytes; Take(messageBytes.Length) asks for more than
                        // remain, so it keeps everything after them. Example: a 100-byte frame
                        // leaves 84 bytes.
                        byte[] newBytes = messageBytes.Skip(16).Take(messageBytes.Length).ToArray();

                        // The remainder is a TestMessage protobuf whose Bytes10 field holds gzip
                        // data; decompressing it gives a PddPlayLoad protobuf.
                        byte[] body = Decompress(TestMessage.Parser.ParseFrom(newBytes).Bytes10.ToByteArray());

                        PddPlayLoad pddPlayLoad = PddPlayLoad.Parser.ParseFrom(body);
                        var hex = Convert.ToBase64String(body);
                        // Date holds a JSON text of envelopes, and an empty string is not passed
                        // on.
                        if (pddPlayLoad.Date.Length > 0)
                        {
                            DecodeMessage4Pdd(pddPlayLoad.Date);
                        };
                        // Logs the whole decompressed payload as Base64, whether or not it
                        // contained envelopes.
                        Console.WriteLine("拼多多数据" + hex);

                    }
                    else if (eventsUrl.Contains("douyin.com") && eventsUrl.Contains("webcast") || eventsUrl.Contains("snssdk.com")) // 抖音
                    {
                        // The branch condition reads as (douyin.com and webcast) or snssdk.com,
                        // because && binds tighter than ||, so any snssdk.com socket lands here.
                        byte[] messageBytes = frame.Data.ToArray();
                        try
                        {
                            // Same two-layer format as the tiktok.com branch, but parse and gzip
                            // failures are swallowed by the surrounding catches.
                            var response = WssResponse.Parser.ParseFrom(messageBytes);

                            if (response != null)
                            {
                                try
                                {
                                    Console.WriteLine("抖音：" + eventsUrl);
                                    // The watchdog is refreshed only after the outer protobuf
                                    // parses, unlike the other branches, which refresh before
                                    // decoding.
                                    watchDogThread.UpdateCurTime();
                                    byte[] msg = Decompress(response.Data.ToByteArray());
                                    var hex = BitConverter.ToString(msg, 0).Replace("-", string.Empty).ToLower();
                                    var responseBody = Response.Parser.ParseFrom(msg);
                                    // Only a parsed Response with a Messages collection is
                                    // decoded.
                                    if (responseBody != null && responseBody.Messages is not null)
                                    {
                                        DecodeMessage4douyin(responseBody);
                                    }

                                }
                                catch (Exception ex)
                                {

                                }
                            }
                            else
                            {
                                var byteString = string.Join(",", messageBytes.ToArray().Select(x => x.ToString("X2")));

                            }



                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                else if (frame.OpCode == WebsocketOpCode.Text)
                {
                    // Text frames from this source are passed as a string to
                    // DecodeMessage4metiuan, which parses and catches on its own.
                    if (eventsUrl.Contains("sankuai.com"))
                    {
                        watchDogThread.UpdateCurTime();
                        byte[] messageBytes = frame.Data.ToArray();
                        string text = System.Text.Encoding.UTF8.GetString(messageBytes);
                        DecodeMessage4metiuan(text);
                    }

                    else if (eventsUrl.Contains("live-ws-anchor.jd.com"))
                    {
                        watchDogThread.UpdateCurTime();
                        byte[] bodyBytes = frame.Data.ToArray();

                        // The cast throws if the frame is valid JSON but not an object, and
                        // nothing here catches it.
                        Newtonsoft.Json.Linq.JObject comments = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(bodyBytes));
                        // DecodeMessage4JD reads the type field and ignores every message type
                        // except chat_group_message.
                        DecodeMessage4JD(comments);

                    }


                }
            }
        }

        /// <summary>
        /// Parses a text frame holding a JSON array. For each element containing "{", it walks d,
        /// then data, then the ms list, and parses each ms entry's c field again as JSON. Single
        /// chats of msgType 2 and every batchComments list are forwarded. Any exception abandons
        /// the rest of the frame silently.
        /// </summary>
        private void DecodeMessage4metiuan(string strdata)
        {
            try
            {
                // Everything before the first "[" is discarded. Example: "abc[1,{...}]" parses as
                // "[1,{...}]". Without a "[", IndexOf returns -1, Substring throws and the catch
                // ends the call.
                var data = JsonConvert.DeserializeObject<List<object>>(strdata.Substring(strdata.IndexOf("[")));
                if (data != null && data.Count > 0)
                {

                    foreach (var item in data)
                    {
                        // Elements that are not objects, such as numbers or plain strings, have no
                        // "{" and are skipped.
                        if (item.ToString().Contains("{"))
                        {
                            var element = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(item.ToString());
                            // Re-parsing through ToString works whether d and data are nested
                            // objects or JSON strings, since a string token's ToString yields its
                            // raw text.
                            var d = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(element["d"].ToString());
                            var dataObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(d["data"].ToString());
                            var ms = (Newtonsoft.Json.Linq.JArray)dataObject["ms"];

                            if (ms is not null && ms.Count > 0)
                            {
                                foreach (var i in ms)
                                {

                                    // Each ms entry's c field is itself JSON, so it is parsed a
                                    // second time to reach the message object.
                                    Newtonsoft.Json.Linq.JObject im = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(i.ToString()))["c"].ToString());
                                    if (im.ContainsKey("imMsgDTO"))
                                    {

                                        // The int cast throws if msgType is missing, which the
                                        // outer catch turns into abandoning the frame.
                                        var msgtype = (int)im["msgType"];
                                        if (msgtype == 2)
                                        {
                                            var comment = im["imMsgDTO"]["content"];
                                            var userName = im["imUserDTO"]["userName"];
                                            var userType = im["imUserDTO"]["userType"];
                                            // userType "anchor" takes the branch that passes true
                                            // as the fourth argument; every other user takes the
                                            // two-argument overload.
                                            if (userType is not null && userType.ToString() == "anchor")
                                            {
                                                if (comment is not null && userName is not null)
                                                {
                                                    FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.meituan);
                                                    chatMessage.setDatefo(userName.ToString(), comment.ToString(), null, true);
                                                    var jsondata = chatMessage.toFormatDictionary();

                                                    // Each chat is sent to the connection manager first
                                                    // and then to the UI callback.
                                                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                                                    proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
                                                }
                                            }
                                            else
                                            {
                                                if (comment is not null && userName is not null)
                                                {
                                                    FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.meituan);
                                                    chatMessage.setDatefo(userName.ToString(), comment.ToString());
                                                    var jsondata = chatMessage.toFormatDictionary();
                                                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                                                    proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
                                                }

                                            }



                                        }
                                    }




                                    // Runs for every ms entry regardless of msgType or imMsgDTO,
                                    // so batch comments are forwarded even when the single-chat
                                    // branch did nothing, and an entry carrying both is sent both
                                    // ways.
                                    var rootObject = JsonConvert.DeserializeObject<MainWindow.RootObject>(im.ToString());
                                    if (rootObject?.imMsgDTO?.batchComments != null)
                                    {
                                        foreach (var batchComment in rootObject.imMsgDTO.batchComments)
                                        {
                                            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.meituan);
                                            // Throws if a batch comment has no imUserDTO or
                                            // userType, and that abandons the remaining frame.
                                            if (batchComment.imUserDTO.userType.ToString() == "anchor")
                                            {
                                                chatMessage.setDatefo(batchComment.imUserDTO.userName, batchComment.content, null, true);
                                            }
                                            else
                                            {
                                                chatMessage.setDatefo(batchComment.imUserDTO.userName, batchComment.content);

                                            }




                                            var jsondata = chatMessage.toFormatDictionary();

                                            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                                            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });


                                        }
                                    }


                                }
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Expects a JSON array of envelopes, each with message_type and message_data, and handles
        /// three kinds: chats go to both sinks, while gifts and notice users go to the connection
        /// manager only. Nothing here catches, so a missing field or failed cast throws back into
        /// the WebSocket handler.
        /// </summary>
        private void DecodeMessage4Pdd(string messageData)
        {
            Newtonsoft.Json.Linq.JArray envelopes = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(messageData);
            if (envelopes != null && envelopes.Count > 0)
            {
                foreach (var envelopeItem in envelopes)
                {
                    var envelope = (Newtonsoft.Json.Linq.JObject)envelopeItem;
                    // ToString on a missing message_type throws NullReferenceException.
                    string messageType = envelope["message_type"].ToString();


                    WriteToConsole("DecodeMessage4Pdd:" + messageType, ConsoleColor.Blue);
                    // Unknown message types fall to default and produce nothing.
                    switch (messageType)
                    {
                        case "live_chat":
                            // Chats are read from message_data.live_chat_list; a missing list
                            // gives null and is skipped by the check below.
                            Newtonsoft.Json.Linq.JArray comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)envelope["message_data"])["live_chat_list"];

                            if (comments != null && comments.Count > 0)
                            {
                                foreach (var item in comments)
                                {
                                    Newtonsoft.Json.Linq.JObject comment = (Newtonsoft.Json.Linq.JObject)item;
                                    string raw_name = comment["nickname"].ToString();
                                    string content = comment["chat_message"].ToString();
                                    FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.pinduoduo);
                                    chatMessage.setDatefo(raw_name, content);
                                    var jsondata = chatMessage.toFormatDictionary();
                                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                                    // Chats, unlike gifts and member notices, are also passed to
                                    // the UI callback.
                                    proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                                }
                            }
                            break;
                        case "live_gift_send":
                            // Gifts are read from message_data.live_gift_list; each one yields a
                            // gift entity built from nick_name and gift_title.
                            Newtonsoft.Json.Linq.JArray gifts = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)envelope["message_data"])["live_gift_list"];
                            if (gifts != null && gifts.Count > 0)
                            {
                                foreach (var item in gifts)
                                {
                                    Newtonsoft.Json.Linq.JObject gift = (Newtonsoft.Json.Linq.JObject)item;
                                    string content = gift["gift_title"].ToString();
                                    string raw_name = gift["nick_name"].ToString();
                                    GiftMessageEnt giftMessageEnt = new FendaToWin.protos.douyin.entity.GiftMessageEnt((int)Live.pinduoduo);
                                    giftMessageEnt.setGiftInfo(raw_name, content);
                                    var jsondata = giftMessageEnt.toFormatDictionary();
                                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);

                                }
                            }
                            break;

                        case "live_chat_notice":

                            // Each notice carries a user_list, and every user in it becomes its
                            // own member message.
                            Newtonsoft.Json.Linq.JArray notices = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)envelope["message_data"])["live_chat_notice_list"];
                            if (notices != null && notices.Count > 0)
                            {
                                foreach (var item in notices)
                                {
                                    Newtonsoft.Json.Linq.JObject notice = (Newtonsoft.Json.Linq.JObject)item;
                                    Newtonsoft.Json.Linq.JArray users = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)notice["live_chat_notice_data"])["user_list"];
                                    if (users is not null && users.Count > 0)
                                    {
                                        // The foreach casts each element to JObject, so a
                                        // non-object entry throws.
                                        foreach (Newtonsoft.Json.Linq.JObject user in users)
                                        {
                                            string nickname = user["nickname"].ToString();
                                            win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.pinduoduo);
                                            // Sent without the 10-second throttle that curTime
                                            // applies to member messages in the protobuf decoders.
                                            memberMessageEnt.setDatefo(nickname);
                                            var jsondata = memberMessageEnt.toFormatDictionary();
                                            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);

                                        }
                                    }

                                }
                            }

                            break;
                        default:
                            break;

                    }




                }
            }
        }

        /// <summary>
        /// Pulls one JSON object out of decoded frame text and handles userEnterMessage as a member
        /// entry and commentMessage as a chat. Both may appear in one object and are handled in
        /// that order. Parse errors and missing fields are swallowed by the catch.
        /// </summary>
        private void DecodeMessage4alipay(string decodedString)
        {

            Console.WriteLine("解码后的字符串: " + decodedString);

            // 使用正则表达式提取完整的JSON数据
            string jsonPattern = @"\{.*\}";
            // Greedy, with Singleline, so the match runs from the first "{" to the last "}" even
            // across lines. Example: "ab{x}cd{y}ef" yields "{x}cd{y}", which then fails to parse
            // and is ignored.
            Match match = Regex.Match(decodedString, jsonPattern, RegexOptions.Singleline);

            if (match.Success)
            {
                string jsonString = match.Value;

                try
                {
                    // 解析JSON数据
                    JObject jsonObject = JObject.Parse(jsonString);

                    if (jsonObject.ContainsKey("userEnterMessage"))
                    {
                        var content = jsonObject["userEnterMessage"]["content"];
                        var userName = jsonObject["userEnterMessage"]["userName"];

                        win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.alipay);
                        // A missing userName makes ToString throw, and the catch then also skips
                        // any commentMessage in the same object.
                        memberMessageEnt.setDatefo(userName.ToString());

                        var jsondata = memberMessageEnt.toFormatDictionary();
                        ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                        Console.WriteLine(memberMessageEnt.toString());

                    }

                    if (jsonObject.ContainsKey("commentMessage"))
                    {
                        string commentId = (string)jsonObject["commentMessage"]["commentId"];
                        string userName = (string)jsonObject["commentMessage"]["userName"];
                        string content = (string)jsonObject["commentMessage"]["content"];

                        FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.alipay);
                        // The string casts yield null for missing fields, and the null values are
                        // passed to setDatefo as they are.
                        chatMessage.setDatefo(userName, content);
                        var jsondata = chatMessage.toFormatDictionary();

                        ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                        proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                    }
                }
                catch (Exception ex)
                {

                }

            }
            else
            {
                // Frames with no brace pair are only logged.
                Console.WriteLine("未找到匹配的JSON数据");
            }






        }


        /// <summary>
        /// Dispatches each message of a decompressed Response by Method. Member, chat, like and
        /// gift messages are forwarded; room-sequence and fans-club messages are recognised and
        /// dropped, as is any unknown method. A parse failure throws out of the loop and skips the
        /// remaining messages.
        /// </summary>
        private void DecodeMessage4tiktok(Response response)
        {
            foreach (var message in response.Messages)
            {
                string method = message.Method;
                switch (method)
                {
                    case "WebcastMemberMessage":
                        TimeSpan timeSpanmember = DateTime.Now - curTime;
                        // Entry notices are throttled through the shared curTime, so at most one
                        // is sent per 10-second window, counted from the last one sent or the last
                        // exception recorded.
                        if (timeSpanmember.TotalSeconds > 10)
                        {
                            win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.tiktok);
                            var member = TikTok.WebcastMemberMessage.Parser.ParseFrom(message.Payload);
                            memberMessageEnt.setDatefo(member.User.Nickname);
                            var jsondata = memberMessageEnt.toFormatDictionary();
                            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                            // Restamped only when a notice is actually sent.
                            curTime = DateTime.Now;
                            WriteToConsole(memberMessageEnt.toString(), ConsoleColor.Blue);
                        }


                        break;

                    case "WebcastChatMessage":

                        FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.tiktok);
                        // The payload is parsed here with the TikTok schema, whereas the douyin
                        // decoder lets the entity parse its own payload.
                        var chat = TikTok.WebcastChatMessage.Parser.ParseFrom(message.Payload);
                        // Always passes false as the third argument, where the weixin decoder
                        // passes its isAnchor value.
                        chatMessage.setChatInfo(chat.User.Nickname, chat.Comment, false);
                        SocketMessage socketMessage = SocketMessage.getSubtitle(chatMessage.toFormatDictionary());
                        ConnectManager.Instance.send(socketMessage, true);
                        proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                        break;

                    case "WebcastLikeMessage":
                        win.protos.douyin.entity.LikeMessageEnt likeMessageEnt = new win.protos.douyin.entity.LikeMessageEnt((int)Live.tiktok);
                        // The entity parses the raw payload itself.
                        likeMessageEnt.setPayLoad(message.Payload);
                        var likeData = likeMessageEnt.toFormatDictionary();
                        ConnectManager.Instance.send(SocketMessage.getSubtitle(likeData), true);

                        break;
                    case "WebcastGiftMessage":
                        FendaToWin.protos.douyin.entity.GiftMessageEnt giftMessageEnt = new FendaToWin.protos.douyin.entity.GiftMessageEnt((int)Live.tiktok);
                        var gift = TikTok.WebcastGiftMessage.Parser.ParseFrom(message.Payload);
                        // The gift text is GiftExtra's protobuf string form, which is its JSON
                        // representation.
                        giftMessageEnt.setGiftInfo(gift.User.Nickname, gift.GiftExtra.ToString());
                        var giftData = giftMessageEnt.toFormatDictionary();
                        ConnectManager.Instance.send(SocketMessage.getSubtitle(giftData), true);
                        WriteToConsole(giftMessageEnt.toString(), ConsoleColor.Blue);
                        break;

                    case "WebcastRoomUserSeqMessage":
                        break;

                    case "WebcastFansclubMessage":
                        break;


                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Same dispatch as DecodeMessage4tiktok, but the entities receive the raw payload through
        /// setPayLoad and take their type from MainWindow.liveType rather than a fixed Live value.
        /// It is reached only inside the WebSocket branch's try blocks, so its exceptions are
        /// swallowed there.
        /// </summary>
        private void DecodeMessage4douyin(Response response)
        {
            foreach (var message in response.Messages)
            {
                Console.WriteLine("抖音6：" + message.Method);
                switch (message.Method)
                {
                    case "WebcastMemberMessage":

                        TimeSpan timeSpanmember = DateTime.Now - curTime;
                        // Shares the 10-second curTime throttle with the other decoders and with
                        // ExceptionFunc.
                        if (timeSpanmember.TotalSeconds > 10)
                        {
                            win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)MainWindow.liveType);
                            memberMessageEnt.setPayLoad(message.Payload);
                            var memberData = memberMessageEnt.toFormatDictionary();
                            ConnectManager.Instance.send(SocketMessage.getSubtitle(memberData), true);
                            curTime = DateTime.Now;
                            Console.WriteLine("欢迎新人" + memberMessageEnt.toString());
                        }




                        break;

                    case "WebcastChatMessage":

                        FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)MainWindow.liveType);

                        chatMessage.setPayLoad(message.Payload);
                        SocketMessage socketMessage = SocketMessage.getSubtitle(chatMessage.toFormatDictionary());
                        ConnectManager.Instance.send(socketMessage, true);
                        // Chat is the only message type here passed to the UI callback.
                        proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
                        WriteToConsole((chatMessage.toString()), ConsoleColor.Blue);

                        break;

                    case "WebcastLikeMessage":
                        win.protos.douyin.entity.LikeMessageEnt likeMessageEnt = new win.protos.douyin.entity.LikeMessageEnt((int)MainWindow.liveType);
                        likeMessageEnt.setPayLoad(message.Payload);
                        var likeData = likeMessageEnt.toFormatDictionary();
                        ConnectManager.Instance.send(SocketMessage.getSubtitle(likeData), true);
                        break;
                    case "WebcastGiftMessage":
                        FendaToWin.protos.douyin.entity.GiftMessageEnt giftMessageEnt = new FendaToWin.protos.douyin.entity.GiftMessageEnt((int)MainWindow.liveType);
                        giftMessageEnt.setPayLoad(message.Payload);
                        var jsondata = giftMessageEnt.toFormatDictionary();
                        ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);

                        Console.WriteLine(giftMessageEnt.toString());
                        break;

                    case "WebcastRoomUserSeqMessage":
                        break;

                    case "WebcastFansclubMessage":
                        break;


                    default:
                        break;
                }

            }
        }



        /// <summary>
        /// Writes synchronously. Any call passing a ConsoleColor value binds to this overload over
        /// the private ConsoleColor? one, because an exact match beats a nullable conversion.
        /// </summary>
        public void WriteToConsole(string message, ConsoleColor consoleColor)
        {
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(message);
            // The foreground is set to White after writing, whatever it was before; oldColor is
            // captured but not restored.
            Console.ForegroundColor = ConsoleColor.White;

        }

        /// <summary>
        /// Reads data.live_video_comment_create_subscribe.comment and forwards its author name and
        /// text as a chat. Missing data or subscription keys return quietly, but missing comment
        /// fields throw NullReferenceException into the caller's catch.
        /// </summary>
        private void DecodeMessage4facebook(Newtonsoft.Json.Linq.JObject jo)
        {
            var data = jo["data"];

            if (data is null)
            {
                return;
            }
            var jsonData = data["live_video_comment_create_subscribe"];
            if (jsonData is null)
            {
                return;
            }

            var comment = jsonData["comment"];
            var text = comment["preferred_body"]["text"];
            // Both the name and preferred_body.text must be present, or ToString throws on null.
            string nickName = comment["user"]["name"].ToString();
            string content = text.ToString();
            Console.WriteLine("====================================");
            Console.WriteLine(nickName);
            Console.WriteLine(content);


            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.facebook);

            chatMessage.setDatefo(nickName, content);
            var jsondata = chatMessage.toFormatDictionary();
            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

        }

        /// <summary>
        /// Handles only chat_group_message. Inside it, join_live_broadcast becomes a member
        /// message, and both viewer_send_message and anchor_send_message become ordinary chats with
        /// the same setDatefo call. Exceptions propagate to the WebSocket handler.
        /// </summary>
        private void DecodeMessage4JD(Newtonsoft.Json.Linq.JObject jo)
        {
            var type = jo["type"];
            if (type is null)
            {
                return;
            }

            if (type.ToString() == "chat_group_message")
            {
                Newtonsoft.Json.Linq.JObject body = (Newtonsoft.Json.Linq.JObject)jo["body"];
                // The cast makes body null if it is missing, and then the indexer throws.
                string bodytype = body["type"].ToString();
                if (bodytype == "join_live_broadcast")
                {
                    string nickName = body["nickName"].ToString();

                    win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.jd);
                    memberMessageEnt.setDatefo(nickName);

                    var jsondata = memberMessageEnt.toFormatDictionary();
                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                }
                else if (bodytype == "viewer_send_message")
                {
                    string nickName = body["nickName"].ToString();
                    string content = body["content"].ToString();

                    FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.jd);
                    chatMessage.setDatefo(nickName, content);
                    var jsondata = chatMessage.toFormatDictionary();

                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                    proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                }
                else if (bodytype == "anchor_send_message")
                {
                    string nickName = body["nickName"].ToString();
                    string content = body["content"].ToString();

                    FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.jd);
                    chatMessage.setDatefo(nickName, content);
                    var jsondata = chatMessage.toFormatDictionary();

                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                    proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                }


            }
        }

        /// <summary>
        /// Inflates a complete gzip buffer into a new array. Input that is not gzip throws
        /// InvalidDataException, and the whole output is held in memory.
        /// </summary>
        public static byte[] Decompress(byte[] bytes)
        {
            using (MemoryStream msi = new MemoryStream(bytes))
            {
                using (GZipStream gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    using (MemoryStream mso = new MemoryStream())
                    {
                        // CopyTo reads until the gzip stream ends, so the result is the entire
                        // decompressed payload.
                        gs.CopyTo(mso);
                        return mso.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Completes at once; tunnel responses are left unchanged.
        /// </summary>
        private Task OnBeforeTunnelConnectResponse(object sender, TunnelConnectSessionEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs before each request is forwarded. It can strip a WebSocket header, rebind the
        /// outgoing socket, route one host to a separate upstream, or answer a request locally
        /// without contacting the server.
        /// </summary>
        private async Task OnRequest(object sender, SessionEventArgs e)
        {

            // Applies to the upgrade request of the WebSocket that DecodeMessage4alipay later
            // reads.
            if (e.HttpClient.Request.Url.Contains("myws.alipay.com/websocket"))
            {

                // A call with no colour binds to the private overload and queues the message with
                // a null colour, which ListenToConsole dequeues without printing.
                WriteToConsole(e.HttpClient.Request.Url);
                foreach (var header in e.HttpClient.Request.Headers)
                {

                    var name = header.Name;

                    // Removing Sec-WebSocket-Extensions stops the server from negotiating an
                    // extension such as per-message compression, so the frames reach the decoder
                    // as plain bytes. The test checks whether the literal contains the header
                    // name, which matches that exact name, case-sensitively, and any substring of
                    // it.
                    if ("Sec-WebSocket-Extensions".Contains(name))
                    {
                        e.HttpClient.Request.Headers.RemoveHeader(name);
                    }

                }


                WriteToConsole(e.HttpClient.Request.Url);
                WriteToConsole(e.HttpClient.Request.Url);


                WriteToConsole(e.HttpClient.Request.HeaderText);

            }

            IPAddress clientIPAddress = e.ClientLocalEndPoint.Address;
            if (!clientIPAddress.Equals(IPAddress.Loopback) && !clientIPAddress.Equals(IPAddress.IPv6Loopback))
            {
                // Same local-address binding as in OnBeforeTunnelConnectRequest, applied here to
                // non-tunnelled requests and to requests inside decrypted tunnels.
                e.HttpClient.UpStreamEndPoint = new IPEndPoint(clientIPAddress, 0);
            }

            if (e.HttpClient.Request.Url.Contains("yahoo.com"))
            {
                // Only requests whose URL contains that text use the proxy at localhost:8888;
                // everything else keeps the server-wide upstream.
                e.CustomUpStreamProxy = new ExternalProxy("localhost", 8888);
            }

            if (e.HttpClient.Request.Url.Contains("douyincdn.com"))
            {
                // Ok answers the client directly with this HTML and a 200 status, so the request
                // never reaches the server.
                e.Ok("<!DOCTYPE html><html><body><h1>Website Blocked</h1><p>Blocked by titanium web proxy.</p></body></html>");
            }
        }

        /// <summary>
        /// Runs when response headers arrive, before the body goes to the client. Tunnelled
        /// WebSocket sessions get a frame handler; HTTPS paths can be blocked; login responses call
        /// the listener. GET or POST responses with status 200 are matched by path to body
        /// decoders, and text/event-stream subscriptions call the listener. The early returns in
        /// two branches skip every check after them, including the event-stream check at the end.
        /// </summary>
        private async Task OnResponse(object sender, SessionEventArgs e)
        {
            // ConnectRequest is set only for requests that came through a CONNECT tunnel, so plain
            // HTTP requests skip both tunnel branches.
            if (e.HttpClient.ConnectRequest?.TunnelType == TunnelType.Websocket)
            {

                // Subscribed once per WebSocket response; each frame chunk from the server then
                // goes through WebSocketDataSentReceived.
                e.DataReceived += WebSocket_DataReceived;
            }
            else if (e.HttpClient.ConnectRequest?.TunnelType == TunnelType.Https)
            {
                // GetExtension keeps the dot and the case. Example: "/img/a.png" gives ".png",
                // while ".PNG" is not blocked by the check below.
                string extension = Path.GetExtension(e.HttpClient.Request.RequestUri.AbsolutePath);
                // Both fragments must appear in the path for the response to be replaced.
                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("api/v1/session") && e.HttpClient.Request.RequestUri.AbsolutePath.Contains("join"))
                {
                    // 创建一个自定义的HTML图片阻塞页面
                    var response = new OkResponse(System.Text.Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body><h1>Image is blocked</h1><p>Blocked by Titanium</p></body></html>"));
                    response.HttpVersion = e.HttpClient.Request.HttpVersion;
                    // Respond replaces the server's response with this page, and
                    // TerminateServerConnection closes the upstream connection so the original
                    // body is not read.
                    e.Respond(response);
                    e.TerminateServerConnection();
                }
                // Either path fragment triggers the same replacement page.
                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("/livestreaming/sg-live") || e.HttpClient.Request.RequestUri.AbsolutePath.Contains("/live/sg-live"))
                {
                    // 创建一个自定义的HTML图片阻塞页面
                    var response = new OkResponse(System.Text.Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body><h1>Image is blocked</h1><p>Blocked by Titanium</p></body></html>"));
                    response.HttpVersion = e.HttpClient.Request.HttpVersion;
                    e.Respond(response);
                    e.TerminateServerConnection();
                }

                // Only these three lowercase extensions are replaced.
                if (extension == ".gif" || extension == ".png" || extension == ".jpg")
                {
                    // 创建一个自定义的HTML图片阻塞页面
                    var response = new OkResponse(System.Text.Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body><h1>Image is blocked</h1><p>Blocked by Titanium</p></body></html>"));
                    response.HttpVersion = e.HttpClient.Request.HttpVersion;
                    e.Respond(response);
                    e.TerminateServerConnection();
                }
            }

            // The host must match exactly, while the path only has to contain the fragment.
            if (e.HttpClient.Request.RequestUri.Host.Equals("passport.alibaba.com") && e.HttpClient.Request.RequestUri.AbsolutePath.ToString().Contains("newlogin/login"))
            {
                // Signals a detected login to the listener with the value 1.
                listener.Loign(1);

            }

            // A second login signal, sent for a different host and path.
            if (e.HttpClient.Request.RequestUri.Host.Equals("verify.meituan.com") && e.HttpClient.Request.RequestUri.AbsolutePath.ToString().Contains("/v2/ext_api/login/verify"))
            {
                listener.Loign(1);
            }






            // Matches any host containing this text, and runs independently of the method and
            // status checks below.
            if (e.HttpClient.Request.RequestUri.Host.Contains("fmessage.alibaba.com"))//欢迎新人，进入直播间
            {
                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("receive"))
                {
                    // GetResponseBody buffers the whole body; writing the same bytes back through
                    // SetResponseBody keeps the client's response unchanged.
                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();

                    // With no Singleline option, "." stops at newlines, so the captured JSON runs
                    // from the first "{" to the last "}" on the matching line. Example:
                    // "cb({\"a\":1})" captures "{\"a\":1}".
                    string regex = @".*?({.*}).*";

                    // 使用正则表达式匹配并提取JSON数据
                    string jsonData = Regex.Match(body, regex).Groups[1].ToString();

                }
                else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("message/subscribe"))
                {
                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();

                    string regex = @".*?({.*}).*";

                    // 使用正则表达式匹配并提取JSON数据
                    string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                    // Logged in yellow through the synchronous overload.
                    WriteToConsole(body, ConsoleColor.Yellow);
                }




            }

            // Body decoding applies only to GET or POST responses with status 200; redirects and
            // errors pass untouched.
            if (((e.HttpClient.Request.Method == "GET" || e.HttpClient.Request.Method == "POST")) && e.HttpClient.Response.StatusCode == 200)
            {
                // HTML bodies are read and written back unchanged, first as bytes and then as a
                // string.
                if (e.HttpClient.Response.ContentType != null && e.HttpClient.Response.ContentType.Trim().ToLower().Contains("text/html"))
                {
                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();
                    e.SetResponseBodyString(body);
                }

                // Responses sent with this content type on a liveshowstatic path are still parsed
                // as UTF-8 JSON.
                if (e.HttpClient.Response.ContentType != null && e.HttpClient.Response.ContentType.Trim().ToLower().Contains("application/octet-stream"))
                {



                    if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("liveshowstatic"))
                    {
                        // The watchdog is refreshed before parsing, so a body that fails to parse
                        // still counts as traffic.
                        watchDogThread.UpdateCurTime();
                        var bodyBytes = await e.GetResponseBody();

                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(bodyBytes));

                        // Reads list[].messages[], and each message object goes to
                        // DecodeMessage4baidu.
                        var msgList = responseJson["list"] as Newtonsoft.Json.Linq.JArray;
                        if (msgList != null && msgList.Count > 0)
                        {
                            foreach (var item in msgList)
                            {
                                var commentlist = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)item)["messages"];
                                if (commentlist != null && commentlist.Count > 0)
                                {
                                    foreach (Newtonsoft.Json.Linq.JObject comment in commentlist)
                                    {
                                        DecodeMessage4baidu(comment);
                                    }
                                }
                            }

                        }
                    }
                }

                if (e.HttpClient.Response.ContentType != null && e.HttpClient.Response.ContentType.Trim().ToLower().Contains("application/json"))
                {


                    // Comments are read from data.message[].msgs[], and each msg becomes a chat
                    // tagged Live.shopee.
                    if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("api/v1/fetch/chatroom"))//快手 评论
                    {
                        watchDogThread.UpdateCurTime();
                        var bodyBytes = await e.GetResponseBody();

                        string jsonString = System.Text.Encoding.UTF8.GetString(bodyBytes);

                        var responseJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(jsonString);
                        // code and msg are read, but comments are processed whatever their values
                        // are.
                        var code = responseJson["code"].Value<int>();
                        var msg = responseJson["msg"].Value<string>();
                        var comments = responseJson["data"]["message"].Value<Newtonsoft.Json.Linq.JArray>();


                        // The foreach casts each element to JObject, so a non-object entry throws.
                        foreach (JObject item in comments)
                        {
                            var msgs = item["msgs"].Value<Newtonsoft.Json.Linq.JArray>();
                            foreach (var chatMsg in msgs)
                            {

                                var id = chatMsg["id"].Value<long>();
                                var uid = chatMsg["uid"].Value<long>();
                                var nickname = chatMsg["nickname"].Value<string>();

                                // content is a JSON string parsed a second time. Example:
                                // "{\"type\":0,\"content\":\"hi\"}" gives type 0 and text "hi".
                                // Every type is forwarded as a chat.
                                var content = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(chatMsg["content"].Value<string>());
                                var contentType = content["type"].Value<int>();
                                var contentValue = content["content"].Value<string>();

                                Console.WriteLine($"ID: {id}, UID: {uid}, Nickname: {nickname}");
                                Console.WriteLine($"Content Type: {contentType}, Content Value: {contentValue}");
                                FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.shopee);
                                chatMessage.setChatInfo(nickname, contentValue, false);
                                var jsondata = chatMessage.toFormatDictionary();
                                ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                                proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });


                            }
                        }
                        // The whole raw body is logged after all its messages are sent.
                        Console.WriteLine(jsonString);


                    }

                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("vis/api/discuss/list"))//国际版 评论
                    {
                        watchDogThread.UpdateCurTime();
                        var bodyBytes = await e.GetResponseBody();
                        // Comments come from data.list, and each one goes to DecodeMessage4Vip.
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(bodyBytes));


                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)responseJson["data"])["list"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {

                                DecodeMessage4Vip(comment);
                            }
                        }

                    }

                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("api/anchor/comment/info"))//国际版 评论
                    {
                        watchDogThread.UpdateCurTime();
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        // The body is wrapped text, so the JSON object is cut out with the regex
                        // before parsing.
                        string regex = @".*?({.*}).*";

                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();


                        // If the regex finds no match, Groups[1] is an empty string and Parse
                        // throws.
                        Newtonsoft.Json.Linq.JObject jsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                        // Comments come from data.comment_infos, and each one goes to
                        // DecodeMessage4buyin.
                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)jsonObject["data"])["comment_infos"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {

                                DecodeMessage4buyin(comment);
                            }
                        }

                    }

                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("message/subscribe"))//commentmessage
                    {
                        // Because this is an else-if chain, a path is handled by the first
                        // fragment it contains, so the order of these branches decides which
                        // decoder runs.
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        string regex = @".*?({.*}).*";

                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(jsonData);

                        // The watchdog is refreshed only when the first ret entry equals the
                        // success string, but data.value is decoded either way.
                        if (((Newtonsoft.Json.Linq.JArray)responseJson["ret"])[0].ToString() == "SUCCESS::调用成功")
                        {
                            watchDogThread.UpdateCurTime();
                        }

                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)responseJson["data"])["value"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {
                                DecodeMessage4alibaba(comment);
                            }
                        }

                    }

                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("h5/mtop.alibaba.intl.live.getlivefeeditemlist"))//GetLiveFeedItemListRequest
                    {
                        // Handled the same way as the branch below; it must stay above it because
                        // its path also contains "h5/mtop.alibaba.intl.live.get".
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        string regex = @".*?({.*}).*";

                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                        if (((Newtonsoft.Json.Linq.JArray)responseJson["ret"])[0].ToString() == "SUCCESS::调用成功")
                        {
                            watchDogThread.UpdateCurTime();
                        }

                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)responseJson["data"])["value"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {
                                DecodeMessage4alibaba(comment);
                            }
                        }

                    }

                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("h5/mtop.alibaba.intl.live.queryonlineaudiencelist"))//进入直播间进来的
                    {
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        string regex = @".*?({.*}).*";

                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                        // Reads data.value.enterInfoDTOS.
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                        var comments = (Newtonsoft.Json.Linq.JArray)(((Newtonsoft.Json.Linq.JObject)responseJson["data"])["value"])["enterInfoDTOS"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {
                                // Audience entries only fill userDataCache and send nothing; their
                                // country and level appear later on entry and chat messages from
                                // the same aliId.
                                NewDecodeMessage4alibaba(comment);
                            }
                        }

                    }


                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("h5/mtop.alibaba.intl.live.get"))//点赞 评论 进入直播间 点击小心心
                    {
                        // Matches every path containing this prefix that the earlier branches did
                        // not take.
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        string regex = @".*?({.*}).*";
                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                        var ret = (Newtonsoft.Json.Linq.JArray)responseJson["ret"];
                        if (((Newtonsoft.Json.Linq.JArray)responseJson["ret"])[0].ToString() == "SUCCESS::调用成功")
                        {
                            watchDogThread.UpdateCurTime();
                        }

                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)responseJson["data"])["value"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {
                                DecodeMessage4alibaba(comment);
                            }
                        }
                    }


                    else if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("h5/mtop.taobao.iliad.comment.query.anchorlatest"))//评论
                    {
                        // Comments come from data.comments and go to DecodeMessage4taobao.
                        var bodyBytes = await e.GetResponseBody();
                        e.SetResponseBody(bodyBytes);
                        var body = await e.GetResponseBodyAsString();
                        string regex = @".*?({.*}).*";

                        // 使用正则表达式匹配并提取JSON数据
                        string jsonData = Regex.Match(body, regex).Groups[1].ToString();
                        Newtonsoft.Json.Linq.JObject responseJson = Newtonsoft.Json.Linq.JObject.Parse(jsonData);
                        // Same success check as the other mtop branches.
                        if (((Newtonsoft.Json.Linq.JArray)responseJson["ret"])[0].ToString() == "SUCCESS::调用成功")
                        {
                            watchDogThread.UpdateCurTime();
                        }

                        var comments = (Newtonsoft.Json.Linq.JArray)((Newtonsoft.Json.Linq.JObject)responseJson["data"])["comments"];
                        if (comments != null && comments.Count > 0)
                        {
                            foreach (Newtonsoft.Json.Linq.JObject comment in comments)
                            {
                                DecodeMessage4taobao(comment);
                            }
                        }
                    }

                }




                // This check and the two below apply to any GET or POST 200 response, whatever its
                // content type.
                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("/cgi-bin/mmfinderassistant-bin/live/msg"))
                {
                    watchDogThread.UpdateCurTime();
                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();
                    e.SetResponseBodyString(body);

                    // Throws if the body is not a JSON object.
                    JObject data = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(body)["data"];
                    if (data is null)
                    {
                        // Returning here ends OnResponse, so the event-stream check at the end
                        // does not run for this response.
                        return;
                    }

                    Newtonsoft.Json.Linq.JArray msgList = data["msgList"] as Newtonsoft.Json.Linq.JArray;
                    Newtonsoft.Json.Linq.JArray appMsgList = data["appMsgList"] as Newtonsoft.Json.Linq.JArray;
                    // appMsgList is handled before msgList. Both go through the same single
                    // last-id dedupe in lastClientMsgId.
                    DecodeMessage4wixin(appMsgList);
                    // A msgList entry whose clientMsgId equals the last one seen in appMsgList is
                    // skipped.
                    DecodeMessage4wixin(msgList);
                }

                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("data/life/live/comment"))
                {
                    // Each comment in data.list becomes a chat tagged Live.eosdouyin, carrying its
                    // avatar and an anchor flag.
                    watchDogThread.UpdateCurTime();
                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();
                    e.SetResponseBodyString(body);

                    Newtonsoft.Json.Linq.JObject jobject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(body)["data"];
                    if (jobject is null)
                    {
                        // Returns from OnResponse, which also skips the event-stream check.
                        return;
                    }
                    var list = (Newtonsoft.Json.Linq.JArray)jobject["list"];

                    if (list != null && list.Count > 0)
                    {
                        foreach (Newtonsoft.Json.Linq.JObject comment in list)
                        {
                            string nickname = comment["nickname"].ToString();
                            string uid = comment["user_id"].ToString();
                            bool isAnchor = false;
                            // A comment counts as the anchor's when its user_id equals the sec_uid
                            // captured from the user-info response.
                            if (uid.Equals(sec_uid))
                            {
                                isAnchor = true;
                            }
                            string avatar = comment["avatar"].ToString();
                            string content = comment["comment_content"].ToString();
                            // is_mark and is_forbid are read, but no decision uses them.
                            string is_mark = comment["is_mark"].ToString();
                            string is_forbid = comment["is_forbid"].ToString();
                            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.eosdouyin);
                            chatMessage.setDatefo(nickname, content, avatar, isAnchor);
                            var jsondata = chatMessage.toFormatDictionary();
                            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

                        }
                    }






                }

                if (e.HttpClient.Request.RequestUri.AbsolutePath.Contains("data/life/live/user/info"))
                {

                    var bodyBytes = await e.GetResponseBody();
                    e.SetResponseBody(bodyBytes);
                    var body = await e.GetResponseBodyAsString();
                    e.SetResponseBodyString(body);

                    Newtonsoft.Json.Linq.JObject jobject = Newtonsoft.Json.Linq.JObject.Parse(body);
                    // Read from the top level of the body; a missing key makes ToString throw.
                    sec_uid = jobject["sec_uid"].ToString();


                }



            }

            // Null-conditional, so a missing response or content type leaves this null and skips
            // the check; it applies to any method and status.
            var responseContentType = e.HttpClient?.Response?.ContentType?.Trim().ToLower();
            if (responseContentType != null && responseContentType.Contains("text/event-stream") && e.HttpClient.Request.RequestUri.AbsolutePath.Contains("message/subscribe"))
            {

                WriteToConsole(responseContentType + "=============================", ConsoleColor.Yellow);
                // Signals the listener whenever a subscribe response is an event stream.
                listener.cpmu();

            }

        }

        /// <summary>
        /// Caches name, country and buyer level under aliId for later lookups by
        /// DecodeMessage4alibaba. A missing buyerLevelDTO makes the index throw.
        /// </summary>
        private void NewDecodeMessage4alibaba(Newtonsoft.Json.Linq.JObject jt)
        {
            string nickName = (string)jt["userName"];
            string country = (string)jt["country"];
            string level = (string)((Newtonsoft.Json.Linq.JObject)jt["buyerLevelDTO"])["name"];
            string aliid = (string)jt["aliId"];
            UserData userData = new UserData() { Name = nickName, Country = country, Level = level };
            userDataCache.UpdateUserData(aliid, userData);
        }

        /// <summary>
        /// Unwraps two layers of JSON strings: content is parsed, and its text field is parsed
        /// again. Only a character value whose text is "1005" is forwarded as a chat; other values
        /// and a missing character produce nothing.
        /// </summary>
        private void DecodeMessage4baidu(Newtonsoft.Json.Linq.JObject jt)
        {
            var content = jt["content"].ToString();

            Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Parse(((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(content))["text"].ToString());

            var character = data["character"];
            if (character is null)
            {
                return;
            }
            // Compares the token's text, so the number 1005 and the string "1005" both match.
            if (character.ToString() == "1005")
            {

                string chatContent = (string)data["content"];
                string nickname = (string)data["name"];
                FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.baidu);
                chatMessage.setChatInfo(nickname, chatContent, false);
                var jsondata = chatMessage.toFormatDictionary();
                ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
            }

        }

        /// <summary>
        /// Forwards the fromAccountNick and text fields as a chat tagged Live.vip; missing fields
        /// arrive as null. The console labels say "buyin" although the message is tagged Live.vip.
        /// </summary>
        private void DecodeMessage4Vip(Newtonsoft.Json.Linq.JObject comment)
        {
            string nickName = (string)comment["fromAccountNick"];
            string content = (string)comment["text"];
            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.vip);
            chatMessage.setChatInfo(nickName, content, false);
            var jsondata = chatMessage.toFormatDictionary();

            WriteToConsole("buyin nickname", ConsoleColor.Yellow);
            WriteToConsole(nickName, ConsoleColor.Yellow);
            WriteToConsole("buyin content", ConsoleColor.Yellow);
            WriteToConsole(content, ConsoleColor.Yellow);
            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

        }
        /// <summary>
        /// Each byte is written as two lowercase hex digits, so byte 0x0A becomes "0a" and the
        /// string is 32 characters. Empty input still hashes; null input throws from GetBytes.
        /// </summary>
        public static string GetMD5(string myString)
        {
            MD5CryptoServiceProvider fmd5 = new MD5CryptoServiceProvider();
            byte[] byteNew = Encoding.UTF8.GetBytes(myString);
            byte[] byteMD5 = fmd5.ComputeHash(byteNew);
            // Starts as null; string concatenation treats null as empty, so after the first byte
            // it holds two hex digits.
            string sMD5 = null;
            for (int i = 0; i < byteMD5.Length; i++)
            {
                sMD5 += byteMD5[i].ToString("x2");
            }
            return sMD5;

        }

        /// <summary>
        /// Forwards nick_name and content as a chat tagged Live.buyin, logging both fields first.
        /// </summary>
        private void DecodeMessage4buyin(Newtonsoft.Json.Linq.JObject comment)
        {
            string nickName = (string)comment["nick_name"];
            string content = (string)comment["content"];

            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.buyin);
            chatMessage.setChatInfo(nickName, content, false);
            var jsondata = chatMessage.toFormatDictionary();

            WriteToConsole("buyin nickname", ConsoleColor.Yellow);
            WriteToConsole(nickName, ConsoleColor.Yellow);
            WriteToConsole("buyin content", ConsoleColor.Yellow);

            WriteToConsole(content, ConsoleColor.Yellow);
            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

        }
        /// <summary>
        /// One feed item can carry entry notices in components and a chat in liveMsgInfo, and both
        /// are emitted. When userDataCache holds the sender's aliId, the entity also gets country
        /// and level; otherwise only the name, plus the id for entries.
        /// </summary>
        private void DecodeMessage4alibaba(Newtonsoft.Json.Linq.JObject item)
        {
            Newtonsoft.Json.Linq.JArray components = (Newtonsoft.Json.Linq.JArray)item["components"];
            if (components != null && components.Count > 0)
            {


                foreach (Newtonsoft.Json.Linq.JObject component in components)
                {
                    //promotion  公告 购物车相关
                    Newtonsoft.Json.Linq.JObject data = (Newtonsoft.Json.Linq.JObject)component["data"];
                    // A component without data or origin is skipped; later components and this
                    // item's liveMsgInfo are still read.
                    if (data is null)
                    {
                        // A component without data or origin is skipped, and later components and
                        // this item's liveMsgInfo are still read.
                        continue;
                    }

                    Newtonsoft.Json.Linq.JObject origin = (Newtonsoft.Json.Linq.JObject)data["origin"];
                    if (origin is null)
                    {
                        continue;
                    }
                    // The string cast yields null for a missing key, so such components do not
                    // match.
                    if ((string)origin["noticeBizType"] == "1004") // 进直播间
                    {
                        Newtonsoft.Json.Linq.JObject content = (Newtonsoft.Json.Linq.JObject)origin["content"];
                        string nickName = (string)content["nick"];
                        string aliid = (string)content["aliId"];

                        // A miss yields null and takes the name-and-id form; a hit adds country
                        // and level.
                        UserData? userData = userDataCache.GetUserData(aliid);
                        if (userData == null)
                        {
                            win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.alibabacontent);
                            memberMessageEnt.setDatefoID(nickName, aliid);
                            var memberMessage = memberMessageEnt.toFormatDictionary();
                            ConnectManager.Instance.send(SocketMessage.getSubtitle(memberMessage), true);

                            Console.WriteLine("aliyun 欢迎新人" + memberMessageEnt.toString());
                        }
                        else
                        {
                            win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.alibabacontent);
                            memberMessageEnt.setDateInfoALL(nickName, aliid, userData.Country, userData.Level);
                            var memberMessage = memberMessageEnt.toFormatDictionary();
                            ConnectManager.Instance.send(SocketMessage.getSubtitle(memberMessage), true);
                            Console.WriteLine("aliyun 欢迎新人" + memberMessageEnt.toString());
                        }

                    }
                }
            }

            Newtonsoft.Json.Linq.JObject liveMsgInfo = (Newtonsoft.Json.Linq.JObject)item["liveMsgInfo"];
            if (liveMsgInfo is null)
            {
                return;
            }
            // An empty liveMsgInfo object means the item has no chat.
            if (liveMsgInfo.Count == 0)
            {
                return;
            }


            string nickname = (string)liveMsgInfo["nick"];
            string chatContent = (string)liveMsgInfo["title"];
            // Unlike the string casts above, ToString throws if aliId is missing.
            string chatAliId = liveMsgInfo["aliId"].ToString();

            UserData? chatUserData = userDataCache.GetUserData(chatAliId);

            if (chatUserData == null)
            {
                FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.alibabacontent);
                chatMessage.setChatInfo(nickname, chatContent, false);

                var jsondata = chatMessage.toFormatDictionary();

                WriteToConsole(chatMessage.toString(), ConsoleColor.Yellow);


                ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

            }
            else
            {
                FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.alibabacontent);
                // This overload also takes aliId, country and level from the cached audience
                // entry.
                chatMessage.setChatInfo(nickname, chatContent, false, chatAliId, chatUserData.Country, chatUserData.Level);

                var jsondata = chatMessage.toFormatDictionary();

                WriteToConsole(chatMessage.toString(), ConsoleColor.Yellow);


                ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
            }


        }

        /// <summary>
        /// Forwards publisherNick and content as a chat tagged Live.taobao.
        /// </summary>
        private void DecodeMessage4taobao(Newtonsoft.Json.Linq.JObject comment)
        {
            string nickName = (string)comment["publisherNick"];
            string content = (string)comment["content"];

            FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.taobao);
            chatMessage.setChatInfo(nickName, content, false);
            var jsondata = chatMessage.toFormatDictionary();

            ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
            proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });

        }


        /// <summary>
        /// lastClientMsgId holds only the most recent clientMsgId. Only back-to-back repeats are skipped,
        /// whether they come in this call, from the other list, or from a later poll. Repeats
        /// separated by another message are sent again.
        /// </summary>
        private void DecodeMessage4wixin(Newtonsoft.Json.Linq.JArray msgListdata)
        {
            if (msgListdata is null)
            {
                return;
            }

            // Each message gets three independent checks: type 1 for chat, msgType 20009 for gift,
            // and msgType 10005 for entry. msgType is reused across them, so if msgType is missing
            // the cast throws inside the second try and the value from type is kept. Example:
            // {"type":1} sends a chat, the second cast throws, msgType stays 1 and the third check
            // fails.
            foreach (Newtonsoft.Json.Linq.JObject msg in msgListdata)
            {
                int msgType = 0;
                try
                {
                    msgType = (int)msg["type"];
                    if (msgType == 1)//弹幕
                    {

                        var clientMsgId = msg["clientMsgId"];
                        if (clientMsgId is not null)
                        {
                            if (lastClientMsgId.Equals(clientMsgId.ToString()))
                            {
                                // continue leaves the try and moves to the next message, so the
                                // gift and entry checks are skipped for it.
                                continue;
                            }
                            else
                            {
                                // Only the newest id is kept, so the chat, gift and entry checks
                                // all update and test the same value.
                                lastClientMsgId = clientMsgId.ToString();
                            }
                        }
                        string nickName = (string)msg["nickname"];
                        string content = (string)msg["content"];




                        var finderLiveContact = (Newtonsoft.Json.Linq.JObject)msg["finderLiveContact"];

                        bool isAnchor = false;
                        if (finderLiveContact != null)
                        {
                            var isSelf = finderLiveContact["isSelf"];
                            if (isSelf is not null)
                            {
                                // The bool cast throws if isSelf is not a boolean, and the catch
                                // then drops this chat.
                                isAnchor = (bool)isSelf;
                            }
                        }
                        else
                        {
                            isAnchor = false;
                        }

                        FendaToWin.protos.douyin.entity.ChatMessageEnt chatMessage = new FendaToWin.protos.douyin.entity.ChatMessageEnt((int)Live.weixin);
                        chatMessage.setChatInfo(nickName, content, isAnchor);
                        var jsondata = chatMessage.toFormatDictionary();

                        ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                        var jsonString1 = JsonConvert.SerializeObject(jsondata);
                        proxyDelegateFun(new MessageInfo() { NikeName = chatMessage.NickName, Content = chatMessage.Content });
                    }
                }
                catch (Exception ex)
                {
                }



                try
                {
                    msgType = (int)msg["msgType"];
                    if (msgType == 20009)//礼物
                    {

                        var clientMsgId = msg["clientMsgId"];
                        if (clientMsgId is not null)
                        {
                            if (lastClientMsgId.Equals(clientMsgId.ToString()))
                            {
                                continue;
                            }
                            else
                            {
                                lastClientMsgId = clientMsgId.ToString();
                            }
                        }
                        // Throws if fromUserContact or displayNickname is missing; the catch drops
                        // only the gift.
                        string nickName = ((Newtonsoft.Json.Linq.JObject)msg["fromUserContact"])["displayNickname"].ToString();



                        FendaToWin.protos.douyin.entity.GiftMessageEnt giftMessageEnt = new FendaToWin.protos.douyin.entity.GiftMessageEnt((int)Live.weixin);
                        // The gift text is always the same fixed label, whatever gift was sent.
                        giftMessageEnt.setGiftInfo(nickName, "礼物");
                        var jsondata = giftMessageEnt.toFormatDictionary();

                        ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                        Console.WriteLine("发送礼物数据" + ParseToString(jsondata));

                    }
                }
                catch (Exception ex)
                {
                }




                // Sits outside any try, so a failure in this block escapes the method and is
                // caught by no handler in the shown code.
                if (msgType == 10005)//进入直播间没有关系内容的
                {
                    var clientMsgId = msg["clientMsgId"];
                    if (clientMsgId is not null)
                    {
                        if (lastClientMsgId.Equals(clientMsgId.ToString()))
                        {
                            continue;
                        }
                        else
                        {
                            lastClientMsgId = clientMsgId.ToString();
                        }
                    }
                    string nickName = (string)msg["nickname"];
                    win.protos.douyin.entity.MemberMessageEnt memberMessageEnt = new win.protos.douyin.entity.MemberMessageEnt((int)Live.weixin);
                    memberMessageEnt.setDatefo(nickName);
                    var jsondata = memberMessageEnt.toFormatDictionary();
                    ConnectManager.Instance.send(SocketMessage.getSubtitle(jsondata), true);
                    Console.WriteLine("微信 欢迎新人" + memberMessageEnt.toString());

                }


            }


        }



        /// <summary>
        /// Builds "key=value&amp;..." with keys sorted by the default string comparer, skipping
        /// pairs whose key or value text is empty. Example: {b:2, a:1} gives "a=1&amp;b=2". A null
        /// value throws on ToString, and if every pair is skipped the final Substring gets length
        /// -1 and throws.
        /// </summary>
        public static string ParseToString(IDictionary<string, object> parameters)
        {
            //第一步：按参数名的字典顺序排序
            IEnumerator<KeyValuePair<string, object>> dem = new SortedDictionary<string, object>(parameters).GetEnumerator();
            StringBuilder query = new StringBuilder("");
            while (dem.MoveNext())
            {
                string key = dem.Current.Key;
                string value = dem.Current.Value.ToString();
                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
                {
                    query.Append(key).Append("=").Append(value).Append("&");
                }
            }
            // Drops the trailing "&".
            return query.ToString().Substring(0, query.Length - 1);
        }



        /// <summary>
        /// Attached in StartProxy but has no body.
        /// </summary>
        private async Task OnAfterResponse(object sender, SessionEventArgs e)
        {
        }




        /// <summary>
        /// Allows overriding default certificate validation logic
        /// </summary>
        public Task OnCertificateValidation(object sender, CertificateValidationEventArgs e)
        {
            // set IsValid to true/false based on Certificate Errors
            if (e.SslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                e.IsValid = true;

            // With no policy errors the certificate is accepted; otherwise IsValid keeps whatever
            // value the event args already held.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Allows overriding default client certificate selection logic during mutual authentication
        /// </summary>
        public Task OnCertificateSelection(object sender, CertificateSelectionEventArgs e)
        {
            // set e.clientCertificate to override
            return Task.CompletedTask;
        }








        private async Task MultipartRequestPartSent(object sender, MultipartRequestPartSentEventArgs e)
        {
            var session = (SessionEventArgs)sender;
        }


        /// <summary>
        /// Chosen when no colour argument is given. The message is only queued; ListenToConsole
        /// prints it later, and only if it has a colour.
        /// </summary>
        private void WriteToConsole(string message, ConsoleColor? consoleColor = null)
        {
            consoleMessageQueue.Enqueue(new Tuple<ConsoleColor?, string>(consoleColor, message));
        }

        /// <summary>
        /// Polls the queue on a thread-pool task started by the constructor. It prints one message
        /// per pass and sleeps 50 ms when the queue is empty, until the token is cancelled.
        /// </summary>
        private async Task ListenToConsole()
        {
            while (!CancellationToken.IsCancellationRequested)
            {
                if (consoleMessageQueue.TryDequeue(out var result))
                {
                    var (consoleColor, message) = result;
                    if (consoleColor is null)
                    {
                        // Messages queued without a colour are dequeued and not printed.
                        continue;
                    }

                    var oldColor = Console.ForegroundColor;
                    Console.ForegroundColor = (ConsoleColor)consoleColor;
                    Console.WriteLine(message);
                    // The previous colour is restored after each queued message.
                    Console.ForegroundColor = oldColor;
                }
                else
                {
                    await Task.Delay(50);
                }
            }
        }

        public void setCallBack(Action<MessageInfo> proxyDelegateFunc)
        {
            // Must be set before decoding starts, since every chat path calls this delegate
            // without a null check.
            proxyDelegateFun = proxyDelegateFunc;
        }
        public void setListener(IProxyControllerCallback listener)
        {
            // The listener receives the login signals and the event-stream signal from OnResponse.
            this.listener = listener;
        }

        //使用者需要继承实现该接口
        public interface IProxyControllerCallback
        {
            void CallbackMethod1(string message);
            /// <summary>
            /// Called with 1 when a known login or verify response passes through OnResponse.
            /// </summary>
            void Loign(int value);
            /// <summary>
            /// Called when a message/subscribe response arrives as text/event-stream.
            /// </summary>
            void cpmu();
        }
    }
}
