/*
 * Reads the notify socket after ConnectHelperNofity connects, assembling frames into whole
 * messages in a MemoryStream. Each complete text message is logged and parsed as JSON, and an
 * action of CloseSpider ends the process through Environment.Exit(0). A close frame ends the loop.
 * Any exception is logged, the partial buffer is cleared, and reading goes on.
 */
using FendaTo.Spider.netHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FendaTo.Spider.netHub
{
    class ReceiveThreadNofity
    {

        private static ReceiveThread _instance;

        private ConnectHelperNofity connectHelper;
        private PackageMonitorNofity packageMonitor;

        private CountdownEvent countdownEvent;

        private Logger logger = LogManager.GetCurrentClassLogger();



        public ReceiveThreadNofity(ConnectHelperNofity connectHelper, PackageMonitorNofity packageMonitor)
        {
            this.connectHelper = connectHelper;
            this.packageMonitor = packageMonitor;
        }

        public void StartTask()
        {
            Task.Run(ConnectTaskUniTask);
        }

        internal void setCountdown(CountdownEvent countdownEvent)
        {
            this.countdownEvent = countdownEvent;
        }

        private async void ConnectTaskUniTask()
        {
            logger.Error("ConnectHelper ReceiveThread start");
            // Blocks until the notify helper signals its connect through the event given by
            // setCountdown.
            countdownEvent.Wait();
            logger.Error("ConnectHelper ReceiveThread started");

            // A local variable, so unlike in the main receive task nothing outside this method can
            // stop the loop; only a close frame does.
            bool isClosed = false;
            // An 8192-byte frame buffer; larger messages span several reads.
            var segment = new ArraySegment<byte>(new byte[8192]);
            var ms = new MemoryStream();
            while (!isClosed)
            {
                // Checks the notify link's state, which ConnectHelperNofity sets on connect.
                if (ConnectManagerNofity.Instance.state == WebSocketState.Open)
                {
                    try
                    {
                        WebSocketReceiveResult result = await connectHelper.socket.ReceiveAsync(segment, CancellationToken.None);
                        SocketMessage socketMessage = new SocketMessage();
                        socketMessage.data = result;
                        // Appends only this frame's result.Count bytes.
                        ms.Write(segment.Array, 0, result.Count);

                        if (result.EndOfMessage)
                        {
                            byte[] buff = ms.ToArray();
                            // Cleared before parsing, so each text message is parsed on its own.
                            ms.SetLength(0);

                            {
                                switch (result.MessageType)
                                {
                                    case WebSocketMessageType.Text:
                                        {
                                            string mesData = Encoding.UTF8.GetString(buff);
                                            // Logs every complete text message at error level.
                                            logger.Error("ReceiveThread mesData:{mesData}", mesData);

                                            JObject jsonObject = JObject.Parse(mesData);
                                            if (jsonObject == null)
                                                return;

                                            // The action field is read without ?., so a message
                                            // with no action throws, and the catch below logs it.
                                            if (jsonObject["action"].ToString() == "CloseSpider")
                                            {
                                                // Ends the whole process with exit code 0, not just
                                                // this link; nothing after this line runs.
                                                Environment.Exit(0);
                                            }
                                        }
                                        break;
                                    case WebSocketMessageType.Close:
                                        // A close frame ends the loop after this pass.
                                        isClosed = true;
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("ReceiveThread Exception:{e}", e.ToString());
                        // The part of a message read before the failure is not put before the next.
                        ms.SetLength(0);
                    }
                }
            }
        }
    }
}
