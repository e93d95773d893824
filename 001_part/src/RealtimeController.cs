/*
 * Streams a live-room voice feed over a realtime WebSocket in one of three modes, chosen each
 * frame by Update. While the microphone is recording, it sends microphone PCM every 0.15 s. When
 * TextDrive is set, it sends script or comment text as SEND_TEXT commands. Otherwise readVoice
 * sends pre-recorded clips every 0.16 s, cut into fixed 2560-sample PCM chunks. The playback
 * position lives in shared counters (chunkIndex, curVoicePathI, curVoicePathO) that readVoice,
 * OnAudioSendCompleted and the text branches all advance, and OnAudioSendCompleted also queues
 * scene changes that sceneChangeCheck applies. Init must run first to load the padding clip and
 * create the socket; then startInit resets state and wssInit fetches the socket config that every
 * send uses, while CheckConnectOK polls health and restarts the connection.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Networking;
using Proyecto26;
using RSG;
using BestHTTP.WebSocket;
using System.IO;
using UnityTimer;

public class RealtimeController : IDisposable
{
    public const string TAG = "RealtimeController ";
    private static RealtimeController instance = null;
    private static readonly object obj = new object();
    /// <summary>
    /// Seconds between readVoice calls in audio mode; Update subtracts it from realtimeTime, so
    /// leftover time carries into the next tick.
    /// </summary>
    private static readonly float REAL_TIME_UPDATE_INTERVAL = 0.16f;
    /// <summary>
    /// Seconds between microphone uploads while recording.
    /// </summary>
    private static readonly float REAL_TIME_MIC_INTERVAL = 0.15f;

    private VisualElement rootView;
    private float realtimeTime;
    private AudioClip recordedClip;
    /// <summary>
    /// Loaded by Init from zeropcm.wav. Its opening samples pad the last, short chunk of every clip
    /// up to full chunk size, so it must hold at least 2560 samples and be loaded before the first
    /// clip is converted.
    /// </summary>
    private AudioClip recordedClipFirstSecond;
    private AudioSource audio;
    public bool TextDrive = false;
    public bool SendTextSwitch = true;
    /// <summary>
    /// True during a scripted pause named s_N; readVoice then sends no clip data until
    /// silentDuration seconds after silentTimer.
    /// </summary>
    private bool silentVoice;
    private float silentTimer;
    private int silentDuration;
    private int streamI;
    /// <summary>
    /// Index of the next 2560-sample chunk of recordedClip; 0 means no clip is mid-stream, which is
    /// the condition readVoice checks before starting anything new.
    /// </summary>
    private int chunkIndex;
    /// <summary>
    /// Position in RoomController's scripted voice or text list, shared by audio mode and the
    /// script-text branch of Update and wrapped to 0 at the end of the list.
    /// </summary>
    private int curVoicePathI;
    /// <summary>
    /// Position in the current on-demand scene's list, used by both the audio and text paths and
    /// reset to 0 once that list is finished.
    /// </summary>
    private int curVoicePathO;
    /// <summary>
    /// Page id queued by OnAudioSendCompleted at a page boundary and consumed by sceneChangeCheck;
    /// an empty string means nothing is pending.
    /// </summary>
    private string nextSceneId = "";
    private string ondemandSceneId = "";
    /// <summary>
    /// Counts scene switches made by sceneChangeCheck; it stops growing at one less than the live
    /// scene count.
    /// </summary>
    private int toggleCompleteI;
    private LiveStreamWssData wssConfig;
    /// <summary>
    /// Seconds accumulated while the socket reports an error; CheckConnectOK acts each time the
    /// total passes 2.
    /// </summary>
    private float wssLossCnt;
    /// <summary>
    /// Shared by the 4 s heartbeat during silent pauses and the 40 s keep-alive in wssKeepLive, so
    /// either one resetting it also resets the other's count.
    /// </summary>
    private float sendAudioKeepLiveTime;

    /// <summary>
    /// Set when a pending on-demand request is started at a clip or pause boundary; while it is
    /// set, OnAudioSendCompleted does not advance the script and readVoice plays the on-demand
    /// list.
    /// </summary>
    private bool onDemandBegin = false;
    private bool reconnecting;
    private bool reconnectOk;
    private bool livingPause;
    private bool ondemandStart;

    // 成员变量（非 static）
    int seq;
    private RalsadexWebSocket realtimeWs;
    /// <summary>
    /// Frame time since the last stream-status poll in CheckConnectOK.
    /// </summary>
    private float statusSyncTime;
    private DateTime lastSendTime;

    private RealtimeController()
    {
        
    }

    /// <summary>
    /// Lazily creates the single shared instance under a lock; the private constructor leaves every
    /// field at its default until Init and startInit run.
    /// </summary>
    public static RealtimeController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new RealtimeController();
                }
                return instance;
            }
        }
    }

    public bool Reconnecting
    {
        get { return reconnecting; }
        set { reconnecting = value; }
    }
    public bool ReconnectOk
    {
        get { return reconnectOk; }
        set { reconnectOk = value; }
    }

    public bool LivingPause
    {
        get { return livingPause; }
        set { livingPause = value; }
    }

    public string OndemandSceneId
    {
        get { return ondemandSceneId; }
        set { ondemandSceneId = value; }
    }

    /// <summary>
    /// True while the comment-reply speaker has voice ready; readVoice then sends that cache
    /// instead of script clips, and sceneChangeCheck holds back scene changes.
    /// </summary>
    public bool CommentInsertPlay {  get { return AudioStreamSpeaker.Instance.VoiceIsReady; } }

    public RalsadexWebSocket RealtimeWs
    {
        get { return realtimeWs; }
    }

    /// <summary>
    /// Loads the padding clip asynchronously; a failed load is only logged and leaves
    /// recordedClipFirstSecond unset.
    /// </summary>
    public void Init(VisualElement mainView)
    { 
        rootView = mainView;
        string zeroPcmPath = Application.streamingAssetsPath + "/Audio/zeropcm.wav";

        var promise = RestClient.Get(new RequestHelper
        {
            Uri = "file://" + zeroPcmPath,
            DownloadHandler = new DownloadHandlerAudioClip("file://" + zeroPcmPath, AudioType.WAV)
        })
            .Then(response =>
            {
                try
                {
                    recordedClipFirstSecond = ((DownloadHandlerAudioClip)response.Request.downloadHandler).audioClip;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            });
        promise.Catch(err => Debug.LogError(err));

        // Only creates the socket object; it connects once wssInit has fetched the URL.
        realtimeWs = new RalsadexWebSocket();
    }
    /// <summary>
    /// Resets the playback counters, the on-demand state and the PCM sequence before a new realtime
    /// session, and hooks the microphone so that opening a recording first sends the controller's
    /// ZeroVoice buffer as a final frame.
    /// </summary>
    public void startInit()
    {
        silentVoice = false;
        nextSceneId = "";
        chunkIndex = 0;
        curVoicePathI = 0;
        curVoicePathO = 0;
        toggleCompleteI = 0;
        wssLossCnt = 0;
        ondemandSceneId = "";

        onDemandBegin = false;
        seq = 0;
        RoomController.Instance.OndemandPlaying = false;

        MicrophoneController.Instance.Init(rootView);
        MicrophoneController.Instance.OnRecordingOpen = (b) =>
        {
            SendVoicePCM(MicrophoneController.Instance.ZeroVoice, true);
        };


    }

    /// <summary>
    /// Sends the chunk at chunkIndex and advances it; when the clip ends, ConvertAudioClipToBytes
    /// sets chunkIndex to -1, so this increment returns it to 0.
    /// </summary>
    private void getAudioClipData()
    {
        byte[] data = ConvertAudioClipToBytes(this.recordedClip);
        SendVoicePCM(data);
        chunkIndex++;
    }

    /// <summary>
    /// Cuts recordedClip into chunks of 2560 samples and returns chunk chunkIndex as 5120 bytes of
    /// 16-bit PCM in the machine's byte order, scaling each sample by 32767 before casting it to
    /// short. For a 6000-sample clip, totalSize is 3: chunks 0 and 1 are full, chunk 2 holds 880
    /// clip samples plus 1680 padding samples, and the call with chunkIndex 3 sends padding only
    /// and ends the clip.
    /// </summary>
    private byte[] ConvertAudioClipToBytes(AudioClip clip) //pcm
    {
        float[] floatData = new float[clip.samples];
        clip.GetData(floatData, 0);
        int stepSize = 1024 * 2 + 512;
        int totalSize = (int)Math.Ceiling((double)floatData.Length / stepSize);

        float[] floatDataStep;
        if (chunkIndex == 0)
        {
             floatDataStep = floatData.Take(stepSize).ToArray();
        }
        else
        {
            floatDataStep = floatData.Skip(stepSize * chunkIndex).Take(stepSize).ToArray();
            // Once the index reaches totalSize (one past the last chunk), chunkIndex is set to -1
            // and the caller's ++ brings it back to 0. This marks the clip as finished and lets
            // readVoice load the next one. The chunk sent on this call is entirely padding.
            if (totalSize == chunkIndex)
            {
                chunkIndex = -1;
                OnAudioSendCompleted();
            }
        }

        // Number of real clip samples in this chunk; positions from prefix onward are taken from
        // the padding clip, with j starting at its first sample.
        int prefix = floatDataStep.Length;
        short[] shortData = new short[stepSize];
        byte[] byteData = new byte[stepSize * 2];
        int rescaleFactor = 32767;

        float[] floatDataFirstSecond = new float[recordedClipFirstSecond.samples];
        recordedClipFirstSecond.GetData(floatDataFirstSecond, 0);
        float[] floatDataFirstSecondStep = floatDataFirstSecond.Take(stepSize - prefix).ToArray();
        int j = 0;
        for (int i = 0; i < stepSize; i++)
        {
            if (prefix > i)
            {
                shortData[i] = (short)(floatDataStep[i] * rescaleFactor);

                BitConverter.GetBytes(shortData[i]).CopyTo(byteData, i * 2);
            }
            else {
                shortData[i] = (short)(floatDataFirstSecondStep[j] * rescaleFactor);

                BitConverter.GetBytes(shortData[i]).CopyTo(byteData, i * 2);
                j++;
            }
        }

        return byteData;
    }

    /// <summary>
    /// Fetches the socket URL and session payload for the stored studio id, keeps them in wssConfig
    /// for all later sends, then connects.
    /// </summary>
    public void wssInit()
    {
        string studio_id = PlayerPrefs.GetString("studio_id");
        StudioSrv.getLiveStreamWssInfo(studio_id, res => {
            var response = UnityEngine.JsonUtility.FromJson<ResultData<LiveStreamWssData>>(res.Text);
            wssConfig = response.data;
            besthttpConnectWebsocket();
        });
        
    }
    private void besthttpConnectWebsocket()
    {
        var token = PlayerPrefs.GetString("token");
        // No connection is opened without a stored login token.
        if (token != "")
        {
            realtimeWs.Init(wssConfig.url);
        }
    }
    /// <summary>
    /// Clears both reconnect flags once a reconnect has finished.
    /// </summary>
    public void reconnectionComplete()
    {
        reconnectOk = false;
        reconnecting = false;
    }
    /// <summary>
    /// Runs once per 0.16 s tick in audio mode. Priority order: on-demand clips, then the
    /// comment-reply cache, then a silent pause, then scripted clips. A new clip is only started
    /// when chunkIndex is 0, meaning no clip is mid-stream.
    /// </summary>
    public void readVoice()
    {
        if (chunkIndex == 0 && RoomController.Instance.OndemandPlaying && onDemandBegin)
        {
            Dictionary<string, List<VoicePathListData>> ondemandVoiceData = RoomController.Instance.StudioOnDemandVoiceList;
            // Nothing happens on this tick if the requested scene has no voice list.
            if (ondemandVoiceData.ContainsKey(ondemandSceneId))
            {
                // Switches the room to the on-demand scene before its first clip plays.
                if (curVoicePathO == 0)
                {
                    RoomController.Instance.selectLivingScene(ondemandSceneId);
                }
                List<VoicePathListData> ondemandVoicePathList = ondemandVoiceData[ondemandSceneId];
                // When the list is finished, on-demand mode ends and, if only one live scene
                // exists, that scene is selected again.
                if (ondemandVoicePathList.Count == curVoicePathO)
                {
                    onDemandBegin = false;
                    curVoicePathO = 0;
                    RoomController.Instance.OndemandPlaying = false;
                    RoomController.Instance.ondemandViewReset();
                    if (SceneListController.Instance.LiveSceneList.Count == 1)
                    {
                        RoomController.Instance.selectLivingScene(SceneListController.Instance.LiveSceneList[0].id);
                    }

                    return;
                }

                // curVoicePathO advances before the asynchronous load, so a clip that loads as
                // null is skipped and the next tick loads the following path.
                string voicePath = ondemandVoicePathList[this.curVoicePathO++].voicePath;
                AudioSpeaker.Instance.Load(voicePath, (AudioClip audioClip) => {
                    if(audioClip != null)
                    {
                        recordedClip = audioClip;
                        // The first chunk is sent from the load callback; chunkIndex then becomes
                        // 1, so later ticks reach the final else branch and stream the rest of
                        // this clip.
                        getAudioClipData();
                    }
                });
            }

        }
        else
        {
            if (chunkIndex == 0 && CommentInsertPlay && !onDemandBegin)
            {
                // Takes 5120 bytes from the comment cache, the same size as one clip chunk.
                byte[] data = AudioStreamSpeaker.Instance.GetCacheVoice(5120);

                bool isFinal = false;
                // The frame is marked final only inside a silent pause, once the cache holds
                // nothing more.
                if (silentVoice && Time.realtimeSinceStartup - silentTimer < silentDuration)
                {
                    isFinal = AudioStreamSpeaker.Instance.CacheCount <= 0;
                }

                SendVoicePCM(data, isFinal); //5120

                return;
            }

            if (chunkIndex == 0 && silentVoice)
            {
                // Adds tick time rather than frame time; a heartbeat goes out once more than 4 s
                // has built up, keeping the socket alive while no audio is sent.
                sendAudioKeepLiveTime += REAL_TIME_UPDATE_INTERVAL;
                if (sendAudioKeepLiveTime > 4)
                {
                    CommonUtil.LogInfo("RealtimeController silentVoice heartbeat!");
                    SendHeartBeat();
                    sendAudioKeepLiveTime = 0;
                }

                // An on-demand request waiting during a pause starts right away, without waiting
                // for the pause to end.
                if (RoomController.Instance.OndemandPlaying)
                {
                    onDemandBegin = true;
                    RoomController.Instance.livingScriptOnDemandAuto("ondemand", true);
                }

                // When the pause ends, the script advances as if a clip had finished.
                if (Time.realtimeSinceStartup - silentTimer > silentDuration)
                {
                    silentVoice = false;
                    OnAudioSendCompleted();
                    CommonUtil.LogInfo("RealtimeController silentVoice end!");
                }
            }
            else
            {
                if (chunkIndex == 0 && !onDemandBegin)
                {
                    // With no scripted clips loaded, audio mode sends nothing.
                    if (RoomController.Instance.StudioVoicePathList.Count == 0)
                    {
                        return;
                    }

                    // At the start of the list, the text highlight is reset to the first entry.
                    if (curVoicePathI == 0)
                    {
                        RoomController.Instance.realtimeTextSync(0, RoomController.Instance.StudioVoicePathList.Count);
                    }
                    VoicePathListData voicePathData = RoomController.Instance.StudioVoicePathList[curVoicePathI];
                    Debug.Log(TAG + $"====== Realtime Load Audio - curVoicePathI: {curVoicePathI} - pageId: {voicePathData.pageId} - localPath: {voicePathData.voicePath} ======");

                    // A file whose name starts with s_ is a pause of N seconds rather than audio,
                    // as in s_3; if the rest of the name does not parse, TryParse sets
                    // silentDuration to 0.
                    string fName = Path.GetFileNameWithoutExtension(voicePathData.voicePath);
                    if (fName.StartsWith("s_"))
                    {
                        CommonUtil.LogInfo("RealtimeController silentVoice start!");
                        silentVoice = true;
                        silentTimer = Time.realtimeSinceStartup;
                        silentDuration = 1;
                        Int32.TryParse(fName.Replace("s_", ""), out silentDuration);
                        sendAudioKeepLiveTime = 0;
                        // A short zero frame marked final is sent as the pause begins.
                        SendZeroPCM();
                        return;
                    }

                    AudioSpeaker.Instance.Load(voicePathData.voicePath, (AudioClip audioClip) => {
                        if (audioClip != null)
                        {
                            recordedClip = audioClip;
                            getAudioClipData();
                        }
                        else
                        {
                            // A clip that fails to load is skipped by advancing the script
                            // directly.
                            OnAudioSendCompleted();
                        }
                    });
                }
                else
                {
                    // A clip is mid-stream, so the next chunk of recordedClip is sent.
                    getAudioClipData();
                }
            }
        }
    }

    /// <summary>
    /// Advances the scripted position after a clip or pause finishes, and queues a scene change
    /// when the page changes; while an on-demand list is playing it does nothing. With pages [A, A,
    /// B], finishing index 1 makes curVoicePathI 2 and queues B; finishing index 2 makes it 3,
    /// equal to the length, so A is queued, the text sync restarts at 0 and curVoicePathI wraps to
    /// 0.
    /// </summary>
    private void OnAudioSendCompleted()
    {
        if (this.onDemandBegin){
            return;
        }
        curVoicePathI++;
        var voicePathLen = RoomController.Instance.StudioVoicePathList.Count;

        if (curVoicePathI > 0 && curVoicePathI < voicePathLen)
        {
            if (RoomController.Instance.StudioVoicePathList[curVoicePathI].pageId != RoomController.Instance.StudioVoicePathList[curVoicePathI - 1].pageId)
            {
                nextSceneId = RoomController.Instance.StudioVoicePathList[curVoicePathI].pageId;
                // A pending on-demand request starts at this page boundary.
                if (RoomController.Instance.OndemandPlaying)
                {
                    onDemandBegin = true;
                    RoomController.Instance.livingScriptOnDemandAuto("ondemand", true);
                }
            }
        }
        else if (curVoicePathI == voicePathLen)
        {
            // Wrapping past the end of the list queues the first entry's page.
            nextSceneId = RoomController.Instance.StudioVoicePathList[0].pageId;
            if (RoomController.Instance.OndemandPlaying)
            {
                onDemandBegin = true;
                RoomController.Instance.livingScriptOnDemandAuto("ondemand", true);
            }
        }

        var totalStudioText = RoomController.Instance.StudioVoicePathList.Count;
        if (totalStudioText == curVoicePathI)
        {
            RoomController.Instance.realtimeTextSync(0, totalStudioText);
            curVoicePathI = 0;
        }
        else
        {
            RoomController.Instance.realtimeTextSync(curVoicePathI, totalStudioText);
        }
    }

    /// <summary>
    /// ondemand mode not run!
    /// </summary>
    private void sceneChangeCheck()
    {
        // Runs every frame in audio mode. The early returns leave nextSceneId as it is, so a
        // change held back by on-demand or comment playback is applied on a later frame.
        if (nextSceneId == "")
        {
            return;
        }
        if (RoomController.Instance.OndemandPlaying)//ondemand playing
        {
            return;
        }
        if (CommentInsertPlay)//insert comment playing
        {
            return;
        }
        int toggleSceneListLen = SceneListController.Instance.LiveSceneList.Count;
        // With a single scene there is nothing to switch to, so only the animation timer and queue
        // restart.
        if (toggleSceneListLen == 1)// toggle list len=1 only
        {
            RoomController.Instance.RealtimeLiveAnimationTime = 0f;
            GUIAnimationContainer.Instance.animationQueueDataReset();

        }
        else
        {
            // Once toggleCompleteI reaches one less than the scene count it stops rising, and
            // every later change takes this branch, which also clears the animation queue; with
            // three scenes, the first two changes raise it to 2 and later ones land here.
            if (toggleSceneListLen - 1 == toggleCompleteI) 
            {
                RoomController.Instance.selectLivingScene(nextSceneId);
                RoomController.Instance.RealtimeLiveAnimationTime = 0f;
                GUIAnimationContainer.Instance.animationQueueDataReset();
                CommonUtil.LogInfo(TAG + string.Format("ChangeScene  last scene=> Id:{0},toggleCompleteI:{1}", nextSceneId, toggleCompleteI));

            }
            else  if(toggleSceneListLen - 1 > toggleCompleteI)
            {
                RoomController.Instance.selectLivingScene(nextSceneId);
                toggleCompleteI++;
                RoomController.Instance.RealtimeLiveAnimationTime = 0f;
                CommonUtil.LogInfo(TAG + string.Format("ChangeScene => next scene=> Id:{0},toggleCompleteI:{1}", nextSceneId, toggleCompleteI));
            }
        }

        nextSceneId = "";
    }

    /// <summary>
    /// check wss connect status and reconnected
    /// </summary>
    /// <returns></returns>
    public bool CheckConnectOK() 
    {
        // Counts frame time, so this must be called every frame; every 10 s the server's stream
        // status is polled, and status "2" flags a full realtime rebuild.
        statusSyncTime += Time.deltaTime;
        if (statusSyncTime > 10) //default reconnect
        {
            statusSyncTime = 0;
            string studioId = PlayerPrefs.GetString("studio_id");
            CommonUtil.LogDebug("RealtimeController statusSync");
            StudioSrv.studioStreamStatus(studioId, res => {
                if (res.code == 0 && res.data.status == "2")
                {
                    RoomController.Instance.reConnectRealtime = true;
                    CommonUtil.LogInfo("RalsadexWebSocket Reconnect status error!");
                }
            });
        }

        if (RoomController.Instance.reConnectRealtime)
        {
            // The lock makes the close and rebuild run once while reConnectRealtime stays set;
            // this method never clears either flag.
            if (!RoomController.Instance.reConnectRealtimeLock)
            {
                realtimeWs.Close();
                RoomController.Instance.reConnectRealtimeLock = true;
                LiveController.Instance.reRealtimeCreate();
            }
            return false;
        }

        if (realtimeWs.HasError)
        {
            wssLossCnt += Time.deltaTime;
            // After 2 s of error time an open socket is closed, and a closed one is re-initialised
            // in a later 2 s window with freshly fetched config.
            if (wssLossCnt > 2)
            {
                wssLossCnt = 0;
                if (realtimeWs.Status == WebSocketStates.Open)
                {
                    realtimeWs.Close();
                }
                else if (realtimeWs.Status == WebSocketStates.Closed)
                {
                    CommonUtil.LogInfo("RalsadexWebSocket Reconnect socket error!");
                    wssInit();
                }
            }
            return false;
        }
        else {
            // On the healthy path, time counts toward the 40 s keep-alive.
            wssKeepLive();
            return true;
        }
    }

    /// <summary>
    /// Per-frame driver. realtimeTime is shared by all modes: in text mode it is the time since the
    /// last send, and in audio and microphone modes it is a fixed-step accumulator.
    /// </summary>
    public void Update()
    {
        if (!MicrophoneController.Instance.Recording)// 未开启实时
        {
            
            realtimeTime += Time.deltaTime;

            if (TextDrive)
            {
                // SendTextSwitch is cleared after each send and must be set again from elsewhere.
                // Text containing an SSML-style break tag re-enables it straight away, so the next
                // item follows after 1 s. Nothing is taken from the queues until the realtime
                // socket is open, so no text is lost while it reconnects.
                if (SendTextSwitch && realtimeTime > 1 && realtimeWs.Status == WebSocketStates.Open)
                {
                    CommonUtil.LogDebug("Realtime txtdrive:" + TextDrive.ToString()+ " SendTextSwitch:" + SendTextSwitch.ToString());                  
                    // Pending comment replies take priority over on-demand and script text.
                    if (CommentListController.Instance.TotalComment_TextDrive > 0)
                    {
                        var comment = CommentListController.Instance.PopComment_TextDrive();
                        string voiceId = comment.cacheId;
                        string scriptText = comment.content;

                        CommonUtil.LogInfo("Realtime txtdrive PopComment voiceId:" + voiceId + ",scriptText:" + scriptText);

                        // The comment has already been popped, so one with empty text is dropped.
                        if (string.IsNullOrEmpty(scriptText)) 
                        {
                            return;
                        }

                        // The main studio socket is notified with the comment id before the text
                        // goes to the realtime socket.
                        if (MainContainer.Instance.BestHttpWs.getWebSocket())
                        {
                            var data = new WebsocketStruct
                            {
                                cmd = "studio.callbackNotice",
                                data = new WebsocketStructData
                                {
                                    studio_id = PlayerPrefs.GetString("studio_id"),
                                    action = "response",
                                    token = PlayerPrefs.GetString("token"),
                                    status = "1",
                                    id = voiceId
                                }
                            };
                            MainContainer.Instance.BestHttpWs.send(data);
                        }

                        // If the realtime socket is unavailable, the popped comment is not sent
                        // and SendTextSwitch stays set.
                        if (realtimeWs.getWebSocket())
                        {
                            var data = new LiveStreamWssPayloadData
                            {
                                Payload = new LiveStreamWssPayload2Data
                                {
                                    Data = new LiveStreamWssPayloadDataData(),
                                    ReqId = wssConfig.payload.Payload.ReqId,
                                    SessionId = wssConfig.payload.Payload.SessionId,
                                    Command = "SEND_TEXT"
                                }
                            };
                            data.Payload.Data.Text = scriptText;
                            data.Payload.Data.Interrupt = false;
                            string jsonData = UnityEngine.JsonUtility.ToJson(data);
                            realtimeWs.sendStr(jsonData);

                            SendTextSwitch = false;
                            realtimeTime = 0;

                            if (voiceId != "")
                            {
                                CommentListController.Instance.iPlayEleLoadingSR("del", voiceId);
                            }
                        }  
                    }
                    else if (RoomController.Instance.OndemandPlaying)
                    {
                        CommonUtil.LogInfo("RealtimeController TextDrive OndemandPlaying");
                        Dictionary<string, List<VoiceData>> voiceDataList = RoomController.Instance.OnDemandScriptTextList;
                        if (voiceDataList.ContainsKey(ondemandSceneId))
                        {
                            List<VoiceData> ondemandVoiceList = voiceDataList[ondemandSceneId];
                            int ondemandVoiceLen = ondemandVoiceList.Count;
                            // curVoicePathO indexes this scene's text list and is shared with the
                            // audio on-demand path.
                            string text = ondemandVoiceList[curVoicePathO].content;
                            if (realtimeWs.getWebSocket())
                            {
                                var data = new LiveStreamWssPayloadData
                                {
                                    Payload = new LiveStreamWssPayload2Data
                                    {
                                        Data = new LiveStreamWssPayloadDataData(),
                                        ReqId = wssConfig.payload.Payload.ReqId,
                                        SessionId = wssConfig.payload.Payload.SessionId,
                                        Command = "SEND_TEXT"
                                    }
                                };
                                data.Payload.Data.Text = text;
                                string jsonData = UnityEngine.JsonUtility.ToJson(data);
                                realtimeWs.sendStr(jsonData);
                                curVoicePathO++;
                                realtimeTime = 0;

                                if (text.Contains("<break time="))
                                {
                                    SendTextSwitch = true;
                                }
                                else
                                {
                                    SendTextSwitch = false;
                                }

                                // The scene switch is delayed 2 s and checked again, so it is
                                // skipped if the scene changed in the meantime.
                                if (RoomController.Instance.curLiveSceneId != ondemandSceneId)
                                {
                                    Timer.Register(2f, () =>
                                    {
                                        if (RoomController.Instance.curLiveSceneId != ondemandSceneId)
                                        {
                                            RoomController.Instance.selectLivingScene(ondemandSceneId);
                                        }
                                    });
                                }

                            }
                            // After the last text, on-demand mode ends at once and the view reset
                            // follows 2 s later.
                            if (ondemandVoiceLen == curVoicePathO)
                            {
                                curVoicePathO = 0;
                                RoomController.Instance.OndemandPlaying = false;
                                Timer.Register(2f, () =>
                                {
                                    RoomController.Instance.ondemandViewReset();
                                });
                            }
                        }
                    }
                    else
                    {
                        List<VoiceData> studioTextList = RoomController.Instance.AllScriptTextList;
                        int studioTextListLen = studioTextList.Count;
                        // Without script text there is nothing to send.
                        if (studioTextListLen == 0)
                        {
                            return;
                        }
                        // Wraps back to the first entry after the end of the list.
                        if (studioTextListLen == curVoicePathI)
                        {
                            curVoicePathI = 0;
                        }

                        string text = studioTextList[curVoicePathI].content;
                        CommonUtil.LogInfo($"Realtime txtdrive curVoicePathI:{curVoicePathI},text:{text}");

                        if (realtimeWs.getWebSocket())
                        {
                            var data = new LiveStreamWssPayloadData
                            {
                                Payload = new LiveStreamWssPayload2Data
                                {
                                    Data = new LiveStreamWssPayloadDataData(),
                                    ReqId = wssConfig.payload.Payload.ReqId,
                                    SessionId = wssConfig.payload.Payload.SessionId,
                                    Command = "SEND_TEXT"
                                }
                            };
                            data.Payload.Data.Text = text;
                            data.Payload.Data.Interrupt = false;
                            string jsonData = UnityEngine.JsonUtility.ToJson(data);
                            realtimeWs.sendStr(jsonData);

                            curVoicePathI++;
                            realtimeTime = 0;

                            if (text.Contains("<break time="))
                            {
                                SendTextSwitch = true;
                            }
                            else
                            {
                                SendTextSwitch = false;
                            }

                            // Two seconds after sending, the text highlight and the scene follow
                            // the entry just sent; the callback reads curVoicePathI when it fires,
                            // so if another text went out within those 2 s it follows that later
                            // entry.
                            Timer.Register(2f, () =>
                            {
                                if (studioTextListLen == curVoicePathI - 1)
                                {
                                    RoomController.Instance.realtimeTextSync(0, studioTextListLen);
                                    if (RoomController.Instance.curLiveSceneId != studioTextList[0].page_id)
                                    {
                                        RoomController.Instance.selectLivingScene(studioTextList[0].page_id);
                                    }
                                }
                                else
                                {
                                    RoomController.Instance.realtimeTextSync(curVoicePathI - 1, studioTextListLen);
                                    if (RoomController.Instance.curLiveSceneId != studioTextList[curVoicePathI - 1].page_id)
                                    {
                                        RoomController.Instance.selectLivingScene(studioTextList[curVoicePathI - 1].page_id);
                                    }
                                }
                            });
                        }  
                    }
                }
            }
            else
            {
                // At most one readVoice runs per frame and leftover time carries over, so a long
                // frame does not send several chunks at once.
                if (realtimeTime >= REAL_TIME_UPDATE_INTERVAL)
                {
                    realtimeTime -= REAL_TIME_UPDATE_INTERVAL;
                    readVoice();
                }
                // Scene changes are checked every frame, not only on ticks.
                sceneChangeCheck();
            }
        }
        else
        {
            realtimeTime += Time.deltaTime;
            if (realtimeTime >= REAL_TIME_MIC_INTERVAL) // 每隔 150ms 上报一次
            {
                realtimeTime -= REAL_TIME_MIC_INTERVAL;
                if (!MicrophoneController.Instance.Muted)
                {
                    var pcmData = MicrophoneController.Instance.getAudioClipData();
                    // This is a reference comparison, so only the controller's own ZeroVoice array
                    // is held back.
                    if (pcmData != MicrophoneController.Instance.ZeroVoice)
                    {
                        SendVoicePCM(pcmData);
                    }
                }
                else
                {
                    // While muted, no PCM is sent; a heartbeat goes out on each 0.15 s step
                    // instead.
                    SendHeartBeat();
                }
            }
        }
    }

    /// <summary>
    /// Sends a heartbeat once more than 40 s of frame time has built up, and only while a login
    /// token is stored.
    /// </summary>
    public void wssKeepLive() {
        if (PlayerPrefs.GetString("token", "") != "")
        {
            sendAudioKeepLiveTime += Time.deltaTime;
            if(sendAudioKeepLiveTime > 40) {
                SendHeartBeat();
                sendAudioKeepLiveTime = 0;
            }
        }
    }

    /// <summary>
    /// Builds a SEND_HEARTBEAT command with the session ids from wssConfig and sends only the inner
    /// payload object; wssInit must have filled wssConfig first.
    /// </summary>
    private void SendHeartBeat()
    {
        LiveStreamWssPingData body = new LiveStreamWssPingData();
        body.payload = new LiveStreamWssPayloadPingData();
        body.payload.Payload = new LiveStreamWssPayload2PingData();
        body.payload.Payload.ReqId = wssConfig.payload.Payload.ReqId;
        body.payload.Payload.SessionId = wssConfig.payload.Payload.SessionId;
        body.payload.Payload.Command = "SEND_HEARTBEAT";
        body.payload.Payload.Data = new LiveStreamWssPayloadDataPingData();
        body.payload.Payload.Data.Text = "PING";
        realtimeWs.sendStr(UnityEngine.JsonUtility.ToJson(body.payload));
        CommonUtil.LogInfo("RealtimeController SendHeartBeat: " + UnityEngine.JsonUtility.ToJson(body.payload) + " ======");
    }
    /// <summary>
    /// Sends 100 zero bytes, which is 50 silent 16-bit samples, marked final.
    /// </summary>
    private void SendZeroPCM()
    {
        CommonUtil.LogInfo("RealtimeController silentVoice SendZeroPCM:  ======");
        int len = 100;
        Byte[] data = new Byte[len];
        for (int i = 0; i < len; i++) {
            data[i] = 0;
        }
        SendVoicePCM(data, true);
    }

    /// <summary>
    /// Closes the socket and clears the mode flags; the static instance is kept, so Instance
    /// returns this same object afterwards.
    /// </summary>
    public void Dispose()
    {
        CommonUtil.LogInfo("Realtime Dispose");
        realtimeWs.Close();
        reconnecting = false;
        reconnectOk = false;
        SendTextSwitch = false;
        TextDrive = false;
    }

    /// <summary>
    /// Base64-encodes the bytes and writes them into the payload held in wssConfig, along with the
    /// next sequence number and the final flag, then wraps that shared payload and sends it as
    /// JSON. Because the config object itself is changed, its last audio, seq and flag stay set
    /// until the next call. An empty array gives an empty string and sends nothing.
    /// </summary>
    public void SendVoicePCM(Byte[] data, bool isFinal = false)
    {
        string s_base64 = System.Convert.ToBase64String(data, Base64FormattingOptions.None);

        if (s_base64 != "" && RealtimeWs.getWebSocket())
        {
            var audioData = new LiveStreamWssPayloadData();
            wssConfig.payload.Payload.Data.Audio = s_base64;
            wssConfig.payload.Payload.Data.Seq = ++this.seq;
            wssConfig.payload.Payload.Data.IsFinal = isFinal;
            audioData.Payload = wssConfig.payload.Payload;
            RealtimeWs.sendPcm(UnityEngine.JsonUtility.ToJson(audioData));
            TimeSpan timeSpan = DateTime.Now - lastSendTime;
            CommonUtil.LogInfo(TAG + $"SendVoicePCM:{s_base64.Length},Interval:{(timeSpan.Milliseconds)},isFinal:{isFinal}");
            lastSendTime = DateTime.Now;//update to last
        }

    }

    /// <summary>
    /// Ends the stream with one silent 16-bit sample marked final.
    /// </summary>
    public void SendVoiceEnd() {
        SendVoicePCM(new byte[2], true);
    }

}
