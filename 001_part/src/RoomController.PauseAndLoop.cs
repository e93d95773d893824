/*
 * Handles the live room's pause and resume, the live-loop mode, the server video export and some
 * panel setup. Pausing saves the digital human's playback position and its remaining video list
 * into fields, then switches it to a looping idle clip. Resuming replays the saved videos and
 * seeks back to the saved time. The loop-mode handler rewrites the shared scene index, script row
 * and video path fields that sceneChange advances.
 */
using UnityEngine;
using UnityEngine.UIElements;


public partial class RoomController : System.IDisposable
{
    public void commentConnectTipsInit(string type = ""){
        // Puts both connection status indicator groups back to their default icon, with the
        // success and failure icons hidden, before any connection result arrives.
        rootView.Query<VisualElement>("LiveCommentStatusIcons").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentSIDef").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentSISuccess").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentSIFaile").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentWsStatusIcons").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentWSIDef").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentWSISuccess").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentWSIFaile").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LivingClimbTipWrap").First().style.display = DisplayStyle.None;

        rootView.Query<Label>("LivingVCTip").First().text = UILocalization.GetLocalText("输入文本将自动转换为数字人语音");
        // Selects the digital human tab as the active right-hand panel. This field and the
        // "active" classes on the two tabs are set together so the logic and the view agree.
        rightContentType = "aihuman";
        VisualElement aihumanTab = rootView.Query<VisualElement>("LivingRBTabs").First().ElementAt(0);
        aihumanTab.EnableInClassList("active", true);
        // One handler, commentTagChange, serves both tabs; the string passed as user data
        // ("aihuman" or "question") tells it which tab was clicked.
        aihumanTab.RegisterCallback<ClickEvent, string>(commentTagChange, "aihuman");
        VisualElement questionTab = rootView.Query<VisualElement>("LivingRBTabs").First().ElementAt(1);
        questionTab.EnableInClassList("active", false);
        questionTab.RegisterCallback<ClickEvent, string>(commentTagChange, "question");
    }
    private void pauseLiveClick(ClickEvent evt)
    {
        evt.StopPropagation();
        CommonUtil.LogInfo("pauseLiveClick 直播暂停");
        // Swaps the top bar buttons so that only the resume button is offered while paused.
        topBar.ShowBtn(CommonData.RoomBtnType.PauseLive, false);
        topBar.ShowBtn(CommonData.RoomBtnType.RecoveryLive, true);
        rootView.Query<VisualElement>("LivingPauseMaskWrap").First().style.display = DisplayStyle.Flex;
        // livingPauseRecovery is cleared here and set by recoveryLiveClick, so the pair records
        // whether the last transition was a pause or a resume.
        livingPause = true;
        livingPauseRecovery = false;
        // AI数字人直播参数设置
        MBSingleton<AudioSpeaker>.Instance.Pause();
        UnitData aihumanUnit = null;
        // The whole digital human save-and-swap block, including the pause event sent at the end,
        // runs only when an aihuman id is set.
        if(SceneListController.Instance.AihumanId != ""){
            aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            Debug.Log("====== livingPause pauseLiveClick aihumanUnit.id: " + aihumanUnit?.id + " ======");
            // Playback state is captured only when mat_type is neither "0" nor empty. Any
            // exception while reading the scene object is logged and does not stop the idle-clip
            // swap below.
            if(aihumanUnit != null && aihumanUnit.attr.mat_type != "0" && aihumanUnit.attr.mat_type != ""){
                try{
                    GameObject go = Singleton<ServerDataControll>.Instance._allCreatObj[SceneListController.Instance.AihumanId].newObj;
                    if(go.GetComponentInChildren<IAiHuman>() != null){
                        // Stores the current playback time, which recoveryLiveClick later passes
                        // to Seek.
                        liveHumanTime = go.GetComponentInChildren<IAiHuman>().GetCurrentTime();
                    }
                    Debug.Log(string.Format("====== livingPause pauseLiveClick liveHumanTime: {0} ======", liveHumanTime));
                    // maxIndex is how many videos the player component holds; it stays 1 when the
                    // object has neither AiHumanGreen nor AiHumanTransparent.
                    int maxIndex = 1;
                    if (go.GetComponent<AiHumanGreen>())
                    {
                        maxIndex = go.GetComponent<AiHumanGreen>().videoUrls.Count;
                        liveHumanVideoIndex = go.GetComponent<AiHumanGreen>().PlayerIndex;
                    }
                    else if(go.GetComponent<AiHumanTransparent>())
                    {
                        maxIndex = go.GetComponent<AiHumanTransparent>().videoUrls.Count;
                        liveHumanVideoIndex = go.GetComponent<AiHumanTransparent>().PlayerIndex;
                    }

                    // Keeps only the last maxIndex entries of matLocalpathList so the player's
                    // video indexes line up with the saved list. For example, with "a,b,c,d" and
                    // maxIndex 2 the loop visits i = 2 and 3, giving liveHumanVideo "c,d".
                    var listTemp = matLocalpathList.Split(",");
                    liveHumanVideo = "";
                    for (int i = listTemp.Length - maxIndex; i < listTemp.Length; i++)
                    {
                        if(liveHumanVideo == ""){
                            liveHumanVideo = listTemp[i];
                        }
                        else{
                            liveHumanVideo = liveHumanVideo + "," + listTemp[i];
                        }
                    }
                    CommonUtil.LogInfo(string.Format("pauseLiveClick liveHumanVideoIndex:{0},liveHumanVideo:{1}", liveHumanVideoIndex, liveHumanVideo));
                }
                catch(System.Exception e){
                    Debug.LogError(e);
                }
            }
            // The animated figure is stopped before its module data is replaced with the idle
            // clip.
            UICanvasManagerInit.Instance.StopAniHuman();

            if(SceneListController.Instance.aihumanUnit != null){
                UnitData humanUnit = SceneListController.Instance.aihumanUnit;
                var mat_id = humanUnit.attr.mat_id;
                // Points the figure at a local idle video built from mat_id under
                // persistentDataPath/aihuman. Type 2 with looping on keeps it playing while the
                // stream is paused.
                humanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + mat_id + ".mp4";
                humanUnit.mat_localtype = 2;
                humanUnit.mat_localLoop = true;
                UICanvasManagerInit.Instance.UpdateModuleData(humanUnit);
            }

            Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.LiveStatusPause);
        }
    }
    // 实时直播暂停
    private void realtimePauseLiveClick(ClickEvent evt)
    {
        // Real-time pause only toggles the buttons, the mask, livingPause and the event. It leaves
        // the digital human, the saved playback fields and livingPauseRecovery alone.
        evt.StopPropagation();
        Debug.Log("realtimePauseLiveClick");
        topBar.ShowBtn(CommonData.RoomBtnType.PauseLive, false);
        topBar.ShowBtn(CommonData.RoomBtnType.RecoveryLive, true);
        rootView.Query<VisualElement>("LivingPauseMaskWrap").First().style.display = DisplayStyle.Flex;
        livingPause = true;
        Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.LiveStatusPause);
    }
    private void recoveryLiveClick(ClickEvent evt){
        evt.StopPropagation();
        Debug.Log("recoveryLiveClick");
        topBar.ShowBtn(CommonData.RoomBtnType.PauseLive, true);
        topBar.ShowBtn(CommonData.RoomBtnType.RecoveryLive, false);
        rootView.Query<VisualElement>("LivingPauseMaskWrap").First().style.display = DisplayStyle.None;
        livingPause = false;
        livingPauseRecovery = true;
        // AI数字人直播参数设置
        if(SceneListController.Instance.aihumanUnit != null && liveHumanVideo != ""){
            CommonUtil.LogInfo("livingPause pauseLiveClick liveHumanVideo2:" + liveHumanVideo);
            UnitData humanUnit = SceneListController.Instance.aihumanUnit;
            
            // Loads the saved list back as non-looping type 1 content, starting at the saved
            // index. UpdateModuleData must run before the component lookup below, so Play and Seek
            // act on the reloaded videos.
            humanUnit.mat_localpath = liveHumanVideo;
            humanUnit.mat_localpathIndex = liveHumanVideoIndex;
            humanUnit.mat_localtype = 1;
            humanUnit.mat_localLoop = false;
            CommonUtil.LogInfo("====== livingPause recoveryLiveClick humanUnit.id: " + humanUnit.id + " ======");
            UICanvasManagerInit.Instance.UpdateModuleData(humanUnit);
            IAiHuman iaiHuman = Singleton<ServerDataControll>.Instance._allCreatObj[humanUnit.id].newObj.GetComponentInChildren<IAiHuman>();
            if(iaiHuman != null){
                iaiHuman.Play();
                // Play comes before Seek so that playback continues from the time captured at
                // pause.
                iaiHuman.Seek(liveHumanTime);
            }
            CommonUtil.LogInfo(string.Format("====== livingPause recoveryLiveClick liveHumanTime: {0} ======", liveHumanTime));
        }
        
        Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.LiveStatusResume);
    }
    // 实时直播打开
    private void realtimeRecoveryLiveClick(ClickEvent evt){
        // Mirror of realtimePauseLiveClick: it undoes only the button, mask and livingPause
        // changes and sends the resume event.
        evt.StopPropagation();
        Debug.Log("realtimeRecoveryLiveClick");
        topBar.ShowBtn(CommonData.RoomBtnType.PauseLive, true);
        topBar.ShowBtn(CommonData.RoomBtnType.RecoveryLive, false);
        rootView.Query<VisualElement>("LivingPauseMaskWrap").First().style.display = DisplayStyle.None;
        livingPause = false;
        Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.LiveStatusResume);
    }
    public void ondemandCompleteCallback(){
        Debug.Log("ondemandCompleteCallback");
        // After on-demand playback ends, the left panel is switched back to the script list tab
        // and the on-demand list is hidden.
        VisualElement leftWidget = rootView.Query<VisualElement>("LiveingLTop").First();
        rootView.Query<ScrollView>("LiveingLScriptList").First().style.display = DisplayStyle.Flex;
        leftWidget.ElementAt(0).EnableInClassList("active", true);

        rootView.Query<ScrollView>("LiveingLOnList").First().style.display = DisplayStyle.None;
        leftWidget.ElementAt(1).EnableInClassList("active", false);


        // Finds the on-demand scene row still marked active, if any, clears its highlight and
        // hides its mask and its play and pause overlays.
        VisualElement sceneActive = rootView.Query<ScrollView>("LiveingLOnList").First().Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
        if(sceneActive != null){
            sceneActive.EnableInClassList("live-scene-row-active", false);
            sceneActive.parent.Query<VisualElement>("LiveMLLRMask").First().style.display = DisplayStyle.None;
            sceneActive.parent.Query<VisualElement>("LiveMLLRPlay").First().style.display = DisplayStyle.None;
            sceneActive.parent.Query<VisualElement>("LiveMLLRPause").First().style.display = DisplayStyle.None;
        }
        UICanvasManagerInit.Instance.StopAniHuman();
        // As in pauseLiveClick, the figure drops back to its looping idle clip built from mat_id.
        if(SceneListController.Instance.aihumanUnit != null){
            UnitData aihumanUnit = SceneListController.Instance.aihumanUnit;
            var mat_id = aihumanUnit.attr.mat_id;
            aihumanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + mat_id + ".mp4";
            aihumanUnit.mat_localtype = 2;
            aihumanUnit.mat_localLoop = true;
            UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
        }

        topBar.ShowBtn(CommonData.RoomBtnType.RecoveryLive, true);
        // Clears the on-demand queues and flags before selectLivingScene runs, so sceneChange no
        // longer returns early on ondemandPlaying.
        onDemandCurSceneVoiceList.Clear();
        ondemandSceneList.Clear();
        ondemandPlaying = false;
        onDemandComple = true;

        SceneListController.Instance.ondemandEndRest();
        selectLivingScene(liveSceneId, false);
    }
    private void liveLoopDropdownInit(){
        // Asks the server for the system defaults. On code 0 it stores real_time_open in
        // PlayerPrefs, keeps the data in DefaultParams and sends it to listeners through
        // SetDefaultParams. Any other code is only logged.
        StudioSrv.getSystemDefaultDataList((response) =>{
                CommonUtil.LogInfo("getSystemDefaultDataList: " + response.Text);
                var result = JsonUtility.FromJson<ResultData<DefaultParamsListData>>(response.Text);
                if(result.code == 0){
                    PlayerPrefs.SetString("real_time_open", result.data.real_time_open);
                    DefaultParams = result.data;
                    Singleton<EventManager>.Instance.Send("UIBaseEvent", UIBaseEventType.SetDefaultParams, result.data);
                }
                else{
                    CommonUtil.LogError("getSystemDefaultDataList: " + response.Text);
                }
            }
        );
    }
    /// <summary>
    /// Updates the dropdown display and liveLoopType in memory only; saveLiveLoopDropdown sends it
    /// to the server.
    /// </summary>
    public void changeLiveLoopDropdown(string type, string text){
        DropdownController.Instance.dropdownChange("LiveCpLDropdownWrap", type, text);
        Debug.Log("====== changeLiveLoopDropdown type: " + type + " - text: " + text + " ======");
        liveLoopType = type;
    }
    private void saveLiveLoopDropdown(){
        RoomData param = new RoomData();
        param.id = PlayerPrefs.GetString("studio_id");
        // random_type carries the loop type. The studio id is read from PlayerPrefs, so it must
        // have been stored before saving.
        param.random_type = liveLoopType;
        try{
            StudioSrv.updateStudio(param, (response) =>{
                var result = JsonUtility.FromJson<ResultData>(response.Text);
                if(result.code == 0){
                    // The local copy in PlayerPrefs changes only after the server returns code 0,
                    // so on failure it keeps the last saved value.
                    PlayerPrefs.SetString("studio_live_randomtype", liveLoopType);
                }
                else{
                    Toast.ShowDialog("操作失败", "更新失败");
                }
            });
        }
        catch(System.Exception){
            // Handles exceptions thrown while the update call is being made, by showing a network
            // error dialog.
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络");
        }
    }
    #region LiveLoopSet
    private void liveLoopSetDataProc(){
        CommonUtil.LogInfo("liveLoopSetDataProc liveLoopType: " + liveLoopType + " - liveLoopPath: " + liveLoopPath + " ======");
        // Type "1", the first time through: drops the first entry of liveLoopPath to build
        // matLocalpathList. For example, "a,b,c" becomes "b,c".
        if(liveLoopType == "1" && !liveLoopSwitch){
            string matLocalpathListTemp = "";
            var listTemp = liveLoopPath.Split(",");
            // With only one path there is nothing left to loop over once the first is dropped, so
            // the mode falls back to "2" and liveLoopSwitch stays false.
            if(listTemp.Length == 1){
                liveLoopType = "2";
                return;
            }
            liveLoopSwitch = true;
            var subIndex = 0;
            foreach(var item in listTemp){
                // subIndex++ is zero only for the first item, so every later item is appended,
                // comma-separated.
                if(subIndex++ != 0){
                    if(matLocalpathListTemp == ""){
                        matLocalpathListTemp = item;
                    }
                    else{
                        matLocalpathListTemp = matLocalpathListTemp + "," + item;
                    }
                }
            }
            matLocalpathList = matLocalpathListTemp;
            // Moves the row cursor past every voice line of the first scene and sets the scene
            // index to 1. Looping therefore resumes from the second scene.
            curScriptRow = liveVoiceList[livingSceneList[0].id].Count;
            curLivingSenceI = 1;
            Debug.Log(string.Format("====== liveLoopType: {0} curLivingSenceI: {1} - curScriptRow: {2} ======", liveLoopType, curLivingSenceI, curScriptRow));
        }
        else if(liveLoopType == "1" && liveLoopSwitch){
            // Later passes in type "1" keep the trimmed path list and only reset the cursors to
            // the second scene.
            curScriptRow = liveVoiceList[livingSceneList[0].id].Count;
            curLivingSenceI = 1;
            Debug.Log(string.Format("====== liveLoopType: {0} curLivingSenceI: {1} - curScriptRow: {2} ======", liveLoopType, curLivingSenceI, curScriptRow));
        }
        else if(liveLoopType == "2"){
            // do nothing
        }
        else if(liveLoopType == "3"){ // 更新liveSenceList
            // liveLoopSwitch is set before the single-scene check, so it stays true even when the
            // mode falls back to "2".
            liveLoopSwitch = true;
            if(livingSceneList.Count == 1){
                liveLoopType = "2";
                return;
            }

            livingLoopModeInit();
            curScriptRow = 0;
            curLivingSenceI = 0;
            matLocalpathList = "";
            liveLoopPath = "";
            // The path list, the loop path and liveSenceList are rebuilt from scratch on every
            // type "3" pass.
            liveSenceList.Clear();

            int index = 0;
            foreach (var scene in livingSceneList2){
                // Scenes with page_type "1" get no lip video entry. liveSenceList keys run 0, 1,
                // 2... over the scenes that are kept.
                if(scene.page_type == "1"){ continue; }
                var lipVideoLocalPath = Application.persistentDataPath + "/lipvideocache/" + scene.studio_id + "/" + scene.id + ".mp4";
                if(matLocalpathList == ""){
                    matLocalpathList = "file:///" + lipVideoLocalPath;
                }
                else{
                    matLocalpathList = matLocalpathList + ",file:///" + lipVideoLocalPath;
                }
                // liveLoopPath follows matLocalpathList on each pass, so after the loop both hold
                // the same full list.
                liveLoopPath = matLocalpathList;
                LoopSetSenceData loopSetSenceData = new LoopSetSenceData();
                loopSetSenceData.id = scene.id;
                loopSetSenceData.path = lipVideoLocalPath;
                liveSenceList[index++] = loopSetSenceData;
            }
            rootView.Query<ScrollView>("LiveingLScriptList").First().Clear();
            foreach(var voiceGroup in livingVoiceList){
                var voices = voiceGroup.Value;
                // Only voice groups whose first voice has page_type "0" are added to the script
                // list. Each gets a title: the scene's title, or a localized label plus the first
                // voice id when the title is empty.
                if(voices[0].page_type == "0"){
                    var title = SceneListController.Instance.GetSceneTitle(voices[0].page_id);
                    var titleTemp = title != "" ? title : UILocalization.GetLocalText("场景") + voices[0].id; 
                    livingScriptWidget.AddScrollTitle(titleTemp);
                    foreach(var voice in voices){
                        livingScriptWidget.AddScrollContent(voice.content);
                    }
                }
            }

            // A trailing empty entry is appended after the last script line.
            livingScriptWidget.AddScrollContent("");
        }
    }
    #endregion
    private void ServerVideoExport(){
        // Sets the export resolution and clears the living flag before building the animation and
        // subtitle lists that the export uses.
        PlayerPrefs.SetString("video_export_resolution", "1080P");
        PlayerPrefs.SetInt("living", 0);
        SceneListController.Instance.sceneUnitListToAnimationList();
        SubtitleController.Instance.getSubtitleList("");
        Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.VideoExportStart);
        // 口播视频获取
        var studio_id = PlayerPrefs.GetString("studio_id");
        StudioSrv.getLipSyncVideo(studio_id, 
            (response) =>{
                Debug.Log("wavlip getLipSyncVideo" + response.Text);
                var result = JsonUtility.FromJson<ResultData<LipVideoData>>(response.Text);
                if(result.code != 0){
                    // If the lip-sync video lookup fails, the failure is reported to the cloud
                    // render service, and the cloud render view is shown once that report returns.
                    CloudSrv.processRenderData(PlayerPrefs.GetString("system_uuid"), "fail", studio_id, "", "口型素材下载失败", (res) =>{
                        Debug.Log("processRenderData fail:" + res.Text);
                        MainContainer.Instance.viewSwitch("cloudrender", "");
                    });
                    return;
                }
                var lipvideo_local_path = Application.persistentDataPath + "/lipvideocache/" + studio_id + ".mp4";
                downloaderWidget.Init();
                // Downloads final_output2 into lipvideocache/studio_id.mp4. The size is passed
                // along so the downloader can show progress before the download view opens.
                downloaderWidget.SetDownload("", result.data.final_output2, lipvideo_local_path, result.data.size);
                downloaderWidget.StartDownload();
                ViewSwitch("lipvideoDownload");
            }, 
            () => {
                // The network error callback sends a cloud server build back to its render view.
                // Otherwise it shows a dialog whose confirm button returns to the live detail
                // view.
                if(CommonUtil.CloudServer){
                    MainContainer.Instance.viewSwitch("cloudrender", "");
                }
                else{
                    Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>{ MainContainer.Instance.viewSwitch("liveDetail", ""); });
                }
            }
        );
        // The loading overlay is shown and the room view hidden as soon as the request call
        // returns; the callbacks switch views after that.
        Loading.Show("导出准备中...");
        ViewSwitch("none");
    }
    // 控制AI数字人隐藏
    public void sceneAihumanChange(string figureHide){
        Debug.Log($"====== sceneAihumanChange: {figureHide} ======");
        // int.Parse throws on text that is not a number, so figureHide must be a numeric string.
        UICanvasManagerInit.Instance.ShowAihuman(int.Parse(figureHide));
    }
    #region 直播视频处理
    // 直播场景切换
    public void sceneChange(string type = "inprogress", string liveType = "live"){
        CommonUtil.LogInfo("sceneChange type:" + type + " ondemandPlaying:" + ondemandPlaying + " curLivingSenceI:" + curLiveSceneId);
        if(liveType == "live"){
            // Scene advancing is ignored while on-demand playback is active, and for any liveType
            // other than "live".
            if(ondemandPlaying){
                return;
            }

            if(type == "inprogress"){
                // Steps to the next scene and wraps to the start. For example, with 3 scenes an
                // index of 2 becomes 3, which is reset to 0. Either branch also zeroes
                // liveDetalTime.
                curLivingSenceI++;
                if(curLivingSenceI >= livingSceneList.Count){
                    curLivingSenceI = 0;
                }
                liveDetalTime = 0;
            }
            else{
                curLivingSenceI = 0;
                liveDetalTime = 0;
            }
        }
    }
    #endregion
    private void scrollViewWheelInit(){
        var wheelObj = rootView.Query<ScrollView>("LiveMLOnList").First();
        // Unregistering before registering keeps repeated calls from attaching the wheel handler
        // more than once. The list's own name is passed as user data so the shared handler knows
        // which list scrolled.
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "LiveMLOnList");
        wheelObj = rootView.Query<ScrollView>("LiveAihumanList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "LiveAihumanList");
        wheelObj = rootView.Query<ScrollView>("BroadcastDWMBList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "BroadcastDWMBList");
        wheelObj = rootView.Query<ScrollView>("VideoBackgroudList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "VideoBackgroudList");
        wheelObj = rootView.Query<ScrollView>("LiveWidgetSWList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "LiveWidgetSWList");
        wheelObj = rootView.Query<ScrollView>("TextWidgetEdit").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "TextWidgetEdit");
        wheelObj = rootView.Query<ScrollView>("LiveMyAimanList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "LiveMyAimanList");
        wheelObj = rootView.Query<ScrollView>("ScriptVoiceWList").First();
        wheelObj.UnregisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent);
        wheelObj.RegisterCallback<WheelEvent, string>(MainContainer.Instance.scrollViewWheelEvent, "ScriptVoiceWList");
    }
    public void realtimeTextSync(int curRow = 0, int totalRow = 0){
        CommonUtil.LogDebug("realtimeTextAsync: curRow:" + curRow + " totalRow:" + totalRow);
        // Does nothing until livingScriptWidget exists; otherwise it scrolls the script list to
        // curRow out of totalRow.
        if(livingScriptWidget != null){
            livingScriptWidget.ScrollToTimerHandle(curRow, totalRow);
        }
    }
}
