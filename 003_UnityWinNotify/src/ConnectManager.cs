/*
 * Sets up one client-server session and queues outgoing messages on it. start takes the shared
 * PackageMonitor, ConnectHelper and HeartBeatThread instances and builds a send task and a receive
 * task around them. All of them share one CountdownEvent with a count of one, and the send and
 * receive tasks wait on it before doing any work. send wraps a message and its reply callback in a
 * SendBuffer for the send task, and stop closes the ConnectHelper.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public class ConnectManager
{
    private PackageMonitor packageMonitor;
    private HeartBeatThread heartBeatThread;
    private SendThread sendThread;
    private ReceiveThread receiveThread;
    private CountdownEvent countdownEvent;
    private ConnectHelper connectHelper;
    private IPEndPoint ipe;
    private UnityWinNotify.MainForm mf;
    public ConnectManager(IPEndPoint ipe, UnityWinNotify.MainForm mainForm)
	{
        this.ipe = ipe;
        mf = mainForm;
    }

    public void start()
    {
        packageMonitor = PackageMonitor.Instance;
        connectHelper = ConnectHelper.Instance;
        heartBeatThread = HeartBeatThread.Instance;
        sendThread = new SendThread(connectHelper, packageMonitor);
        receiveThread = new ReceiveThread(connectHelper, packageMonitor);
        // Every setCountdown call must come before the StartTask calls below, because the send and
        // receive tasks call Wait on this field as soon as they begin.
        countdownEvent = new CountdownEvent(1);
        connectHelper.setCountdown(countdownEvent);
        connectHelper.setMainUi(mf);
        receiveThread.setCountdown(countdownEvent);
        sendThread.setCountdown(countdownEvent);
        heartBeatThread.setCountdown(countdownEvent);
        connectHelper.StartTask(ipe);
        sendThread.StartTask();
        heartBeatThread.Start();
        receiveThread.StartTask();
        packageMonitor.StartTask();
    }

    /// <summary>
    /// Needs start first, since sendThread is created there. With a null callback, no reply is
    /// tracked for the message.
    /// </summary>
    public void send(SocketMessage msg, Action<Dictionary<string, string>> response)    {
        SendBuffer buffer = wrapJuanMessage(msg, response);
        sendThread.pushTask(buffer);
    }

    private SendBuffer wrapJuanMessage(SocketMessage msg, Action<Dictionary<string, string>> response)    {
        return new SendBuffer()
        {
            message = msg,
            response = response
        };
    }


    private void Update()    {
    }

    public void stop()    {
        if (connectHelper != null)        {
            connectHelper.close();
        }
    }
}
