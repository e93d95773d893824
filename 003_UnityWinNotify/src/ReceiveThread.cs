using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal class ReceiveThread
{
    private const string rootName = "[ReceiveThread]";
    private static ReceiveThread _instance;
    private string clientIpMsg = string.Empty;
    private CountdownEvent countdownEvent;
    private ConnectHelper connectHelper;
    private PackageMonitor packageMonitor;

    public ReceiveThread(ConnectHelper connectHelper, PackageMonitor packageMonitor)    {
        this.connectHelper = connectHelper;
        this.packageMonitor = packageMonitor;
    }

    internal void setCountdown(CountdownEvent countdownEvent)    {
        this.countdownEvent = countdownEvent;
    }

    /// <summary>
    /// socket开启，启动连接线程
    /// </summary>
    public void StartTask()    {
        Task.Run(ConnectTask);

    }

    /// <summary>
    /// Blocks until the shared countdown is signalled, then keeps reading while a client socket
    /// exists. A closed peer or any exception ends the loop for good.
    /// </summary>
    async Task ConnectTask()    {
        countdownEvent.Wait();
        bool isClosed = false;
        const int bufferSize = 8192;
        ArraySegment<byte> bufferSegment = new ArraySegment<byte>(new byte[bufferSize]);
        MemoryStream recStream = new MemoryStream();

        while (!isClosed)
        {
            if (connectHelper.socketClienCon != null)
            {
                Byte[] recvBytes = new byte[1024];
                try
                {
                    int bytes = connectHelper.socketClienCon.Receive(recvBytes);
                    // Zero bytes means the peer closed the connection.
                    if (bytes == 0)
                    {
                        break;

                    }
                    string msg = string.Format("【收到 ← 来自：{0}】：{1}", clientIpMsg, Encoding.ASCII.GetString(recvBytes, 0, bytes));
                    Byte[] buff = new byte[1024];
                    // The handshake reply is built from this second read, not the first. Both
                    // reads block until data arrives.
                    int i = connectHelper.socketClienCon.Receive(buff);
                    string ss = Encoding.UTF8.GetString(buff, 0, i);
                    Console.WriteLine(ss);
                    string[] strArray = ss.Split('\n');
                    string secWebSocketKey = "";
                    foreach (var item in strArray)
                    {
                        // Header names match exactly and case-sensitively. If the key header is
                        // missing, the key stays empty and a reply is still sent.
                        string[] items = item.Split(':');
                        if (items[0] == "Sec-WebSocket-Key")
                        {
                            secWebSocketKey = items[1].Trim();
                        }

                    }

                    ss = secWebSocketKey;
                    //文本内容 +固定字符
                    var buffer = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(ss + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"));
                    //SHA1哈希 转base64
                    string base64 = Convert.ToBase64String(buffer);
                    //构建返回信息
                    string rs = "";
                    rs += "HTTP/1.1 101 Switching Protocols" + Environment.NewLine;
                    rs += "Upgrade: websocket" + Environment.NewLine;
                    rs += "Connection: Upgrade" + Environment.NewLine;
                    // Environment.NewLine is CRLF on Windows, as HTTP header lines need. The extra
                    // blank line ends the headers; without it the client keeps waiting.
                    rs += "Sec-WebSocket-Accept: " + base64 + Environment.NewLine + Environment.NewLine;
                    //发送握手响应
                    connectHelper.socketClienCon.Send(Encoding.UTF8.GetBytes(rs));
                    Console.WriteLine(rs);

                }
                catch (Exception e)
                {
                    Console.WriteLine(string.Format("接收客户端消息异常1，错误原因：{0}", e.Message.ToString()));
                    break;
                }
            }
        }
    }
}
