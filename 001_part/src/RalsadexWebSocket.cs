/*
 * Wraps a BestHTTP WebSocket for the realtime text stream. Init opens a connection only when none
 * exists or the last one is Closed, and the event handlers log and set HasError on close or error.
 * Incoming JSON messages that report text finished or an error set RealtimeController's
 * SendTextSwitch, and opening while text drive is on does the same. The send methods do nothing
 * while no socket has been created.
 */
using System;
using BestHTTP;
using BestHTTP.WebSocket;
using UnityEngine;

public class RalsadexWebSocket
{

	public const string TAG = "RalsadexWebSocket ";
	
	WebSocket webSocket;

	public bool HasError
	{
		get;
		private set;
	}
	
	public WebSocketStates Status
	{
		get
		{
			if (webSocket == null)
			{
				return WebSocketStates.Unknown;
			}
			
			return webSocket.State;
		}
	}
	
	public void Close()
	{
		CommonUtil.LogInfo("RalsadexWebSocket Close");
		if (webSocket != null)
		{
			webSocket.Close();
		}
	}

	public void Init(string wssDddress)
	{
		CommonUtil.LogInfo($"RalsadexWebSocket Init:{wssDddress}");
		// A socket that is connecting, open or closing makes Init return at once, even when the
		// address differs.
		if (webSocket != null)
		{
			if (webSocket.State == WebSocketStates.Closed)
			{
				// 可复用
				webSocket = null;
			}
			else
			{
				// 未关闭不可复用
				CommonUtil.LogInfo("RalsadexWebSocket Last connect not closed! ");
				return;
			}
		}

		//开始新的连接
		HasError = false;
		webSocket = new WebSocket(new Uri(wssDddress));
		webSocket.StartPingThread = true;
		// When a global proxy is set, each internal request the socket makes gets a new HTTPProxy
		// built from that proxy's address and credentials.
		if (HTTPManager.Proxy != null)
			webSocket.OnInternalRequestCreated = (ws, internalRequest) => internalRequest.Proxy = new HTTPProxy(HTTPManager.Proxy.Address, HTTPManager.Proxy.Credentials, false);
		// Handlers are attached before Open, so no event from the new socket is missed.
		webSocket.OnOpen += OnOpen;
		webSocket.OnMessage += OnMessageReceived;
		webSocket.OnClosed += OnClosed;
		webSocket.OnError += OnError;
		webSocket.Open();
	}
	
	
	
	public void OnOpen(WebSocket ws)
	{
		CommonUtil.LogInfo("RalsadexWebSocket OnOpen: ");
		if(RealtimeController.Instance.TextDrive)
		{
			RealtimeController.Instance.SendTextSwitch = true;
		}
	}
	
	private void OnMessageReceived(WebSocket ws, string message)
	{
		CommonUtil.LogInfo($"RalsadexWebSocket OnMessageReceived: {message}");
		LiveStreamPayload<LiveStreamDownPayloadData> responseView = JsonUtility.FromJson<LiveStreamPayload<LiveStreamDownPayloadData>>(message);
		// Messages with a non-zero header code are ignored. For example, code 0 with SpeakStatus
		// "TextOver", or code 0 with any ErrorCode other than "0", releases the next text.
		if (responseView.Header.Code == 0)
		{
			if (responseView.Payload.SpeakStatus == "TextOver" || responseView.Payload.ErrorCode != "0")
			{
				//发生错误或者说话结束，均下一条数据
				RealtimeController.Instance.SendTextSwitch = true;
				CommonUtil.LogInfo("Realtime txtdrive TextOver!");
			}
		}
	}
	
	
    public void send(WebsocketStruct sendMsg)
    {
        if (webSocket != null)
        {
	        webSocket.Send(JsonUtility.ToJson(sendMsg));	           
        }
    }
    
	public void sendPcm(string sendPcmStr)
	{
		if (webSocket != null)
		{
			webSocket.Send(sendPcmStr);	           
		}
	}
    
	public void sendStr(string sendStr)
	{
		if (webSocket != null)
		{
			CommonUtil.LogInfo($"RalsadexWebSocket sendStr: {sendStr}");
			webSocket.Send(sendStr);	           
		}
	}

	public void OnClosed(WebSocket ws, UInt16 code, string message)
	{
		CommonUtil.LogInfo(TAG + string.Format("OnClosed! - code: {0} - message: {1}", code, message));
		// A closed link is a lost one: CheckConnectOK opens it again once it reads Closed.
		HasError = true;
	}

	private void OnError(WebSocket ws, string error)
	{
		CommonUtil.LogError($"RalsadexWebSocket WebSocket Error! - error: {error} ======");
		HasError = true;
	}
	/// <summary>
	/// Returns true once a socket object exists, even if it has since closed.
	/// </summary>
	public bool getWebSocket()
	{
		return webSocket != null;
	}
}
