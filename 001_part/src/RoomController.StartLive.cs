/*
 * Starts and runs a live broadcast in the room view. startLive2 picks a mode from a string
 * ("live", "realtimeLive" or "live2dDriver") and fills the living script widget from per-page
 * voice lists. It gives the digital human a queued video playlist, binds the capture camera to a
 * render texture chosen by resolution and screen orientation, and connects two local OBS websocket
 * clients when takeover is on. livingTextSync is called with the index of a played line and an end
 * flag; it moves the script row and scene forward, and at the end finishes an on-demand insert, a
 * video export or a loop back. startLive is a shorter setup path that always uses 1080P,
 * liveTimerHandle and timeFormat drive the elapsed-time label, and Unload resets the init flags
 * and clears the canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System;

/// <summary>
/// 直播间
/// </summary>
public partial class RoomController : IDisposable
{
    /// <summary>
    /// Compares type to three exact strings. Any other value skips the mode-specific block but
    /// still runs the shared capture, OBS, on-demand label, virtual card and dialogue setup. Only
    /// "live" disposes the right status bar, fetches smart scripts and calls ViewSwitch("living")
    /// at the very end; the other modes leave the view as it is.
    /// </summary>
    private void startLive2(string type = "live")
    {
        UnityEngine.Debug.Log("widget startLive2 - type: " + type);

        liveDetalTime = 0;          // 先进行一个按钮间隔
        RandomScriptController.Instance.getRule();

        // 随机话术
        randomScriptTime = 0f;
        randomTotalTime = 0;

        commentConnectTipsInit();
        Loading.Close();
        MainContainer.Instance.navSwitch = false;

        // The resolution stays 1080P unless this is a cloud server live, which reads the saved
        // preference. The local path writes 1080P back, so later readers of the preference agree.
        // A missing preference comes back as "", which matches neither "1080P" nor "720P" below
        // and so selects the 480 textures.
        string videoExportResolution = "1080P";
        if (CommonUtil.CloudServerLive)
        {
            videoExportResolution = PlayerPrefs.GetString("video_export_resolution");
        }
        else
        {
            PlayerPrefs.SetString("video_export_resolution", "1080P");
        }

        livingRankingShow = false;
        livingScriptWidget = new LivingScriptWidget();
        curLivingSenceI = 0;

        SceneListController.Instance.genOnDemandList();
        OndemandPlaying = false;
        // Throws if livingSceneList is empty. Because curLivePageId starts as the first scene id,
        // the `== ""` checks in the loops below only take a voice page key when that first id is
        // itself empty.
        string curLivePageId = livingSceneList[0].id;
        rightContentType = "aihuman";
        commentContentRefreshSwitch = true;
        VisualElement widget;
        ScrollView curScriptList;
        VisualElement dialogueWrap = rootView.Query<VisualElement>("DialogueWrap").First();
        dialogueWrap.style.display = DisplayStyle.None;

        reConnectRealtime = false;
        reConnectRealtimeLock = false;

        // 重设脚本框
        curScriptList = rootView.Query<ScrollView>("LiveingLScriptList").First();
        // 实时等交互初始化
        VisualElement widgetWrap = rootView.Query<VisualElement>("RealtimeWrap").First();
        widgetWrap.style.display = DisplayStyle.None;

        UnityEngine.Debug.Log("====== startLive fistPageId: " + curLivePageId + " ======");

        commentTagReset("aihuman");

        // The "live" mode builds its scripts from livingVoiceList and its playlist from
        // livingSceneList2. The other two modes read voiceList and build no playlist.
        if (type == "live")
        {
            // 切换直播状态
            topBar.SwitchLiving(true, WidgetClickStopLive, pauseLiveClick, recoveryLiveClick);
            PlayerPrefs.SetInt("living", 1);
            curScriptList.style.height = 740;

            // 生成脚本
            foreach (KeyValuePair<string, List<VoiceData>> pageVoices in livingVoiceList)        // 循环正常语音，不包含插播语音
            {
                string pageId = pageVoices.Key;
                if (curLivePageId == "")
                {
                    curLivePageId = pageId;
                }
                List<VoiceData> pageVoiceList = pageVoices.Value;

                // Only pages whose first voice has page_type "0" get a title and content rows, so
                // each page list must hold at least one entry. When no scene title is found, this
                // mode appends the first voice's id to the localized "场景" label, while the other
                // modes use a running counter instead.
                if (pageVoiceList[0].page_type == "0")
                {
                    string titleStr = SceneListController.Instance.GetSceneTitle(pageVoiceList[0].page_id);
                    string title = titleStr != "" ? titleStr : UILocalization.GetLocalText("场景") + pageVoiceList[0].id;
                    livingScriptWidget.AddScrollTitle(title);
                    // 把脚本加入到页面中去
                    foreach (VoiceData voice in pageVoiceList)
                    {
                        livingScriptWidget.AddScrollContent(voice.content);
                    }
                }
            }
            livingScriptWidget.AddScrollContent("");
            curScriptRow = 0;
            matLocalpathList = "";

            // 加载动画
            liveLoopPath = "";
            // i numbers the playlist entries 0, 1, 2… in the same order as the paths in
            // matLocalpathList.
            int i = 0;
            liveSenceList.Clear();

            foreach (SceneData scenePage in livingSceneList2)
            {
                if (scenePage.page_type == "1") continue;
                var curSenceMatPath = Application.persistentDataPath + "/lipvideocache/" + scenePage.studio_id + "/" + scenePage.id + ".mp4";
                if (matLocalpathList == "")
                {
                    matLocalpathList = "file:///" + curSenceMatPath;
                }
                else
                {
                    matLocalpathList = matLocalpathList + ",file:///" + curSenceMatPath;
                }

                liveLoopPath = matLocalpathList;

                LoopSetSenceData loopSetSenceData = new LoopSetSenceData();
                loopSetSenceData.id = scenePage.id;
                loopSetSenceData.path = curSenceMatPath;

                liveSenceList[i++] = loopSetSenceData;
            }
            // With a digital human present, its unit receives the whole playlist as a non-looping
            // queue and is related to itself. UpdateModuleData then applies this before the first
            // scene is selected below. An empty AihumanId leaves the unit untouched.
            if (SceneListController.Instance.AihumanId != "")
            {
                var humanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                humanUnit.mat_localpath = matLocalpathList;
                humanUnit.mat_localtype = 1;        // 队列播放
                humanUnit.mat_localLoop = false;    // 核心播放不能循环
                humanUnit.relate_unit_id = humanUnit.id;
                UnityEngine.Debug.Log("humanUnit;" + JsonUtility.ToJson(humanUnit));
                UICanvasManagerInit.Instance.UpdateModuleData(humanUnit);
            }
            selectLivingScene(curLivePageId);
            // 互动面板
            widget = rootView.Query<VisualElement>("BroadcastDWMRight").First();
            widget.style.display = DisplayStyle.None;
            widget = rootView.Query<VisualElement>("LiveingRight").First();
            widget.style.display = DisplayStyle.Flex;
            widget = rootView.Query<VisualElement>("BroadcastDWRight").First();
            widget.style.display = DisplayStyle.None;
        }
        else if (type == "realtimeLive")
        {
            // The realtime mode wires the realtime pause and recovery handlers. Its script list is
            // 610 high instead of 740 because the RealtimeWrap interaction area is shown as well.
            topBar.SwitchLiving(true, WidgetClickStopLive, realtimePauseLiveClick, realtimeRecoveryLiveClick);
            curScriptList.style.height = 610;

            // 生成脚本
            int listTitleNum = 1;
            foreach (KeyValuePair<string, List<VoiceData>> pageVoices in voiceList)        // 循环正常语音，不包含插播语音
            {
                string pageId = pageVoices.Key;
                if (curLivePageId == "")
                {
                    curLivePageId = pageId;
                }
                List<VoiceData> pageVoiceList = pageVoices.Value;

                if (pageVoiceList[0].page_type == "0")
                {
                    string titleStr = SceneListController.Instance.GetSceneTitle(pageVoiceList[0].page_id);
                    // listTitleNum counts only titled pages, so the second page_type "0" page
                    // without a title becomes "场景2" whatever its voice id.
                    string title = titleStr != "" ? titleStr : UILocalization.GetLocalText("场景") + listTitleNum.ToString();
                    listTitleNum += 1;
                    livingScriptWidget.AddScrollTitle(title);

                    // 把脚本加入到页面中去
                    foreach (VoiceData voice in pageVoiceList)
                    {
                        livingScriptWidget.AddScrollContent(voice.content);
                    }
                }
            }
            livingScriptWidget.AddScrollContent("");

            // 开启直播长链接websocket
            RealtimeController.Instance.wssInit();
            RealtimeController.Instance.startInit();
            widgetWrap.style.display = DisplayStyle.Flex;
            // 实时等交互初始化
            widget = rootView.Query<VisualElement>("BroadcastDWMRight").First();
            widget.style.display = DisplayStyle.None;
            widget = rootView.Query<VisualElement>("LiveingRight").First();
            widget.style.display = DisplayStyle.Flex;

            widget = rootView.Query<VisualElement>("BroadcastDWRight").First();
            widget.style.display = DisplayStyle.None;
        }
        else if (type == "live2dDriver")
        {
            // Reuses the realtime pause and recovery handlers but opens no websocket. It adds
            // microphone handling and the loop dropdown instead.
            topBar.SwitchLiving(true, WidgetClickStopLive, realtimePauseLiveClick, realtimeRecoveryLiveClick);

            curScriptList.style.height = 610;

            // 生成脚本
            int lscriptNum = 1;
            foreach (KeyValuePair<string, List<VoiceData>> pageVoices in voiceList)        // 循环正常语音，不包含插播语音
            {
                var pageId = pageVoices.Key;
                if (curLivePageId == "")
                {
                    curLivePageId = pageId;
                }
                var pageVoiceList = pageVoices.Value;

                if (pageVoiceList[0].page_type == "0")
                {
                    string titleStr = SceneListController.Instance.GetSceneTitle(pageVoiceList[0].page_id);
                    string title = titleStr != "" ? titleStr : UILocalization.GetLocalText("场景") + lscriptNum.ToString();
                    lscriptNum += 1;
                    livingScriptWidget.AddScrollTitle(title);

                    // 把脚本加入到页面中去
                    foreach (VoiceData voice in pageVoiceList)
                    {
                        livingScriptWidget.AddScrollContent(voice.content);
                    }
                }
            }
            livingScriptWidget.AddScrollContent("");
            widgetWrap.style.display = DisplayStyle.Flex;
            // 实时等交互初始化
            widget = rootView.Query<VisualElement>("BroadcastDWMRight").First();
            widget.style.display = DisplayStyle.None;
            widget = rootView.Query<VisualElement>("LiveingRight").First();
            widget.style.display = DisplayStyle.Flex;

            widget = rootView.Query<VisualElement>("BroadcastDWRight").First();
            widget.style.display = DisplayStyle.None;

            curScriptRow = 0;
            MicrophoneController.Instance.Init(rootView);
            // While the microphone records, the current Live2D speech is pushed onto a stash and
            // Inserting is set. On close the steps run in reverse: Inserting is cleared first,
            // then the stash is popped.
            MicrophoneController.Instance.OnRecordingOpen = (bool b) =>
            {
                if (b)
                {
                    MBSingleton<Live2DSpeaker>.Instance.StashPush();
                    MBSingleton<Live2DSpeaker>.Instance.Inserting = true;
                }
                else
                {
                    MBSingleton<Live2DSpeaker>.Instance.Inserting = false;
                    MBSingleton<Live2DSpeaker>.Instance.StashPop();
                }
            };

            liveLoopDropdownInit();
        }

        // 解决录制黑色问题
        GameObject captureCamera = GameObject.FindGameObjectWithTag("CaptureCamera");
        GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = captureCamera.GetComponent<Camera>();
        GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = captureCamera.GetComponent<Camera>();

        GameObject LiveRecorderBox = GameObject.Find("LiveRecorderBox");
        GameObject RecorderCanvasBox = GameObject.Find("RecorderCanvasBox");
        // Only the first child of each recorder box is activated.
        LiveRecorderBox.transform.GetChild(0).gameObject.SetActive(true);
        RecorderCanvasBox.transform.GetChild(0).gameObject.SetActive(true);

        RenderTexture curRenderTexture;
        // ScreenMode 1 takes the landscape branch. In both branches "1080P" and "720P" pick their
        // own texture, and every other value falls through to the 480 texture.
        if (UICanvasManagerInit.Instance.ScreenMode == 1)
        {   // 横屏
            // 解决录制绿屏问题
            if (videoExportResolution == "1080P")
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal");
            }
            else if (videoExportResolution == "720P")
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal720");
            }
            else
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal480");
            }

            // The landscape preview spans x 0.2568–0.7432 (width 0.4864) and y 0.3–0.697674 of the
            // parent. The portrait preview below spans x 0.32–0.68 and y 0–0.9302.
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.2568f, 0.3f);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.7432f, 0.697674f);
        }
        else
        {   //竖屏
            // 解决录制绿屏问题
            if (videoExportResolution == "1080P")
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTexture");
            }
            else if (videoExportResolution == "720P")
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTexture720");
            }
            else
            {
                curRenderTexture = Resources.Load<RenderTexture>("CaptureTexture480");
            }

            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.32f, 0f);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.68f, 0.9302f);
        }


        // The RawImage shows the same texture the capture camera renders into, so the preview
        // displays exactly what is recorded.
        GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<UnityEngine.UI.RawImage>().texture = curRenderTexture;   // 把录制范围放到UI上例遮盖
        captureCamera.GetComponent<Camera>().targetTexture = curRenderTexture;

        // GetInt returns 0 when "api_takeover" was never saved, which leaves takeover off. The OBS
        // clients connect only when the flag is 1 and a stream address is saved: the vertical
        // client on local port 4455, the horizontal one on 4456, both with an empty password.
        int takeoverFlag = PlayerPrefs.GetInt("api_takeover");
        streamPushUrl = PlayerPrefs.GetString("takeover_streamaddr");
        streamPushServer = PlayerPrefs.GetString("takeover_stream_server");
        if (takeoverFlag == 1 && streamPushUrl != null && streamPushUrl != "")
        {
            obsVertical.ConnectAsync("ws://127.0.0.1:4455", "");
            obsHorizon.ConnectAsync("ws://127.0.0.1:4456", "");

        }
        // 插播按钮状态 标记一下
        if (SceneListController.Instance.AihumanId != "")
        {
            var humanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            if (humanUnit.attr.mat_type == "0" || humanUnit.attr.mat_type == "")
            {
                rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Visible;
            }
            else
            {
                rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Hidden;
            }

        }
        else
        {
            rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Hidden;
        }

        VisualElement content_pop = rootView.Query<VisualElement>("ExePopupWrap").First();
        content_pop.style.display = DisplayStyle.Flex;
        // Resets the noise indicator to its first state.
        widget = rootView.Query<VisualElement>("NoiseWIcon1").First();
        widget.style.display = DisplayStyle.Flex;
        widget = rootView.Query<VisualElement>("NoiseWIcon2").First();
        widget.style.display = DisplayStyle.None;

        // 虚拟麦克风展示
        RegisterVSC.QueryVCardStatus();

        // Both virtual card icons are hidden first. The timer callback then shows exactly one of
        // them, based on RegisterVSC.isVAudioOn as it stands when the timer fires after the status
        // query was issued.
        widget = rootView.Query<VisualElement>("VCardIcon1").First();
        widget.style.display = DisplayStyle.None;
        widget = rootView.Query<VisualElement>("VCardIcon2").First();
        widget.style.display = DisplayStyle.None;

        MBSingleton<UICustomUpdater>.Instance.SetTimer(1, () =>
        {
            CommonUtil.LogInfo("QueryVCardStatus apply!");
            if (RegisterVSC.isVAudioOn)
            {
                rootView.Query<VisualElement>("VCardIcon2").First().style.display = DisplayStyle.Flex;
            }
            else
            {
                rootView.Query<VisualElement>("VCardIcon1").First().style.display = DisplayStyle.Flex;
            }
        });

        // Reports the start of the live to the studio service for the saved studio_id. The
        // response is only logged, and nothing here waits for it.
        StudioSrv.liveSERecord(PlayerPrefs.GetString("studio_id"), "start", (response) => {
            UnityEngine.Debug.Log("====== liveSERecord - start - response.Text: " + response.Text + " ======");
        });

        dialogueInit();

        if (type == "live")
        {
            // 稳定性加的 - 右击数据双重保险
            if (rightStatusBar != null) { rightStatusBar.Dispose(); }

            // 智能话术
            LiveOptimizationController.Instance.getRandomScript();

            this.ViewSwitch("living");
        }
    }

    /// <summary>
    /// index is a position in livingAllVoiceList on the script-row path. end marks the end of
    /// playback, either of an on-demand insert or of the whole list. The export_video and living
    /// preferences are read again on every call. showWidget starts true and turns false only in
    /// export mode.
    /// </summary>
    public void livingTextSync(int index, bool end)
    {
        int exportVideo = PlayerPrefs.GetInt("export_video");
        int living = PlayerPrefs.GetInt("living");
        bool showWidget = true;                                // 是否显示
        CommonUtil.LogInfo("livingTextSync index:" + index.ToString() + ",end:" + end.ToString() + "exportVideo: " + exportVideo.ToString() + " ondemandPlaying:" + ondemandPlaying.ToString() + " mmatLocalpathList:" + matLocalpathList);

        // 如果播放完毕册显示录制完成
        UnitData aihumanUnit = null;
        // aihumanUnit stays null without an AihumanId. The non-end branch reads aihumanUnit.attr,
        // so that path needs a digital human to be set.
        if (SceneListController.Instance.AihumanId != "")
        {
            aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
        }
        if (end)
        {
            // 插播结束
            if (ondemandPlaying)
            {
                onDemandCurSceneVoiceList.Clear();
                ondemandSceneList.Clear();
                ondemandPlaying = false;
                onDemandComple = true;                      // 插播完成标记

                SceneListController.Instance.ondemandEndRest();
                livingScriptOnDemandAuto("living"); 	        // 自动播放话术脚本
            }
            else
            {
                // Resets animation time and clears the queued animations before choosing between
                // export completion and looping.
                liveAnimationTime = 0f;
                GUIAnimationContainer.Instance.animationQueueDataReset();
                if (exportVideo == 1)
                {
                    showWidget = false;
                    ViewSwitch("videoExportSuccess");         // 录屏结束
                }

                // showWidget is false only when exportVideo is 1. So after the export success
                // view, the digital human switches to its own figure video, fully related (type 2)
                // and looping.
                if (!showWidget)                              // 录制片头片尾
                {
                    UnitData aihumanUnit2 = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                    string aihumanMatId = aihumanUnit2.attr.mat_id;
                    aihumanUnit2.mat_localpath = "file:///" + (Application.persistentDataPath + "/aihuman/figure_" + aihumanMatId + ".mp4");
                    aihumanUnit2.mat_localtype = 2;       // 全关联播放
                    aihumanUnit2.mat_localLoop = true;    // 核心播放循环
                    UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit2);
                }
                else
                {
                    // 开始循环不能动态播放的bug
                    liveLoopSetDataProc();

                    liveAnimationTime = 0f;

                    // 直播片头改为直播结束播放，播放前结束动效
                    GUIAnimationContainer.Instance.animationQueueDataReset();

                    // Restores the cached digital human unit to the scene playlist as a
                    // non-looping queue, the same settings startLive2 applies.
                    if (SceneListController.Instance.aihumanUnit != null)
                    {
                        UnitData cacheHumanUnit = SceneListController.Instance.aihumanUnit;
                        cacheHumanUnit.mat_localpath = matLocalpathList;
                        cacheHumanUnit.mat_localtype = 1;                 // 全关联回到第一个场景 播放                                         
                        cacheHumanUnit.mat_localLoop = false;             // 核心播放不能循环
                        UICanvasManagerInit.Instance.UpdateModuleData(cacheHumanUnit);
                    }

                    // 直接返回切换下一个场景
                    if (liveLoopSwitch)
                    {
                        liveDetalTime = 0;
                        int listCount = livingSceneList.Count;
                        var curSenceI = curLivingSenceI;
                        curSenceI = (curSenceI >= listCount) ? (listCount - 1) : curSenceI;          // 解决curLivingSenceI超限问题
                        string curPageId = livingSceneList[curSenceI].id;
                        UnityEngine.Debug.Log(string.Format("====== liveLoopType: {0} - curLivingSenceI: {1} - _curLivingSenceI: {2} - curPageId: {3} - _livingSenceListLen: {4} - end: {5} ======", liveLoopType, curLivingSenceI, curSenceI, curPageId, listCount, end));
                        selectLivingScene(curPageId);
                    }
                    // 直接返回第一个场景
                    else
                    {
                        liveDetalTime = 0;
                        selectLivingScene(livingAllVoiceList[0].page_id);
                    }
                    // Loop types "1" and "3" keep the current script row; every other type rewinds
                    // the script view to row 0.
                    if (liveLoopType != "1" && liveLoopType != "3")
                    {
                        curScriptRow = 0;
                    }

                }
            }
        }


        // 顺序播放脚本
        else
        {
            // mat_type "0" or empty advances by script row. A finished row index i moves to row
            // i+1, and a scene is selected only when that row's page differs from lastLivePageId.
            // Example: 5 rows and index 2 give row 3 of 5. The last row (index 4) changes nothing
            // until the end call arrives.
            if (aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
            {
                // 场景类跳转场景
                if (index < livingAllVoiceList.Count - 1)
                {
                    // 下一个场景播放

                    string curPageId = livingAllVoiceList[index + 1].page_id;
                    if (curPageId != lastLivePageId)
                    {
                        selectLivingScene(curPageId);
                    }
                    curScriptRow = index + 1;
                    int curScriptCount = livingAllVoiceList.Count;
                    if (curScriptRow >= curScriptCount)
                    {
                        curScriptRow = 0;
                    }
                    if (!showWidget)
                    {
                        curScriptCount++;
                    }
                    UnityEngine.Debug.Log("widget curScriptCount:" + curScriptCount.ToString());
                    // The script view scrolls only while the "living" preference is 1.
                    if (living == 1)
                    {
                        livingScriptWidget.ScrollToTimerHandle(curScriptRow, curScriptCount);
                    }
                }
            }
            else
            {
                // 视频跳转场景
                if (liveLoopSwitch)
                {
                    // 全关联或循环
                    // 下一个场景播放
                    if (livingPauseRecovery) livingPauseRecovery = false;
                    if (!ondemandPlaying)
                    {
                        string curPageId = livingSceneList[curLivingSenceI].id;
                        selectLivingScene(curPageId);
                        UnityEngine.Debug.Log(string.Format("====== liveLoopType: {0} - liveLoopSwitch: {1} - curLivingSenceI: {2} - curPageId: {3} ======", liveLoopType, liveLoopSwitch, curLivingSenceI, curPageId));
                    }
                }
                else
                {
                    // 下一个场景播放
                    string livingSceneType = livingSceneList[curLivingSenceI].page_type;
                    UnityEngine.Debug.Log(string.Format("====== livingPause widget livingTextSync page_type: {0} - ondemandPlaying: {1} - count: {2} - index: {3} - end: {4} - curPageId: {5} - lastLivePageId: {6} - liveDetalTime: {7} - livingPauseRecovery: {8} ======", livingSceneType, ondemandPlaying, livingSceneList.Count, index, end, livingSceneList[curLivingSenceI].id, lastLivePageId, liveDetalTime, livingPauseRecovery));
                    if (livingPauseRecovery) livingPauseRecovery = false;
                    if (index < livingSceneList.Count && !ondemandPlaying && livingSceneType == "0")
                    {
                        // 是否与之前场景id相同
                        string curPageId = livingSceneList[curLivingSenceI].id;
                        if (curPageId != lastLivePageId)
                        {
                            selectLivingScene(curPageId);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 直播间开始直播
    /// </summary>
    private void startLive()
    {
        UnityEngine.Debug.Log("widget startLive");
        Loading.Close();
        MainContainer.Instance.navSwitch = false;
        livingScriptWidget = new LivingScriptWidget();

        // 切换直播状态
        topBar.SwitchLiving(true, WidgetClickStopLive, pauseLiveClick, recoveryLiveClick);

        SceneListController.Instance.genOnDemandList();
        OndemandPlaying = false;

        PlayerPrefs.SetInt("living", 1);
        // 生成脚本
        string curLivePageId = "";
        int listNum = 1;
        foreach (KeyValuePair<string, List<VoiceData>> pageVoices in voiceList)        // 循环正常语音，不包含插播语音
        {
            string pageId = pageVoices.Key;
            if (curLivePageId == "")
            {
                curLivePageId = pageId;
            }
            List<VoiceData> pageVoiceList = pageVoices.Value;

            if (pageVoiceList[0].page_type == "0")
            {
                string titleStr = SceneListController.Instance.GetSceneTitle(pageVoiceList[0].page_id);
                string title = titleStr != "" ? titleStr : UILocalization.GetLocalText("场景") + listNum.ToString();
                listNum += 1;
                livingScriptWidget.AddScrollTitle(title);

                // 把脚本加入到页面中去
                foreach (VoiceData voice in pageVoiceList)
                {
                    livingScriptWidget.AddScrollContent(voice.content);
                }
            }
        }
        livingScriptWidget.AddScrollContent("");
        UnityEngine.Debug.Log("====== startLive fistPageId: " + curLivePageId + " ======");
        selectLivingScene(curLivePageId);
        curScriptRow = 0;
        // Scrolls the script view to row 0 with a count of 1.
        livingScriptWidget.ScrollToTimerHandle(0, 1);

        if (SceneListController.Instance.AihumanId != "")
        {
            var humanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            humanUnit.mat_localpath = matLocalpathList;
            humanUnit.mat_localtype = 1;     // 队列播放
            humanUnit.mat_localLoop = false; // 核心播放不能循环
            humanUnit.relate_unit_id = humanUnit.id;
            UnityEngine.Debug.Log("humanUnit;" + JsonUtility.ToJson(humanUnit));
            UICanvasManagerInit.Instance.UpdateModuleData(humanUnit);
        }
        // 解决录制黑色问题
        GameObject LiveRecorderBox = GameObject.Find("LiveRecorderBox");
        GameObject RecorderCanvasBox = GameObject.Find("RecorderCanvasBox");
        LiveRecorderBox.transform.GetChild(0).gameObject.SetActive(true);
        RecorderCanvasBox.transform.GetChild(0).gameObject.SetActive(true);
        GameObject captureCamera = GameObject.FindGameObjectWithTag("CaptureCamera");
        GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = captureCamera.GetComponent<Camera>();
        GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = captureCamera.GetComponent<Camera>();

        RenderTexture curRenderTexture;
        // This path always forces the 1080P preference and loads only the full-size textures,
        // whatever the saved resolution was.
        PlayerPrefs.SetString("video_export_resolution", "1080P");  // 本地版不做操作，默认1080
        if (UICanvasManagerInit.Instance.ScreenMode == 1)
        {   // 横屏
            // 解决录制绿屏问题
            curRenderTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal");

            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.2568f, 0.3f);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.7432f, 0.697674f);
        }
        else
        {   //竖屏
            // 解决录制绿屏问题
            curRenderTexture = Resources.Load<RenderTexture>("CaptureTexture");

            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.32f, 0f);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.68f, 0.9302f);
        }


        GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<UnityEngine.UI.RawImage>().texture = curRenderTexture;   // 把录制范围放到UI上例遮盖
        captureCamera.GetComponent<Camera>().targetTexture = curRenderTexture;

        // 是否选择接管
        int takeoverFlag = PlayerPrefs.GetInt("api_takeover");
        streamPushUrl = PlayerPrefs.GetString("takeover_streamaddr");
        streamPushServer = PlayerPrefs.GetString("takeover_stream_server");

        CommonUtil.LogDebug("Obs StartLive");
        if (takeoverFlag == 1 && streamPushUrl != null && streamPushUrl != "")
        {
            CommonUtil.LogDebug("Obs StartLive2");
            obsVertical.ConnectAsync("ws://127.0.0.1:4455", "");
            obsHorizon.ConnectAsync("ws://127.0.0.1:4456", "");

        }

        // 插播按钮状态 标记一下
        if (SceneListController.Instance.AihumanId != "")
        {
            var humanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            if (humanUnit.attr.mat_type == "0" || humanUnit.attr.mat_type == "")
            {
                rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Visible;
            }
            else
            {
                rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Hidden;
            }

        }
        else
        {
            rootView.Q<Label>("LiveingLOnDemand").style.visibility = Visibility.Hidden;
        }

        ViewSwitch("living");
    }

    /// <summary>
    /// Adds one to liveTimer per call and rewrites the LiveingWTTime label. The unit of the count
    /// is set by whoever calls this.
    /// </summary>
    private void liveTimerHandle()
    {
        liveTimer++;
        Label widget = rootView.Query<Label>("LiveingWTTime").First();
        widget.text = timeFormat(liveTimer);
    }

    /// <summary>
    /// Formats the count as minutes:seconds without an hours field, zero-padding each part below
    /// 10. For example, 65 gives "01:05" and 3725 gives "62:05".
    /// </summary>
    private string timeFormat(int time)
    {
        int sec = time % 60;
        string segStr = sec < 10 ? string.Format("0{0}", sec) : string.Format("{0}", sec);
        int min = time / 60;
        string minStr = min < 10 ? string.Format("0{0}", min) : string.Format("{0}", min);
        return minStr + ":" + segStr;
    }

    /// <summary>
    /// Resets isInit and sceneListInit. Canvas content is cleared only when the canvas manager
    /// instance exists, and the right status bar is disposed when one is present.
    /// </summary>
    public void Unload()
    {
        UnityEngine.Debug.Log("widget RoomController Unload");
        isInit = false;
        sceneListInit = false;

        // 稳定性加的
        if (UICanvasManagerInit.Instance != null)
        {
            UICanvasManagerInit.Instance.ClearAll();
        }
        // 稳定性加的 - 右击数据双重保险
        if (rightStatusBar != null) { rightStatusBar.Dispose(); }
    }
}
