/*
 * Reads frames from the main link's socket and routes each complete JSON text message. After the
 * connect event, the loop calls ReceiveAsync only while ConnectManager's state is Open, and builds
 * each message in a MemoryStream across frames. Ping replies refresh the heartbeat clock. A
 * relation success sends a follow-up command, and a type 0 response sends an acknowledgement.
 * Notices of type 99 and responses of types 50 and 45 go to the pending buffer whose action equals
 * that type, through its callback. A close frame or a WebSocketException ends the loop; other
 * exceptions are logged and reading goes on.
 */
using FendaTo.Spider.netHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class ReceiveThread
    {

        private static ReceiveThread _instance;

        private ConnectHelper connectHelper;

        private PackageMonitor packageMonitor;

        private CountdownEvent countdownEvent;

        private HeartBeatThread heartBeatThread;
        /// <summary>
        /// Set by a close frame, a WebSocketException or destoryThread. It is checked only at the
        /// top of each pass, so a ReceiveAsync already waiting is not interrupted.
        /// </summary>
        private bool isClosed = false;

        private Logger logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// heartBeatThread must be the instance whose clock SendTask watches, which is why
        /// ConnectManager passes the one it has just built.
        /// </summary>
        public ReceiveThread(ConnectHelper connectHelper, PackageMonitor packageMonitor, HeartBeatThread heartBeatThread)
        {
            this.connectHelper = connectHelper;
            this.packageMonitor = packageMonitor;
            this.heartBeatThread = heartBeatThread;
        }

        public void StartTask()
        {
            // Fire-and-forget: the async void method keeps running on the pool after this returns.
            Task.Run(ConnectTaskUniTask);
        }

        internal void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }

        public void WriteToConsole(string message, ConsoleColor consoleColor)
        {
            var previousForegroundColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(message);
            Console.ForegroundColor = previousForegroundColor;
        }

        private async void ConnectTaskUniTask()
        {
            logger.Error("ConnectHelper ReceiveThread start");
            // Blocks a pool thread until ConnectHelper's Signal.
            countdownEvent.Wait();
            logger.Error("ConnectHelper ReceiveThread started");

            // One 8192-byte buffer is reused for every frame. A longer message arrives in several
            // frames and is put together in ms.
            var segment = new ArraySegment<byte>(new byte[8192]);
            var ms = new MemoryStream();
            while (!isClosed)
            {
                // The state check comes before each receive, so ReceiveAsync is called only on an
                // Open link. Otherwise the loop goes round again at once, without sleeping.
                if (ConnectManager.Instance.state == WebSocketState.Open)
                {
                    try
                    {
                        WebSocketReceiveResult result = await connectHelper.socket.ReceiveAsync(segment, CancellationToken.None);
                        SocketMessage socketMessage = new SocketMessage();
                        socketMessage.data = result;
                        // Only the first result.Count bytes of the segment are new; the rest of
                        // the array still holds older data.
                        ms.Write(segment.Array, 0, result.Count);

                        // A message is handled only on its last frame. For example, a 20000-byte
                        // text arrives in frames of at most 8192 bytes and is parsed once all
                        // 20000 are in ms.
                        if (result.EndOfMessage)
                        {
                            byte[] buff = ms.ToArray();
                            // The stream is reset before parsing, so a parse failure below cannot
                            // carry this message into the next one.
                            ms.SetLength(0);

                            {
                                switch (result.MessageType)
                                {
                                    case WebSocketMessageType.Text:
                                        {
                                            // Decoding waits for the last frame, so a multibyte
                                            // UTF-8 character split across frames is decoded
                                            // whole.
                                            string mesData = Encoding.UTF8.GetString(buff);

                                            // JObject.Parse throws on text that is not a JSON
                                            // object. The general catch logs that, and reading
                                            // goes on.
                                            JObject jsonObject = JObject.Parse(mesData);
                                            // A null result ends the whole receive loop; a notice
                                            // or response without data is skipped.
                                            if (jsonObject == null)
                                                return;


                                            // The continue statements in this block continue the
                                            // while loop, skipping to the next receive. A ping
                                            // reply marks the link alive for HeartBeatThread,
                                            // which calls reLogin after more than 10 seconds
                                            // without one.
                                            if ("user.ping" == jsonObject["cmd"]?.ToString())
                                            {
                                                heartBeatThread.updateTime();
                                                continue;
                                            }

                                            // Messages are sorted by method first, then by cmd or
                                            // data.interact_type. A message that matches no branch
                                            // reaches the break and is dropped.
                                            if (jsonObject["method"]?.ToString() == "spiderRelation")
                                            {
                                                // On system.success for spiderRelation, answers with
                                                // the code-1000 command through the manager's send
                                                // queue.
                                                if (jsonObject["cmd"]?.ToString() == "system.success")
                                                {
                                                    ConnectManager.Instance.send(SocketMessage.getCode1000Cmd());
                                                    continue;
                                                }
                                            }
                                            else if (jsonObject["method"]?.ToString() == "noticeSpider")
                                            {
                                                if (jsonObject["data"] == null)
                                                    continue;

                                                // Only interact_type 99 with code 20001 is acted on.
                                                // Any other notice falls through to the break and is
                                                // dropped.
                                                if (jsonObject["data"]["interact_type"]?.ToString() == "99" && jsonObject["data"]["code"]?.ToString() == "20001")
                                                {
                                                    // Looked up by the action string "99". If no buffer
                                                    // is waiting for that action, the notice is dropped.
                                                    var sendBuffer = packageMonitor.preReceiveAction(jsonObject["data"]["interact_type"]?.ToString());
                                                    if (sendBuffer == null)
                                                        continue;

                                                    // close_date, or null when the field is absent, is
                                                    // passed as the success value.
                                                    var data = jsonObject["data"]["close_date"]?.ToString();
                                                    var map = new Dictionary<string, string>();
                                                    map.Add("success", data);
                                                    sendBuffer.response.Invoke(map);
                                                    continue;
                                                }
                                            }
                                            else if (jsonObject["method"]?.ToString() == "sendResponse")
                                            {
                                                if (jsonObject["data"] == null)
                                                    continue;

                                                // Every sendResponse that carries data is printed in
                                                // red before it is routed.
                                                WriteToConsole(@"websocket "+mesData, ConsoleColor.Red);

                                                // Type 0 needs no pending buffer; it is answered
                                                // with the OK command.
                                                if (jsonObject["data"]["interact_type"]?.ToString() == "0")
                                                {
                                                    ConnectManager.Instance.send(SocketMessage.getOKCmd());
                                                    continue;
                                                }
                                                else if (jsonObject["data"]["interact_type"]?.ToString() == "50")
                                                {
                                                    var sendBuffer = packageMonitor.preReceiveAction(jsonObject["data"]["interact_type"]?.ToString());
                                                    if (sendBuffer == null)
                                                        continue;

                                                    // A missing content field throws here. The general
                                                    // catch logs it, and the message is dropped without
                                                    // a callback.
                                                    var data = jsonObject["data"]["content"].ToString();

                                                    var map = new Dictionary<string, string>();
                                                    try
                                                    {
                                                        // uuid is optional and is added only when present,
                                                        // so the callback map holds "success" and, if sent,
                                                        // "uuid".
                                                        var uuid = jsonObject["data"]["uuid"];
                                                        if (uuid != null)
                                                        {
                                                            string uuid_str = uuid.ToString();
                                                            map.Add("uuid", uuid_str);
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                    }
                                                 
                                                    map.Add("success", data);
                                                    sendBuffer.response.Invoke(map);
                                                    continue;
                                                }
                                                else if (jsonObject["data"]["interact_type"]?.ToString() == "45")
                                                {
                                                    // If the monitor is null, return exits the whole
                                                    // receive method, not just this message.
                                                    if (packageMonitor == null)
                                                        return;

                                                    var sendBuffer = packageMonitor.preReceiveAction(jsonObject["data"]["interact_type"]?.ToString());
                                                    if (sendBuffer == null)
                                                        continue;

                                                    var data = jsonObject["data"]["content"].ToString();
                                                    logger.Error("ReceiveThread content:{content}", data);
                                                  
                                                    var map = new Dictionary<string, string>();
                                                    try
                                                    {
                                                        var uuid = jsonObject["data"]["uuid"];
                                                        if (uuid != null)
                                                        {
                                                            string uuid_str = uuid.ToString();
                                                            map.Add("uuid", uuid_str);
                                                        }
                                                    }catch(Exception e) 
                                                    { 
                                                    }
                                                    map.Add("success", data);
                                                    sendBuffer.response.Invoke(map);
                                                    continue;
                                                }
                                            }
                                        }
                                        break;
                                    // A close frame sets isClosed, so the loop ends after this
                                    // pass. The socket itself is not closed here.
                                    case WebSocketMessageType.Close:
                                        isClosed = true;
                                        break;
                                }
                            }
                        }
                    }
                    catch (WebSocketException e)
                    {
                        // A WebSocketException stops this loop for good. A new receive task comes
                        // only from a later login.
                        isClosed = true;
                        logger.Error("ReceiveThread Exception:{e}", e.ToString());
                    }
                    catch (Exception e)
                    {
                        // Other errors, such as bad JSON or a missing field, are logged and the
                        // loop keeps reading.
                        logger.Error("ReceiveThread Exception:{e}", e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect at the next loop check. A receive already waiting is not cancelled.
        /// </summary>
        public void destoryThread()
        {
            isClosed = true;
        }
    }
}
