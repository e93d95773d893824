/*
 * Stops a live broadcast and returns the UI to its pre-live state, starts a live session, drives
 * the script-format dropdown and the live/on-demand scene tabs, and inserts an on-demand scene
 * into a running live. Every method works on RoomController fields shared with the rest of the
 * partial class, such as livingPlay, realtimeLiving, ondemandPlaying, the on-demand voice lists
 * and the captured human-video playback position. WidgetClickStopLive clears the counters that
 * liveStartClickHandle and ondemandInsert later rely on. Before ondemandInsert plays a scene's
 * lip-sync clip, it records where the current ai-human video was.
 */
using System;
using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
public partial class RoomController : IDisposable
{
    //播放控制面板默认项
    public void WidgetClickStopLive(ClickEvent evt)
    {
        // Teardown runs in order: dialogue, the random script runner and comments stop first, then
        // playback flags and counters are cleared, so a later start begins again at script row 0
        // and scene index 0.
        CommonUtil.LogInfo("WidgetClickStopLive 停止直播", null);
        dialogueEnd();
        RandomScriptController.Instance.stopRun();
        closeCommentInteraction();
        CommentListController.Instance.clearComment();

        Dialog_CloseLiveSetPopup.Setting.Clear();
        topBar.SwitchLiving(false, null, null, null);
        topBar.ToggleBackBtn(true);
        livingPause = false;
        liveLoopSwitch = false;
        curScriptRow = 0;
        curLivingSenceI = 0;
        onDemandCurSceneVoiceList.Clear();
        ondemandSceneList.Clear();
        ondemandPlaying = false;
        // The pause mask and the dialogue panel are hidden here, so a stop made while paused does
        // not leave the overlay on screen.
        rootView.Query<VisualElement>("LivingPauseMaskWrap").First().style.display = DisplayStyle.None;
        livingRankingShow = false;
        interactEnable = false;
        Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenParent").gameObject.SetActive(false);
        rootView.Query<VisualElement>("DialogueWrap").First().style.display = DisplayStyle.None;
        livingPlay = false;
        liveTimer = 0;
        liveAnimationTime = 0;
        realtimeLiveAnimationTime = 0;
        reConnectRealtime = false;
        reConnectRealtimeLock = false;
        // Each of the two OBS connections, vertical and horizontal, is stopped on its own and only
        // when its stream reports active. Each has its own try block, so an error on one
        // connection is only logged and the rest of the teardown still runs.
        if (obsVertical.IsConnected)
        {
            try
            {
                if (obsVertical.GetStreamStatus().IsActive)
                {
                    obsVertical.StopStream();
                }
            }
            catch (Exception e)
            {
                CommonUtil.LogError("stopStream error:" + e.Message);
            }
        }

        if (obsHorizon.IsConnected)
        {
            try
            {
                if (obsHorizon.GetStreamStatus().IsActive)
                {
                    obsHorizon.StopStream();
                }
            }
            catch (Exception e)
            {
                CommonUtil.LogError("stopStream error:" + e.Message);
            }
        }
        // Both canvases are pointed back at the main camera, and the first child of each recorder
        // box is deactivated.
        GameObject MainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = MainCamera.GetComponent<Camera>();
        GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = MainCamera.GetComponent<Camera>();
        GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.SetActive(false);
        GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.SetActive(false);
        livingScriptWidget.Dispose();
        rootView.Query<VisualElement>("LiveingRNoOpenWrap").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LivingClimbTipWrap").First().style.display = DisplayStyle.None;
        rootView.Query<Label>("LivingClimbTip").First().text = "";
        GameObject.Find("Front_Canvas/BackGround").transform.GetChild(4).gameObject.SetActive(false);
        LiveController.Instance.SupportRealtime = false;
        // Three exclusive branches follow: Live2D, then realtime, then the video/ai-human mode.
        // Live2D is tested first, so when UsingLive2d and realtimeLiving are both true only the
        // Live2D branch runs, and RealtimeController.Instance.Dispose is not called there.
        if (UsingLive2d)
        {
            realtimeLiving = false;
            liveStreamLoadingComplete = false;
            liveStreamLoadingTime = 0f;
            LiveController.Instance.closeRealtimeStream();
            // Setting the video_preview preference to 0 records that the preview is off.
            PlayerPrefs.SetInt("video_preview", 0);
            livingPlaying = false;
            liveDetalTime = 0;
            QAPK.Instance.Enabled = false;
            QAPK.Instance.SetActive(true);
            Live2DSpeaker.Instance.ClearCacheVoice();
            MicrophoneController.Instance.Dispose();
            MainContainer.Instance.viewSwitch("liveDetail", "");
            rootView.Query<VisualElement>("BroadcastDWMRight").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LiveingRight").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("BroadcastDWRight").First().style.display = DisplayStyle.Flex;
        }
        else if (realtimeLiving)
        {
            realtimeLiving = false;
            liveStreamLoadingComplete = false;
            liveStreamLoadingTime = 0f;
            RealtimeController.Instance.Dispose();
            LiveController.Instance.closeRealtimeStream();
            PlayerPrefs.SetInt("video_preview", 0);
            livingPlaying = false;
            liveDetalTime = 0;
            QAPK.Instance.Enabled = false;
            QAPK.Instance.SetActive(true);
            MainContainer.Instance.viewSwitch("liveDetail", "");
        }
        else
        {
            if (SceneListController.Instance.aihumanUnit != null)
            {
                UICanvasManagerInit.Instance.StopAniHuman();
                UnitData aihumanUnit = SceneListController.Instance.aihumanUnit;
                string mat_id = aihumanUnit.attr.mat_id;
                aihumanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + mat_id + ".mp4";
                aihumanUnit.mat_localtype = 2;
                aihumanUnit.mat_localLoop = true;
                UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
            }
            MBSingleton<AudioSpeaker>.Instance.Stop();

            // The first scene of LiveSceneList is selected again, so that list must not be empty
            // or the [0] index throws.
            String sceneId = SceneListController.Instance.LiveSceneList[0].id;
            selectLivingScene(sceneId, true);

            //恢复启动直播界面
            rootView.Query<VisualElement>("BroadcastDWMRight").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LiveingRight").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("BroadcastDWRight").First().style.display = DisplayStyle.Flex;
            UnitData unitData = null;
            // The return view depends on the ai-human material. With no id, no unit, or a mat_type
            // of "0" or "", it goes to main; any other mat_type goes to livingGenerated.
            if (SceneListController.Instance.AihumanId != "")
            {
                unitData = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            }
            if (unitData is null || unitData.attr.mat_type == "0" || unitData.attr.mat_type == "")
            {
                ViewSwitch("main");
            }
            else
            {
                ViewSwitch("livingGenerated");
            }
        }
        // From here on the code runs after every branch: popup and noise icons are reset, the
        // camera is closed and the realtime websocket is closed.
        rootView.Query<VisualElement>("ExePopupWrap").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("NoiseWIcon1").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("NoiseWIcon2").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("ExePopupWOpen").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("ExePopupWClose").First().style.display = DisplayStyle.Flex;
        ExeUtil.CloseCamera();
        RealtimeController.Instance.RealtimeWs.Close();
        // Tells the server the live session ended for the studio_id stored in PlayerPrefs. The
        // response is only logged.
        StudioSrv.liveSERecord(PlayerPrefs.GetString("studio_id"), "end", response =>
        {
            Debug.Log("====== liveSERecord - end - response.Text: " + response.Text + " ======");
        });
        // Only when getWebSocket() returns true is a studio.callbackNotice sent, with action
        // "end", status "1" and the stored token.
        if (MainContainer.Instance.BestHttpWs.getWebSocket())
        {
            WebsocketStruct wsStruct = new WebsocketStruct();
            wsStruct.cmd = "studio.callbackNotice";
            WebsocketStructData wsData = new WebsocketStructData();
            wsData.studio_id = PlayerPrefs.GetString("studio_id");
            wsData.action = "end";
            wsData.token = PlayerPrefs.GetString("token");
            wsData.status = "1";
            wsStruct.data = wsData;
            MainContainer.Instance.BestHttpWs.send(wsStruct);
        }

        // In cloud-server mode the open status "20" is reported for the studio, and the reply is
        // only logged.
        if (CommonUtil.CloudServerLive)
        {
            CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "20", res =>
            {
                CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text, null);
            });
        }

        // Audio is switched off only if it is currently on.
        if (RegisterVSC.isVAudioOn)
        {
            RegisterVSC.SwitchAudio(false, true);
        }
    }
    /// <summary>
    /// Starting a live swaps the right-hand panels the opposite way from the stop handler. For
    /// every scene whose page_type is "0", it loads each unit except those of unit_type "9" and
    /// selects the scene without the flag that the stop handler passes, then calls startLive.
    /// </summary>
    public void liveStartClickHandle(ClickEvent evt)
    {
        Debug.Log("直播开始");
        livingPlay = true;
        rootView.Query<VisualElement>("BroadcastDWMRight").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveingRight").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("BroadcastDWRight").First().style.display = DisplayStyle.None;
        isInit = false;
        foreach (SceneData sceneData in SceneListController.Instance.LiveSceneList)
        {
            // The unit-id map is read before the page_type check, so every scene in LiveSceneList
            // needs an entry in PageUnitList, even scenes that are then skipped.
            Dictionary<string, string> pageUnitIds = UnitSrv.PageUnitList[sceneData.id];
            if (sceneData.page_type != "0")
            {
                continue;
            }
            foreach (string unitId in pageUnitIds.Keys)
            {
                UnitData unitData = UnitSrv.getUnit(unitId);
                if (unitData.unit_type == "9") continue;
                UICanvasManagerInit.Instance.LoadModuleData(unitData, true);
            }
            selectLivingScene(sceneData.id, false);
        }
        startLive();
    }

    public void createLiveTipCancel(ClickEvent evt)
    {
        Debug.Log("widget createLiveTipCancel");
    }

    public void aihumanFormatHandle()
    {
    }

    /// <summary>
    /// Builds the script-format dropdown. It preselects value "1" (plain text) and shows the first
    /// tip panel, matching what changeScriptDropdown shows for type "1".
    /// </summary>
    private void scriptFormatDropdown()
    {
        //初始化下拉列表
        VisualElement dropdownRow = rootView.Query<VisualElement>("LiveScriptDropdownWrap").First().Query<VisualElement>("DropdownWidgetMask").First();
        //采用默认选项
        String defaultText = "纯文本格式";
        String defaultValue = "1";
        DropdownController.Instance.dropdownChange("LiveScriptDropdown", defaultValue, defaultText);
        VisualElement tipWrap1 = rootView.Query<VisualElement>("LiveScriptTipWrap").First();
        VisualElement tipWrap2 = rootView.Query<VisualElement>("LiveScriptTip2Wrap").First();
        if (defaultValue == "1")
        {
            tipWrap1.style.display = DisplayStyle.Flex;
            tipWrap2.style.display = DisplayStyle.None;
        }
        else
        {
            tipWrap1.style.display = DisplayStyle.None;
            tipWrap2.style.display = DisplayStyle.Flex;
        }
        // Each click rebuilds the two options, with values "1" and "2" carried in tooltip, and
        // opens the list anchored at the clicked element. StopPropagation keeps the click from
        // reaching parent handlers.
        dropdownRow.RegisterCallback<ClickEvent>(evt =>
        {
            evt.StopPropagation();
            List<DropdownData> dataList = new List<DropdownData>();
            dataList.Add(new DropdownData { title = "纯文本格式", tooltip = "1"});
            dataList.Add(new DropdownData { title = "带时间格式的文本", tooltip = "2" });
            DropdownController.Instance.dataInit(dataList, "scriptDropdown", false);
            VisualElement dropdownContainer = evt.target as VisualElement;
            DropdownController.Instance.dropdownInit(dropdownContainer, "DropDownWidgetContainer", 0, 0, 0);
        });
    }

    /// <summary>
    /// Type "1" shows the plain-text tip. Any other value, including "2", shows the second tip.
    /// </summary>
    public void changeScriptDropdown(String type, String text)
    {
        DropdownController.Instance.dropdownChange("LiveScriptDropdown", type, text);
        Debug.Log("====== changeScriptDropdown type: " + type + " - text: " + text + " ======");
        VisualElement tipWrap1 = rootView.Query<VisualElement>("LiveScriptTipWrap").First();
        VisualElement tipWrap2 = rootView.Query<VisualElement>("LiveScriptTip2Wrap").First();
        if (type == "1")
        {
            tipWrap1.style.display = DisplayStyle.Flex;
            tipWrap2.style.display = DisplayStyle.None;
        }
        else
        {
            tipWrap1.style.display = DisplayStyle.None;
            tipWrap2.style.display = DisplayStyle.Flex;
        }
    }

    /// <summary>
    /// Only the player name and event type are logged. The error code is not used.
    /// </summary>
    private void playerHandleEvent(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code)
    {
        Debug.Log("MediaPlayer " + mp.name + " generated event: " + eventType);
    }

    // 直播脚本中场景切换相关代码

    // 初始化直播中tab
    private void sceneTabToggle()
    {
        // The tab bar's first child is the live tab and its second the on-demand tab. The click
        // handler sits on the container, so clicks on either child bubble up to sceneTabClick.
        VisualElement sceneTabTop = rootView.Query<VisualElement>("LiveMLTop").First();
        sceneTabTop.ElementAt(0).EnableInClassList("active", true);
        sceneTabTop.ElementAt(1).EnableInClassList("active", false);
        rootView.Query<VisualElement>("LiveMLList").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveMLOnList").First().style.display = DisplayStyle.None;
        sceneTabTop.RegisterCallback<ClickEvent>(sceneTabClick);
    }

    // 直播和点播tab切换点击回调
    private void sceneTabClick(ClickEvent evt)
    {
        // The clicked Label's tooltip picks the tab. If the target is not a Label, type is null,
        // neither branch matches, and sceneType and the display stay as they are.
        string type = (evt.target as Label)?.tooltip;
        VisualElement sceneTabTop = rootView.Query<VisualElement>("LiveMLTop").First();
        ScrollView sceneTabLiveList = rootView.Query<ScrollView>("LiveMLList").First();
        ScrollView sceneTabOnDemandList = rootView.Query<ScrollView>("LiveMLOnList").First();
        if (type == "livescene")
        {
            // sceneType 1 means the live list is shown and 2 means the on-demand list.
            sceneType = 1;
            sceneTabTop.ElementAt(0).EnableInClassList("active", true);
            sceneTabTop.ElementAt(1).EnableInClassList("active", false);
            sceneTabLiveList.style.display = DisplayStyle.Flex;
            sceneTabOnDemandList.style.display = DisplayStyle.None;
        }
        else if (type == "ondemandscene")
        {
            sceneType = 2;
            sceneTabTop.ElementAt(0).EnableInClassList("active", false);
            sceneTabTop.ElementAt(1).EnableInClassList("active", true);
            sceneTabLiveList.style.display = DisplayStyle.None;
            sceneTabOnDemandList.style.display = DisplayStyle.Flex;
        }
    }

    // 初始化点播相关dom
    private void onDemandInit()
    {
        // 控制表里配置的点播功能是否开启
        var onDemandConfig = PlayerPrefs.GetInt("studio_type"); //1开启 0不开启
        Debug.Log(string.Format("====== studioType: {0} ======", onDemandConfig));
        VisualElement sceneTabTop = rootView.Query<VisualElement>("LiveMLTop").First();
        ScrollView sceneTabLiveList = rootView.Query<ScrollView>("LiveMLList").First();
        // When studio_type is 1, the tab bar is hidden, the live list gets height 800 and the add
        // button gets no handler. Any other value shows the tabs at list height 740 and registers
        // the add handler.
        if (onDemandConfig == 1)
        {
            sceneTabTop.style.display = DisplayStyle.None;
            sceneTabLiveList.style.height = 800;
            return;
        }

        sceneTabTop.style.display = DisplayStyle.Flex;
        sceneTabLiveList.style.height = 740;
        rootView.Query<VisualElement>("LiveMLOnLAdd").First().RegisterCallback<ClickEvent>(addOnDemandClick);
    }

    // 添加点播按钮点击回调
    private void addOnDemandClick(ClickEvent evt)
    {
        evt.StopPropagation();
        // Opens the OnDemand dialog under Root_Dialogs with type 1 and an empty title.
        // StopPropagation keeps the click from reaching the tab bar handler.
        MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml/OnDemand", UIName.GetAttchView("Root_Dialogs"),
            new OnDemandPopInfo { title = "", type = 1 });
        return;
    }


    // 点播某个场景脚本插入回调
    public void ondemandInsert(SceneData data)
    {
        // Collects the voices whose page_id equals the scene id. If onDemandAllVoiceList is empty,
        // it returns before anything changes, so the previous scene's voices and flags stay as
        // they were.
        Debug.Log("ondemandInsert scenedata:" + JsonUtility.ToJson(data));
        if (onDemandAllVoiceList.Count <= 0) { return; }
        onDemandCurSceneVoiceList.Clear();
        foreach (VoiceData voice in onDemandAllVoiceList)
        {
            Debug.Log("====== ondemandInsert: " +
                      JsonUtility.ToJson(voice) + " ======");
            if (voice.page_id == data.id)
            {
                onDemandCurSceneVoiceList.Add(voice);
                Debug.Log("====== ondemandInsert voice: " + voice.voice + " ======");
            }
        }
        
        // On-demand playback restarts at row 0 with timing not yet initialised and completion
        // cleared. This happens even when no voice matched the scene.
        onDemandDetalTime = 0;
        ondemandCurScriptRow = 0;
        ondemandPlaying = true;
        onDemandComple = false;
        onDemandTimeInit = false;
        Loading.Close();
        string newsceneId = data.id;
        
        // In realtime mode only the scene switches; the ai-human video steps below are skipped.
        if (realtimeLiving)
        {
            selectLivingScene(newsceneId, false);
            return;
        }
        UnitData aihumanUnit = null;
        if (SceneListController.Instance.AihumanId != "")
        {
            aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
        }
        // Outside realtime mode the scene is selected only for an ai-human unit whose mat_type is
        // neither "0" nor "". With no such unit, the state above is reset but no scene is
        // selected.
        if (aihumanUnit != null && aihumanUnit.attr.mat_type != "0" && aihumanUnit.attr.mat_type != "")
        {
            GameObject unitObj = Singleton<ServerDataControll>.Instance._allCreatObj[SceneListController.Instance.AihumanId]
                .newObj;
            CommonUtil.LogInfo("onDemand humanObj:" + unitObj, null);
            // When not paused, the current human video time, the clip index and the clip list are
            // captured before the lip-sync clip replaces them. An exception there is only logged,
            // and the scene switch below still happens.
            if (!livingPause)
            {
                try
                {
                    if (unitObj.GetComponentInChildren<IAiHuman>() != null)
                    {
                        liveHumanTime = unitObj.GetComponentInChildren<IAiHuman>().GetCurrentTime();
                    }
                    else
                    {
                        liveHumanTime = 0;
                    }
                    int videoNum = 0;
                    if (unitObj.GetComponent<AiHumanGreen>())
                    {
                        videoNum = unitObj.GetComponent<AiHumanGreen>().videoUrls.Count;
                        liveHumanVideoIndex = unitObj.GetComponent<AiHumanGreen>().PlayerIndex;
                    }
                    else if (unitObj.GetComponent<AiHumanTransparent>())
                    {
                        videoNum = unitObj.GetComponent<AiHumanTransparent>().videoUrls.Count;
                        liveHumanVideoIndex = unitObj.GetComponent<AiHumanTransparent>().PlayerIndex;
                    }
                    // liveHumanVideo keeps the last videoNum entries of the comma list. For
                    // example, "a,b,c,d" with videoNum 2 runs i from 2 to 3 and gives "c,d".
                    String[] localpathList = matLocalpathList.Split(",");
                    liveHumanVideo = "";
                    for (int i = localpathList.Length - videoNum; i < localpathList.Length; i++)
                    {
                        if (liveHumanVideo == "")
                            liveHumanVideo = localpathList[i];
                        else
                        {
                            liveHumanVideo = liveHumanVideo + "," + localpathList[i];
                        }
                    }
                    CommonUtil.LogInfo(string.Format("ondemandInsert liveHumanVideoIndex:{0},liveHumanVideo:{1}", liveHumanVideoIndex, liveHumanVideo), null);
                    getLivingVideoCurrentTime();
                }
                catch (Exception ex )
                {
                    Debug.LogError(ex);
                }
            }
           
            SceneData scene = SceneListController.Instance.GetScene(newsceneId);
            string humanlocalPath = "";
            String url = Application.persistentDataPath + "/lipvideocache/" + scene.studio_id + "/" + scene.id + ".mp4";
            //数字人视频贴图自定义素材
            if (humanlocalPath == "")
                humanlocalPath = "file:///" + url;
            else
                humanlocalPath = humanlocalPath + ",file:///" + url;

            // The ai-human unit plays that clip once (type 1, no loop) and is related to itself.
            // The module is updated before the scene is selected.
            UnitData unitData = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            unitData.mat_localpath = humanlocalPath;
            unitData.mat_localtype = 1;
            unitData.mat_localLoop = false;
            unitData.relate_unit_id = unitData.id;
            UICanvasManagerInit.Instance.UpdateModuleData(unitData);
            selectLivingScene(newsceneId, false);
        }
    }

    private void getLivingVideoCurrentTime()
    {
        try
        {
            // The time is sampled only while onDemandPreVideoPlayTime is zero or below, so a
            // positive value stays until something sets it back.
            if (onDemandPreVideoPlayTime <= 0)
            {
                // Uses the first deep child named MediaPlayer under Front_Canvas. If it has an
                // AVPro MediaPlayer, the time comes from the IAiHuman on that object; otherwise it
                // comes from a VideoPlayer in its children. Any exception is swallowed and the
                // value is left unchanged.
                GameObject unitPlayerObj = VideoTplDetailContainer
                    .FindDeepChild(GameObject.Find("Front_Canvas"), "MediaPlayer").gameObject;
                MediaPlayer unitPlayer = unitPlayerObj.GetComponent(typeof(MediaPlayer)) as MediaPlayer;
                if (unitPlayer != null)
                {
                    onDemandPreVideoPlayTime = unitPlayer.GetComponent<IAiHuman>().GetCurrentTime();
                }
                else
                {
                    VideoPlayer videoPlayer = unitPlayerObj.GetComponentInChildren<VideoPlayer>();
                    onDemandPreVideoPlayTime = videoPlayer.time;
                }
            }
        }
        catch
        {
            // ignored
        }
    }
}
