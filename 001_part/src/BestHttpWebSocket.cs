/*
 * Wraps one BestHTTP WebSocket connection and turns incoming JSON frames into work on the main
 * loop. init opens the socket and wires OnOpen, OnMessageReceived, OnClosed and OnError; when
 * asked to register, OnOpen sends a user.mainRelation frame built from stored preferences.
 * OnMessageReceived sorts each frame by its cmd and method. It either acts at once on PlayerPrefs
 * and the views, or sets a string flag, or queues the raw text. Update must be called regularly by
 * the owner; it passes those flags and queued messages on to MainContainer or RoomController and
 * clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BestHTTP;
using BestHTTP.WebSocket;
using RSG;

public class BestHttpWebSocket
{
    public const string TAG = "BestHttpWebSocket ";
    /// <summary>
    /// Set by init and cleared by OnClosed; every send method and getWebSocket test it for null, so
    /// after a close they do nothing until init runs again.
    /// </summary>
    private WebSocket webSocket;

    /// <summary>
    /// Each of these fields is a one-shot flag: OnMessageReceived sets it to a fixed word, and
    /// Update passes it on and resets it to empty. A second frame of the same kind before Update
    /// runs sets the same word again, so it is delivered once.
    /// </summary>
    private String openedMsg = "";
    private String startExeMsg = "";
    private String keepliveMsg = "";
    private String pcNotConnectedMsg = "";
    private String gameMessageMsg = "";
    private String pc10001Msg = "";
    private String pc10002Msg = "";
    private String pcReplaceMsg = "";
    private String studioStreamStopMsg = "";
    /// <summary>
    /// responseText keeps the text of the last studioStart or studioEnd frame; gameText holds the
    /// raw gameData frame until Update hands it over together with its flag.
    /// </summary>
    private String responseText = "";
    private String gameText = "";
    private String studioStreamStopText = "";

    private MainContainer mainControl;
    /// <summary>
    /// Raw sendResponse and sendContent frames in arrival order; Update removes one per call.
    /// </summary>
    Queue<string> normalMsgQueue = new Queue<string>();

    /// <summary>
    /// Set by OnError and reset only when init starts a new connection.
    /// </summary>
    public bool HasError { get; private set; }

    public WebSocketStates Status
    {
        get
        {
            // Before init, or after OnClosed drops the socket, the state reads as Unknown.
            if (null == webSocket)
            {
                return WebSocketStates.Unknown;
            }
            return webSocket.State;
        }
    }

    /// <summary>
    /// Chosen per connection by init; makes OnOpen send the registration frame.
    /// </summary>
    private bool registerConnect = false;

    public void Close()
    {
        CommonUtil.LogInfo("BestHttpWebSocket Close");
        // Close the connection
        if (null != webSocket)
        {
            // Only asks the socket to close; the field itself is cleared later, when OnClosed
            // runs.
            webSocket.Close();
        }
    }

    /// <summary>
    /// Must be called before frames that touch mainControl arrive, since OnMessageReceived and
    /// Update use it directly.
    /// </summary>
    public void initPre(MainContainer mainView)
    {
        mainControl = mainView;
    }

    public void init(string wssDddress, bool register = false)
    {
        CommonUtil.LogInfo("BestHttpWebSocket Init:" + wssDddress);
        // A socket that is still connecting, open or closing blocks a new one. In that case the
        // call logs and returns, so the new address and register value are ignored.
        if (null != webSocket)
        {
            if (webSocket.State == WebSocketStates.Closed || webSocket.State == WebSocketStates.Unknown)
            {
                webSocket = null;
            }
            else
            {
                CommonUtil.LogInfo("BestHttpWebSocket Last connect not closed! ");
                return;
            }
        }

        HasError = false;
        registerConnect = register;
        webSocket = new WebSocket(new Uri(wssDddress));

        // Has the library send pings on its own thread to keep the connection alive.
        webSocket.StartPingThread = true;

        // When a global proxy is set, each internal request the socket creates gets its own
        // HTTPProxy built from the same address and credentials.
        if (HTTPManager.Proxy != null)
        {
            webSocket.OnInternalRequestCreated = (ws, internalRequest) => internalRequest.Proxy = new HTTPProxy(HTTPManager.Proxy.Address, HTTPManager.Proxy.Credentials, false);
        }

        // Handlers are attached before Open so that no event from the new connection is missed.
        webSocket.OnOpen += OnOpen;
        webSocket.OnMessage += OnMessageReceived;
        webSocket.OnClosed += OnClosed;
        webSocket.OnError += OnError;
        webSocket.Open();
    }

    /// <summary>
    /// Called when the web socket is open, and we are ready to send and receive data
    /// </summary>
    public void OnOpen(WebSocket ws)
    {
        CommonUtil.LogInfo("BestHttpWebSocket ====== BestHttp - WebSocket Open! ======");

        // Only connections opened with register true announce themselves. The frame carries the
        // stored token and the studio_id2 preference; an empty studio_id2 is sent as "0".
        if (registerConnect)
        {
            String studioId = PlayerPrefs.GetString("studio_id2", "");
            String tokenStr = PlayerPrefs.GetString("token");
            WebsocketStruct registerInfo = new WebsocketStruct();
            registerInfo.cmd = "user.mainRelation";
            registerInfo.data = new WebsocketStructData();
            registerInfo.data.studio_id = (studioId != "") ? studioId : "0";
            registerInfo.data.token = tokenStr;
            registerInfo.ext = new WebsocketStructExt();
            registerInfo.ext.title = "注册";
            this.send(registerInfo);
        }
    }

    private void OnMessageReceived(WebSocket ws, string message)
    {
        // Every frame is first read with the InteractionDataStatus shape just to get cmd, method
        // and status or code; branches that need more fields parse the text again with their own
        // type. Branches are tested in order and only the first match runs, so a system.success
        // frame with status Opened is taken as the open notice whatever its method.
        ResultWebSocketData<InteractionDataStatus> frame = JsonUtility.FromJson<ResultWebSocketData<InteractionDataStatus>>(message);
        // Pings are kept out of the log because they arrive often.
        if (frame.cmd != "user.ping")
        {
            CommonUtil.LogInfo("WebSocket message: " + message);
        }
        if (frame.cmd == "system.success" && frame.data.status == "Opened")
        {
            openedMsg = "opened";
        }
        else if (frame.cmd == "system.success" && frame.method == "mainRelation")
        {
            startExeMsg = "startExe";
            CommonUtil.LogInfo("websocket注册成功, 启动exe");
        }
        else if (frame.cmd == "user.ping" && frame.data.status == "10")
        {
            // Ping status 10 and 11 raise different flags; a ping with any other status falls
            // through every branch and is dropped.
            keepliveMsg = "keepliveNormal";
        }
        else if (frame.cmd == "user.ping" && frame.data.status == "11")
        {
            pcNotConnectedMsg = "pcNotConnected";
        }
        else if (frame.cmd == "system.success" && frame.method == "gameData")
        {
            gameText = message;
            gameMessageMsg = "gameMessage";
        }
        else if (frame.cmd == "system.success" && frame.method == "studioStart")
        {
            Debug.Log("websocket:" + message);
            ResultWebSocketData<ApiControl> apiControl = JsonUtility.FromJson<ResultWebSocketData<ApiControl>>(message);
            responseText = message;
            // Takeover starts only when api_takeover is 1 and no studio is stored yet (GetInt
            // gives 0 for a missing key). The studio id, stream and push address from the frame
            // are then saved and the cloudlive view is shown. A later studioStart while a studio
            // is stored changes nothing.
            int takeover = PlayerPrefs.GetInt("api_takeover");
            int studioId = PlayerPrefs.GetInt("takeover_studio");
            if (takeover == 1 && studioId <= 0)
            {
                PlayerPrefs.SetInt("takeover_studio", apiControl.data.studio_id);
                PlayerPrefs.SetInt("takeover_stream", apiControl.data.stream);
                PlayerPrefs.SetString("takeover_streamaddr", apiControl.data.push_addr);

                mainControl.viewSwitch("cloudlive", "");
            }
        }
        else if (frame.cmd == "system.success" && frame.method == "studioEnd")
        {
            responseText = message;
            // On studioEnd with takeover on, the stored takeover keys are removed, which stops
            // CloudLiveController.Update from sending the user to liveDetail again.
            int takeover = PlayerPrefs.GetInt("api_takeover");
            if (takeover == 1)
            {
                PlayerPrefs.DeleteKey("takeover_studio");
                PlayerPrefs.DeleteKey("takeover_stream");
                PlayerPrefs.DeleteKey("takeover_streamaddr");
                // Streams are stopped only while something is live. An error from either OBS
                // connection is logged, and the widget stop still runs.
                if (RoomController.Instance.livingPlay || RoomController.Instance.RealtimeLiving || RoomController.Instance.UsingLive2d)
                {
                    try
                    {
                        if (RoomController.Instance.obsVertical.IsConnected) RoomController.Instance.obsVertical.StopStream();
                        if (RoomController.Instance.obsHorizon.IsConnected) RoomController.Instance.obsHorizon.StopStream();
                    }
                    catch (Exception ex)
                    {
                        CommonUtil.LogError("stopStream error:" + ex.Message);
                    }
                    RoomController.Instance.WidgetClickStopLive(null);
                }
                Loading.Close();
                // The view returned to depends on CommonUtil.CloudServerLive, so a server-driven
                // session goes back to its polling view.
                if (CommonUtil.CloudServerLive)
                {
                    mainControl.viewSwitch("cloudserverlive", "");
                }
                else
                {
                    mainControl.viewSwitch("cloudlive", "");
                }
            }
        }
        else if (frame.cmd == "system.success")
        {
            // Remaining success frames are parsed again as InteractionData. interact_type 99
            // reports the exe start: noticeMain with code 10001 or 10002 sets its own flag, and
            // anything else counts as a replacement.
            ResultWebSocketData<InteractionData> result = JsonUtility.FromJson<ResultWebSocketData<InteractionData>>(message);
            if (result.data.interact_type == "99")
            {
                CommonUtil.LogInfo("====== exe启动成功 code:" + frame.data.code + ", data:" + JsonUtility.ToJson(result.data) + " ======");
                if (frame.method == "noticeMain" && frame.data.code == "10001")
                {
                    pc10001Msg = "pc10001";
                }
                else if (frame.method == "noticeMain" && frame.data.code == "10002")
                {
                    pc10002Msg = "pc10002";
                }
                else
                {
                    pcReplaceMsg = "pcReplace";
                }
            }
            else if (frame.method == "studioStreamStop")
            {
                CommonUtil.LogDebug("studioStreamStop");
                // Sets a field on RoomController directly instead of a flag here, so Update plays
                // no part in this case.
                RoomController.Instance.reConnectRealtime = true;
            }
            else if (frame.method == "sendResponse" || frame.method == "sendContent")
            {
                normalMsgQueue.Enqueue(message);
            }
        }
    }

    public void send(WebsocketStruct sendMsg)
    {
        if (null != webSocket)
        {
            // Pings are sent often, so they are left out of the log.
            if (sendMsg.cmd != "user.ping")
            {
                CommonUtil.LogInfo("websocket sendMsg: " + sendMsg.cmd + " ");
            }
            // The struct is serialised with JsonUtility, so only fields that JsonUtility
            // serialises reach the wire.
            webSocket.Send(JsonUtility.ToJson(sendMsg));
        }
    }

    public void sendPcm(string sendPcmStr)
    {
        if (null != webSocket)
        {
            // sendPcm and sendStr send the text exactly as given, without logging.
            webSocket.Send(sendPcmStr);
        }
    }

    public void sendStr(string sendStr)
    {
        if (null != webSocket)
        {
            webSocket.Send(sendStr);
        }
    }
    
    public void OnClosed(WebSocket ws, UInt16 code, string message)
    {
        CommonUtil.LogInfo(TAG + string.Format("====== BestHttp - WebSocket closed! - code: {0} - message: {1} ======", code, message));
        // Dropping the reference makes getWebSocket return false and lets the next init create a
        // fresh socket at once.
        webSocket = null;
    }

    private void OnError(WebSocket ws, string error)
    {
        CommonUtil.LogError("BestHttpWebSocket ====== BestHttp - WebSocket Error! - error: " + error + " ======");
        HasError = true;
    }

    public bool getWebSocket()
    {
        return (null != webSocket);
    }
    
    public void Update()
    {
        // The chain is if/else, so at most one flag is delivered per call, in this priority order,
        // and lower flags wait for later calls. The queue below is served on every call
        // regardless, one message at a time.
        if (openedMsg == "opened")
        {
            mainControl.bestHttpWebsocketUpdate(openedMsg);
            openedMsg = "";
        }
        else if (keepliveMsg == "keepliveNormal")
        {
            mainControl.bestHttpWebsocketUpdate(keepliveMsg);
            keepliveMsg = "";
        }
        else if (startExeMsg == "startExe")
        {
            RoomController.Instance.bestHttpWebsocketUpdate(startExeMsg);
            startExeMsg = "";
        } 
        else if (pc10001Msg == "pc10001")
        {
            RoomController.Instance.bestHttpWebsocketUpdate(pc10001Msg);
            pc10001Msg = "";
        }
        else if (pc10002Msg == "pc10002")
        {
            RoomController.Instance.bestHttpWebsocketUpdate(pc10002Msg);
            pc10002Msg = "";
        }
        else if (pcReplaceMsg == "pcReplace")
        {
            RoomController.Instance.bestHttpWebsocketUpdate(pcReplaceMsg);
            pcReplaceMsg = "";
        }
        else if (pcNotConnectedMsg == "pcNotConnected")
        {
            RoomController.Instance.bestHttpWebsocketUpdate(pcNotConnectedMsg);
            pcNotConnectedMsg = "";
        }
        else if (gameMessageMsg == "gameMessage")
        {
            // The game text is passed with its flag, and both are cleared together.
            RoomController.Instance.bestHttpWebsocketUpdate(gameMessageMsg, gameText);
            gameText = "";
            gameMessageMsg = "";
        }
        
        if (normalMsgQueue.Count > 0)
        {
            RoomController.Instance.bestHttpWebsocketUpdate("normalMessage", normalMsgQueue.Dequeue());
        }
    }
}
