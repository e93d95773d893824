using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityWinNotify;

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
    /// Blocks until the shared countdown is signalled, then gives each client that connects
    /// (socketClienCon holds the newest) a read loop of its own.
    /// </summary>
    async Task ConnectTask()    {
        countdownEvent.Wait();
        Socket client = null;
        while (true)
        {
            if (connectHelper.socketClienCon != client)
            {
                client = connectHelper.socketClienCon;
                Socket con = client;
                _ = Task.Run(() => ReceiveTask(con));
            }
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Answers the client's handshake, then reads its frames. A closed peer or a socket error
    /// ends the loop for good.
    /// </summary>
    void ReceiveTask(Socket client)    {
        clientIpMsg = client.RemoteEndPoint.ToString();
        Byte[] recvBytes = new byte[1024];
        try
        {
            int bytes = client.Receive(recvBytes);
            // Zero bytes means the peer closed the connection.
            if (bytes == 0)
            {
                return;

            }
            string msg = string.Format("【收到 ← 来自：{0}】：{1}", clientIpMsg, Encoding.ASCII.GetString(recvBytes, 0, bytes));
            // The handshake reply is built from this first read, the client's upgrade request.
            string request = Encoding.UTF8.GetString(recvBytes, 0, bytes);
            Console.WriteLine(request);
            string[] lines = request.Split('\n');
            string secWebSocketKey = "";
            foreach (var line in lines)
            {
                // Header names match exactly and case-sensitively. If the key header is
                // missing, the key stays empty and a reply is still sent.
                string[] parts = line.Split(':');
                if (parts[0] == "Sec-WebSocket-Key")
                {
                    secWebSocketKey = parts[1].Trim();
                }

            }

            //文本内容 +固定字符
            var buffer = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(secWebSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"));
            //SHA1哈希 转base64
            string base64 = Convert.ToBase64String(buffer);
            //构建返回信息
            string rs = "";
            rs += "HTTP/1.1 101 Switching Protocols\r\n";
            rs += "Upgrade: websocket\r\n";
            rs += "Connection: Upgrade\r\n";
            // HTTP header lines end in CRLF on every system. The extra blank line ends the
            // headers; without it the client keeps waiting.
            rs += "Sec-WebSocket-Accept: " + base64 + "\r\n\r\n";
            //发送握手响应
            client.Send(Encoding.UTF8.GetBytes(rs));
            Console.WriteLine(rs);

            while (true)
            {
                int opcode;
                byte[] payload = readFrame(client, out opcode);
                // A close frame ends the reads; only text frames carry messages.
                if (opcode == 8)
                {
                    break;
                }
                if (opcode == 1)
                {
                    try
                    {
                        handleMessage(client, Encoding.UTF8.GetString(payload));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(string.Format("处理客户端消息异常，错误原因：{0}", e.Message));
                    }
                }
            }
            client.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine(string.Format("接收客户端消息异常1，错误原因：{0}", e.Message));
        }
    }

    /// <summary>
    /// A reply to a message sent with ConnectManager.send goes to the callback registered with
    /// it. Anything else is a request: it is carried out and answered with its action and id.
    /// </summary>
    private void handleMessage(Socket client, string mesData)    {
        Console.WriteLine(mesData);
        SocketMessage mes = new SocketMessage();
        mes.action = JsonConvert.DeserializeObject<SocketMessage.ActionEntity>(mesData);
        SendBuffer sendBuffer = packageMonitor.preReceive(mes);
        if (sendBuffer != null)
        {
            sendBuffer.response(mes.action.data);
            return;
        }
        bool success = false;
        try
        {
            success = carryOut(client, mes);
        }
        catch (Exception e)
        {
            Console.WriteLine(mes.action.action + " error:" + e.Message);
        }
        connectHelper.sendFrame(client, SocketMessage.getReply(mes.action, success).toByteData());
    }

    private bool carryOut(Socket client, SocketMessage mes)    {
        Dictionary<string, string> data = mes.action.data;
        switch (mes.action.action)
        {
            case SocketMessage.CLOSE_SPIDER:
                // The spider's notify link connects after the studio, so it is the newest client;
                // while none is connected the studio is the newest and is answered False.
                if (connectHelper.socketClienCon == client)
                {
                    return false;
                }
                connectHelper.sendFrame(connectHelper.socketClienCon, mes.toByteData());
                return true;
            case SocketMessage.QUERY_VCARD_STATUS:
                return AudioManager.Instance.CheckVCardIsDef();
            case SocketMessage.SWITCH_AUDIO:
                return AudioManager.Instance.SwitchAudioOuput(data["processId"], bool.Parse(data["on"]) ? AudioManager.VCARD_NAME : "");
            case SocketMessage.OPEAN_CAMERA:
                return ExeUtil.OpeanCamera(data["screenMode"]);
            case SocketMessage.CLOSE_CAMERA:
                return ExeUtil.CloseCamera();
            case SocketMessage.OPEAN_IAT_ONLINE_RECORD:
                return ExeUtil.OpeanIatOnlineRecord(data["studio_id"], data["token"], data["dialogue_arousal_word"], data["ws_path"]);
            case SocketMessage.CLOSE_IAT_ONLINE_RECORD:
                return ExeUtil.CloseIatOnlineRecord();
        }
        return false;
    }

    /// <summary>
    /// Reads one client frame and returns its payload unmasked (client frames are masked, RFC 6455).
    /// </summary>
    private static byte[] readFrame(Socket client, out int opcode)    {
        byte[] head = receive(client, 2);
        opcode = head[0] & 0x0F;
        long length = head[1] & 0x7F;
        if (length >= 126)
        {
            byte[] extended = receive(client, length == 126 ? 2 : 8);
            length = 0;
            foreach (byte b in extended)
            {
                length = length << 8 | b;
            }
        }
        byte[] mask = (head[1] & 0x80) != 0 ? receive(client, 4) : new byte[4];
        byte[] payload = receive(client, (int)length);
        for (int i = 0; i < payload.Length; i++)
        {
            payload[i] ^= mask[i % 4];
        }
        return payload;
    }

    private static byte[] receive(Socket client, int count)    {
        byte[] buffer = new byte[count];
        for (int read = 0; read < count;)
        {
            int bytes = client.Receive(buffer, read, count - read, SocketFlags.None);
            // Zero bytes means the peer closed the connection.
            if (bytes == 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }
            read += bytes;
        }
        return buffer;
    }
}
