/*
 * Wraps a BestHTTP WebSocket that carries text-to-speech requests and replies. Init builds and
 * opens the socket and wires its events. Open, close and error are reported through
 * OnStatusChanged, and each text message is deserialized into XFVoiceResult and handed to
 * OnVoiceReceived. The XF classes are plain JSON shapes: XFVoiceData matches the outgoing request,
 * and Send takes an already-serialized string.
 */
using UnityEngine;
using BestHTTP.WebSocket;
using System;
using Newtonsoft.Json;

public class XFTTSCommon
{
    public string app_id;
}
public class XFTTSBusiness
{
    public string aue;
    public string tte;
    public string vcn;
    public int volume;
    public int speed;
}
public class XFTTSData
{
    public int status;
    public string text;
}
public class XFVoiceData
{
    public XFTTSCommon common;
    public XFTTSBusiness business;
    public XFTTSData data;
}

//接收数据
public class XFVoiceResultData
{
    public string audio;
    public string ced;
    public int status;
}
public class XFVoiceResult
{
    public int code;
    public string message;
    public string sid;
    public XFVoiceResultData data;
}
public class XunfeiWebSocket 
{
    public const string TAG = "XFWebSocket ";
    public event Action<XFStatus> OnStatusChanged;
    public event Action<XFVoiceResult> OnVoiceReceived;
    private WebSocket webSocket;

    public void Close()
    {
        CommonUtil.LogInfo("XFWebSocket Close");
        if (webSocket != null)
        {
            webSocket.Close();
        }
    }
    public void Init(string wssDddress)
    {
        CommonUtil.LogInfo("XFWebSocket Init:"+ wssDddress);
        // Create the WebSocket instance
        webSocket = new WebSocket(new Uri(wssDddress));

        // Subscribe to the WS events
        webSocket.StartPingThread = true;
        if (BestHTTP.HTTPManager.Proxy != null)
        {
            webSocket.OnInternalRequestCreated = (webSocket, internalRequest) =>
            {
                // Each internal request gets its own proxy built from the global HTTPManager
                // proxy's address and credentials.
                internalRequest.Proxy = new BestHTTP.HTTPProxy(BestHTTP.HTTPManager.Proxy.Address, BestHTTP.HTTPManager.Proxy.Credentials, false);
            };
        }
        webSocket.OnOpen += OnOpen;
        webSocket.OnMessage += OnMessageReceived;
        webSocket.OnClosed += OnClosed;
        webSocket.OnError += OnError;

        // Start connecting to the server
        webSocket.Open();

    }
    public void OnOpen(WebSocket ws)
    {
        CommonUtil.LogInfo("XFWebSocket OnOpen: ");
        OnStatusChanged(XFStatus.Connect);
    }

    private void OnMessageReceived(WebSocket ws, string message)
    {
        CommonUtil.LogInfo("XFWebSocket OnMessageReceived: " + message);
        // Field names in the result classes must match the reply's JSON keys for Newtonsoft to
        // fill them.
        var data = JsonConvert.DeserializeObject<XFVoiceResult>(message);
        OnVoiceReceived(data);
    }
    public void Send(string msg)
    {
        if (webSocket != null)
        {
            CommonUtil.LogInfo("XFWebSocket Send: " + msg);
            webSocket.Send(msg);
        } 
    }
    public void OnClosed(WebSocket ws, UInt16 code, string message)
    {
        CommonUtil.LogInfo(TAG + $"OnClosed! - code: {code} - message: {message}");
        // Clearing the reference makes later Send and Close calls do nothing until Init runs
        // again.
        webSocket = null;
        OnStatusChanged(XFStatus.Closed);
    }
    // Event received when the WebSocket signals an internal error
    private void OnError(WebSocket ws, string error)
    {
        CommonUtil.LogError($"XFWebSocket WebSocket Error! - error: {error} ======");
        OnStatusChanged(XFStatus.Error);
    }

}
