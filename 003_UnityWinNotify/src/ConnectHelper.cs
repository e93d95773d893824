using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The listening side of the local websocket server. Each client that connects is accepted into
/// socketClienCon, which so holds the newest one; the first opens the shared countdown.
/// </summary>
internal class ConnectHelper
{
    private const string rootName = "[ConnectHelper]";
    private static ConnectHelper _instance;
    public Socket socketClienCon;
    private Socket socketServer;
    private CountdownEvent countdownEvent;
    private UnityWinNotify.MainForm mainForm;

    public static ConnectHelper Instance {
        get {
            if (_instance == null)
                CreateInstance();
            return _instance;
        }
    }

    public static void CreateInstance()    {
        _instance = new ConnectHelper();
    }

    internal void setCountdown(CountdownEvent countdownEvent)    {
        this.countdownEvent = countdownEvent;
    }

    internal void setMainUi(UnityWinNotify.MainForm mainForm)    {
        this.mainForm = mainForm;
    }

    public void StartTask(IPEndPoint ipe)    {
        socketServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socketServer.Bind(ipe);
        socketServer.Listen(10);
        Task.Run(AcceptTask);
    }

    /// <summary>
    /// Accepts until close() shuts the listening socket.
    /// </summary>
    void AcceptTask()    {
        try
        {
            while (true)
            {
                socketClienCon = socketServer.Accept();
                mainForm.showConnected(socketClienCon.RemoteEndPoint.ToString());
                if (!countdownEvent.IsSet)
                {
                    countdownEvent.Signal();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(rootName + " accept ended: " + e.Message);
        }
    }

    /// <summary>
    /// Sends data to client as one unmasked text frame, as a server does (RFC 6455).
    /// </summary>
    internal void sendFrame(Socket client, byte[] data)    {
        List<byte> frame = new List<byte> { 0x81 };
        if (data.Length < 126)
        {
            frame.Add((byte)data.Length);
        }
        else if (data.Length <= ushort.MaxValue)
        {
            frame.AddRange(new byte[] { 126, (byte)(data.Length >> 8), (byte)data.Length });
        }
        else
        {
            frame.Add(127);
            for (int i = 7; i >= 0; i--)
            {
                frame.Add((byte)((long)data.Length >> (8 * i)));
            }
        }
        frame.AddRange(data);
        client.Send(frame.ToArray());
    }

    public void close()    {
        socketServer.Close();
        if (socketClienCon != null)
        {
            socketClienCon.Close();
        }
    }
}
