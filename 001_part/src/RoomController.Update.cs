/*
 * Advances the room view by one frame, choosing its work from the string pageStatus and from flags
 * read out of PlayerPrefs. Until isInit is set, it pumps the material downloader and waits for the
 * scene list while updating the loading text. When both are done it closes the loading view once
 * and starts a realtime, live or export flow. After that, each pageStatus case runs its own
 * timers: download progress, unit preparation, preview and live script playback driven by
 * millisecond clocks and row cursors, export scene switching, and server status polling. Cases
 * hand over by calling ViewSwitch, and REST or audio callbacks later write shared fields such as
 * curScriptRow, durationList, sceneIdList and preparedUnit, which later frames read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Proyecto26;

public partial class RoomController : IDisposable
{

    /// <summary>
    /// Every timer in this method adds Time.deltaTime, so the timers only follow real time if the
    /// method runs once per rendered frame. Several branches end with return, which skips
    /// everything below them for that frame, including the PK queue drains further down.
    /// </summary>
    public void Update()
    {
        // This switch runs before the init check, so in these three pages the random-script clock
        // ticks even while materials are still loading. randomScriptTime collects fractions of a
        // second. When it reaches one second it is set back to zero instead of having one
        // subtracted, so the extra fraction is dropped. For example, 0.98 + 0.03 = 1.01 fires one
        // tick and restarts at 0, not at 0.01.
        switch (pageStatus)
        {
            case "living":
            case "realtimeLiving":
            case "live2dDriver":
                // Nothing advances while the controller's Status is false. randomTotalTime keeps
                // its count across pauses, so the next tick after a pause continues from the
                // previous whole-second value.
                if (RandomScriptController.Instance.Status)
                {
                    randomScriptTime += Time.deltaTime;
                    if (randomScriptTime >= 1.0f)
                    {
                        randomScriptTime = 0f;
                        // randomTotalTime counts whole ticks, and the same count goes to both the
                        // script query and the comment-notice query, so the two stay in step.
                        randomTotalTime += 1;
                        RandomScriptController.Instance.randomScriptQuery(randomTotalTime);
                        RandomScriptController.Instance.CommentNoticeQuery(randomTotalTime);
                    }
                }
                break;
        }
        // PlayerPrefs.GetInt returns 0 for a missing key and GetString returns an empty string, so
        // an unset flag acts as 0: no CloudStartLive, the export path in prepareUnit, and none of
        // the numbered preview branches. The flags are read again every frame, so a value written
        // elsewhere takes effect on the next call.
        int apiTakeover = PlayerPrefs.GetInt("api_takeover");
        int living = PlayerPrefs.GetInt("living");
        int preview = PlayerPrefs.GetInt("video_preview");
        string strStudioID = PlayerPrefs.GetString("studio_id");

        // These three controllers are updated on every frame, before the init check and whatever
        // pageStatus holds.
        ImgBgListController.Instance.Update();
        SceneListController.Instance.Update();
        StickerController.Instance.Update();
        if (!isInit)
        {
            // sceneListInit only latches to true here and is never cleared in this method, so a
            // scene list that finished once counts as ready for the rest of the session.
            if (SceneListController.Instance.IsInit)
            {
                sceneListInit = true;
            }
            if (CommonUtil.CloudServer)
            {
                // On the cloud render server a failed download is fatal. The failure is reported
                // once and the view leaves the room. The return skips the rest of Update for the
                // frame, so isInit never becomes true on this path.
                if (downloaderWidget.Failed)
                {
                    if (cloudFailReported)
                    {
                        return;
                    }
                    cloudFailReported = true;
                    // The report is sent once. The view switch only happens inside the response
                    // callback, so until that callback runs, every frame returns early through the
                    // cloudFailReported check above.
                    CloudSrv.processRenderData(PlayerPrefs.GetString("system_uuid"), "fail"
                        , strStudioID, "", "素材下载失败", (helper) =>
                        {
                            Debug.Log("processRenderData fail:" + helper.Text);
                            MainContainer.Instance.viewSwitch("cloudrender", "");
                        });
                    return;
                }
            }
            // The three branches form a fixed order: finish the downloads, then wait for the scene
            // list, then complete. The last branch is reached only when both are done.
            if (!downloaderWidget.Finised)
            {
                // While unfinished, the downloader is pumped only from this branch. Progress is
                // shown with one decimal place, so 42.37 becomes 42.4, followed by a percent sign.
                downloaderWidget.Update();
                Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingTextUpdate, UILocalization.GetLocalText("素材初始化:") + string.Format("{0:0.0}",downloaderWidget.Progress) + "%" });
                // The realtime flow hides the loading view's button. Every other flow shows it.
                if (realtimeLiving)
                {
                    Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingBtnSH, false });
                }
                else
                {
                    Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingBtnSH, true });
                }

            }
            else if(!sceneListInit)
            {
                Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingTextUpdate, "场景初始化..." });
            }
            else if (sceneListInit && downloaderWidget.Finised)
            {
                // This block runs exactly once, because it sets isInit, which moves every later
                // frame to the else branch below.
                CommonUtil.LogInfo("RoomController初始化完成");
                Loading.Close();
                isInit = true;

                // On the cloud render server a failed download never gets here, because the
                // earlier check returns first. Elsewhere, failures are not fatal: the failed URLs
                // are listed one per line in a dialog and initialisation still completes.
                if (downloaderWidget.Failed)
                {
                    string msg = UILocalization.GetLocalText("以下内容下载失败,可能会影响执行:") + "\n";
                    foreach (string url in downloaderWidget.FailUrls)
                    {
                        msg += url + "\n";
                    }
                    CommonUtil.LogError("RoomController 1845: "+msg);
                    Toast.ShowDialog("下载失败",msg,false);
                }
                // Stores the studio id of the room whose materials have just finished downloading,
                // under room_material_downloaded.
                PlayerPrefs.SetString("room_material_downloaded", strStudioID);
                // The first scene is selected before any live flow starts, so the flows started
                // below begin from it.
                SceneListController.Instance.selectFirstScene();
                // When livingPlay is set, no flow starts automatically. Otherwise a realtime room
                // switches to realtimeLiving unless realtimeInitCancel is set, and any other room
                // starts a cloud live only when api_takeover is 1.
                if (!livingPlay)
                {
                    if (realtimeLiving)
                    {
                        if (!realtimeInitCancel)
                        {
                            ViewSwitch("realtimeLiving");
                        }
                    }
                    else
                    {
                        if (apiTakeover == 1)
                        {
                            CloudStartLive();
                        }
                    }
                }
                // Export on the cloud server does not depend on the livingPlay branch above and
                // runs after it in the same frame.
                if (CommonUtil.CloudServer)
                {
                    ServerVideoExport();
                }
            }
        }
        else
        {
            // The live controller is updated only while its RealtimeStatusCheck flag is set.
            if (LiveController.Instance.RealtimeStatusCheck)
            {
                LiveController.Instance.Update();
            }
            switch (pageStatus)
            {
                case "main":
                    // Unix time in whole seconds, compared below with UnitSrv.LatestUpdate.
                    long epochTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                    // An open popup keeps setting the screenshot interval back to zero, so a
                    // capture can only follow about five seconds without a popup.
                    if (MainContainer.Instance.PopupShowing)
                    {
                        screenShotIntervalTime = 0;
                    }
                    // A capture needs at least five accumulated seconds and a positive
                    // LatestUpdate from an earlier second than now. For example, LatestUpdate 100,
                    // epochTime 101 and a timer of 5.2 trigger a capture. LatestUpdate 101 in the
                    // same second waits one more second. Setting LatestUpdate to 0 uses up the
                    // request, so the next capture needs a new positive value.
                    if (screenShotIntervalTime >= 5 && UnitSrv.LatestUpdate < epochTime && UnitSrv.LatestUpdate > 0)
                    {
                        screenShotIntervalTime = 0;
                        UnitSrv.LatestUpdate = 0;
                        // Starting a coroutine by name only finds a coroutine method defined on
                        // MainContainer's own MonoBehaviour.
                        MainContainer.Instance.StartCoroutine("ScreenCapture");
                    }
                    else
                    {
                        screenShotIntervalTime += Time.deltaTime;
                    }
                    break;

                case "voiceCheck":
                    // createBeforCheck is called every three seconds while this page is shown.
                    // Setting the timer back to zero drops any fraction over three seconds.
                    createBeforCheckTime += Time.deltaTime;
                    if (createBeforCheckTime >= 3f)
                    {
                        createBeforCheckTime = 0f;
                        // Only preview mode 2 passes the page id stored in PlayerPrefs. Every
                        // other mode calls the overload without arguments.
                        if (preview == 2)
                        {
                            string previewPageId = PlayerPrefs.GetString("page_id");
                            createBeforCheck(previewPageId);
                        }
                        else
                        {
                            createBeforCheck();
                        }
                    }
                    break;
                case "voiceDownload":
                    {
                        CommonUtil.LogDebug("pageStatus:" + pageStatus + "finised:" + downloaderWidget.Finised + "started:" + downloaderWidget.Started);
                        // Both flags must be set. A downloader that has not started yet falls into
                        // the else branch, where it is pumped and its progress shown.
                        if (downloaderWidget.Finised && downloaderWidget.Started)
                        {
                            if (downloaderWidget.Failed)
                            {
                                string msg = UILocalization.GetLocalText("以下内容下载失败,可能会影响执行:") + "\n";
                                foreach (string url in downloaderWidget.FailUrls)
                                {
                                    msg += url + "\n";
                                }
                                CommonUtil.LogError("RoomController 1940: " + msg);
                                Toast.ShowDialog("下载失败", msg, false);
                            }
                            // For preview 11 the loading view stays open here, because that branch
                            // goes to realtimeCreate.
                            if (preview != 11)
                            {
                                Loading.Close();
                            }
                            voiceCount = 0;
                            voiceFinished = 2; // 切换到录制状态
                            // The preview value picks the next step. 1 or 2 start the preview, 3
                            // marks the studio and shows videoGenerating, and 11 creates the
                            // realtime view. Any other value goes to the living check. When living
                            // is not 1, nothing further happens in this case.
                            if (preview == 1 || preview == 2)
                            {
                                previewStart();
                            }
                            else if (preview == 3)
                            {
                                //语音准备完毕
                                if (UnitSrv.UnitAttrChangeList.Count > 0)
                                {
                                    // Unit attribute changes still pending block the status
                                    // update. The user is sent back to main and the rest of the
                                    // frame is skipped.
                                    Loading.Close();
                                    Toast.ShowDialog("错误", "有网络请求未完成，请稍后再试");
                                    ViewSwitch("main");
                                    return;
                                }
                                // The status request runs asynchronously. The view changes to
                                // videoGenerating right after this call, without waiting. The
                                // local studioStatus cache is written only later, when the
                                // response has HTTP 200 and code 0. A failed request only shows a
                                // dialog over the page that is already showing.
                                StudioSrv.updateStudioStatus(strStudioID, "1", (response) =>
                                {
                                    if (response.StatusCode == 200)
                                    {
                                        ResultData result = UnityEngine.JsonUtility.FromJson<ResultData>(response.Text);
                                        if (result.code == 0)
                                        {
                                            // Checking before adding keeps a single entry per
                                            // studio id. Calling Dictionary.Add alone would throw
                                            // for an id that is already present.
                                            if (StudioSrv.studioStatus.ContainsKey(strStudioID))
                                            {
                                                StudioSrv.studioStatus[strStudioID] = "1";
                                            }
                                            else
                                            {
                                                StudioSrv.studioStatus.Add(strStudioID, "1");
                                            }
                                        }
                                        else
                                        {
                                            Toast.ShowDialog("系统错误", result.message);
                                        }
                                    }
                                    else
                                    {
                                        Toast.ShowDialog("网络错误", "请检查网络");
                                    }
                                });
                                Loading.Close();
                                ViewSwitch("videoGenerating");
                            }
                            else if (preview == 11)
                            {
                                //视频形象全身页跳转
                                LiveController.Instance.realtimeCreate();
                            }
                            else if (living == 1)
                            {
                                Debug.Log("voiceDownload: aihumanUnit:" + JsonUtility.ToJson(SceneListController.Instance.aihumanUnit));
                                // The AI human unit is looked up only when AihumanId is not empty.
                                // A missing unit, or a mat_type of "0" or empty, takes the simple
                                // route: a success tip and a return to main.
                                UnitData aihumanUnit = null;
                                if (SceneListController.Instance.AihumanId != "")
                                {
                                    aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                                }

                                if (aihumanUnit == null || aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
                                {
                                    Loading.Close();
                                    // 提示直播创建成功         
                                    MainContainer.Instance.liveCreateTipToggle(true, "直播创建成功", "liveCreateSuccess");
                                    ViewSwitch("main");
                                }
                                else
                                {
                                    // The lambda passed to Loading.Show resets downloaderWidget,
                                    // returns to main and, if living is 1 when it runs, sends the
                                    // end notice and reports the cloud live status. It reads
                                    // living from PlayerPrefs again instead of using the value
                                    // captured this frame.
                                    Loading.Show("视频资源下载:0%", () =>
                                    {
                                        downloaderWidget.Init();
                                        ViewSwitch("main");
                                        int shouldSwitchToLiving = PlayerPrefs.GetInt("living");
                                        if (MainContainer.Instance.BestHttpWs.getWebSocket() && shouldSwitchToLiving == 1)
                                        {
                                            WebsocketStruct wsStruct;

                                            WebsocketStructData wsData;

                                            // The studio.callbackNotice message carries action
                                            // end, status "1", the studio id and the token from
                                            // PlayerPrefs. The same message is built in three
                                            // places in this method, so a change to one copy needs
                                            // the same change in the others.
                                            wsStruct = new WebsocketStruct();
                                            wsStruct.cmd = "studio.callbackNotice";

                                            wsData = new WebsocketStructData();
                                            wsData.studio_id = PlayerPrefs.GetString("studio_id");
                                            wsData.action = "end";
                                            wsData.token = PlayerPrefs.GetString("token");
                                            wsData.status = "1";

                                            wsStruct.data = wsData;
                                            MainContainer.Instance.BestHttpWs.send(wsStruct);
                                        }
                                        if (CommonUtil.CloudServerLive && shouldSwitchToLiving == 1)
                                        {
                                            CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "15", (res) =>
                                            {
                                                CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: "+res.Text);
                                            });
                                        }
                                    });
                                    // On success the downloader is replaced with a new one. Each
                                    // returned item's final_output2 URL is queued to
                                    // persistentDataPath/lipvideocache/<studio id>/<page id>.mp4,
                                    // the download starts, and the view switches to
                                    // livingVideoDownload, which pumps this new downloader.
                                    StudioSrv.getLipSyncVideo(strStudioID, (response) =>
                                    {
                                        CommonUtil.LogInfo("getLipSyncVideo result: " + response.Text);
                                        ResultData<LipVideoData[]> result = UnityEngine.JsonUtility.FromJson<ResultData<LipVideoData[]>>(response.Text);
                                        // Using a new instance drops the voice download's finished
                                        // state, so the livingVideoDownload case waits on this
                                        // download's own Started and Finised flags.
                                        downloaderWidget = new DownloaderWidget();
                                        foreach (var item in result.data)
                                        {
                                            string savePath = Application.persistentDataPath + "/lipvideocache/" + strStudioID + "/" + item.page_id + ".mp4";
                                            downloaderWidget.SetDownload("", item.final_output2, savePath, item.size);
                                        }
                                        downloaderWidget.StartDownload();
                                        ViewSwitch("livingVideoDownload");
                                    }, () =>
                                    {
                                        // The second callback handles a failed request. The cloud
                                        // render server returns to cloudrender. A cloud live room
                                        // with living 1 reports its status and then switches to
                                        // cloudserverlive. Otherwise a dialog leads to liveDetail
                                        // and sends the end notice. This branch uses the living
                                        // value captured this frame, while the dialog callback
                                        // reads it again.
                                        if (CommonUtil.CloudServer)
                                        {
                                            MainContainer.Instance.viewSwitch("cloudrender", "");
                                        }
                                        else if (CommonUtil.CloudServerLive && living == 1)
                                        {
                                            CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "15", (res) =>
                                            {
                                                CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text);
                                                MainContainer.Instance.viewSwitch("cloudserverlive", "");
                                            });
                                        }
                                        else
                                        {
                                            Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                                            {
                                                MainContainer.Instance.viewSwitch("liveDetail", "");
                                                int shouldSwitchToLiving = PlayerPrefs.GetInt("living");
                                                if (MainContainer.Instance.BestHttpWs.getWebSocket() && shouldSwitchToLiving == 1)
                                                {
                                                    WebsocketStruct wsStruct;

                                                    WebsocketStructData wsData;

                                                    wsStruct = new WebsocketStruct();
                                                    wsStruct.cmd = "studio.callbackNotice";

                                                    wsData = new WebsocketStructData();
                                                    wsData.studio_id = PlayerPrefs.GetString("studio_id");
                                                    wsData.action = "end";
                                                    wsData.token = PlayerPrefs.GetString("token");
                                                    wsData.status = "1";

                                                    wsStruct.data = wsData;
                                                    MainContainer.Instance.BestHttpWs.send(wsStruct);
                                                }
                                            });
                                        }
                                    });
                                    // The view leaves voiceDownload in the same frame the request
                                    // is sent, so a second request is not sent on the next frame.
                                    // Only the callbacks move the view on from here.
                                    ViewSwitch("main");
                                }
                            }
                        }
                        else
                        {
                            // Pumped every frame until Started and Finised are both set. Progress
                            // is shown with one decimal place.
                            downloaderWidget.Update();
                            Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingTextUpdate, UILocalization.GetLocalText("音频资源下载:") + string.Format("{0:0.0}",downloaderWidget.Progress) + "%" });
                        }
                        break;
                    }
                case "lipvideoDownload":
                    // preparedUnit is cleared on every frame in this page. It becomes true only in
                    // the page-list callback, which is what prepareUnit waits for.
                    preparedUnit = false;
                    if (downloaderWidget.Finised && downloaderWidget.Started)
                    {
                        if (downloaderWidget.Failed)
                        {
                            string msg = UILocalization.GetLocalText("以下内容下载失败,可能会影响执行:") + "\n";
                            foreach (string url in downloaderWidget.FailUrls)
                            {
                                msg += url + "\n";
                            }
                            CommonUtil.LogError("RoomController 2096: " + msg);
                            Toast.ShowDialog("下载失败", msg, false);
                        }
                        voiceCount = 0;
                        // The page-list request has a 5-second timeout and sends the stored token
                        // in a Token header. An exception thrown inside Then rejects the promise
                        // and ends up in Catch, as does a timeout or a network error.
                        string studioPageListUrl = CommonUtil.API_HOST + "/internal/studio/studioPageList?studio_id=" + PlayerPrefs.GetString("studio_id");
                        RequestHelper pageListRequest = new RequestHelper() { Uri = studioPageListUrl, Method = "GET", Timeout = 5, Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } } };
                        RestClient.Request(pageListRequest).Then(response =>
                        {
                            ResultData<SceneData[]> result = UnityEngine.JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
                            if (result.code == 0)
                            {
                                var datas = new List<SceneData>(result.data);
                                // durationList holds cumulative end times in seconds, and
                                // sceneIdList holds the matching page ids in the same order. For
                                // durations "3.5", "2" and "4.25" the list is 3.5, 5.5, 9.75.
                                // videoExporting removes the first entry from both lists together.
                                durationList = new List<float>();
                                sceneIdList = new List<string>();
                                float prevStartTime = 0;
                                foreach (SceneData data in datas)
                                {
                                    // float.Parse uses the current culture's number format and
                                    // throws on text it cannot read. Inside Then, that exception
                                    // is sent to Catch.
                                    prevStartTime = prevStartTime + float.Parse(data.voice_duration);
                                    durationList.Add(prevStartTime);
                                    sceneIdList.Add(data.id);
                                    // The dictionary indexer throws when a page id has no unit
                                    // list, which also ends in Catch. Units of type "9" are
                                    // skipped when module data is loaded.
                                    Dictionary<string, string> unitDic = UnitSrv.PageUnitList[data.id];
                                    Debug.Log("totalUnitCount dic count:" + unitDic.Count);
                                    foreach (string unitId in unitDic.Keys)
                                    {
                                        UnitData unit = UnitSrv.getUnit(unitId);
                                        if (unit.unit_type != "9")
                                        {
                                            UICanvasManagerInit.Instance.LoadModuleData(unit, true);
                                        }
                                    }
                                    // Set inside the loop, so an empty page list leaves
                                    // preparedUnit false and prepareUnit keeps returning early.
                                    preparedUnit = true;
                                }
                                Debug.Log("totalUnitCount:" + totalUnitCount);
                                // Resets the state that the export flow reads: the recording flag,
                                // the export_video preference and the export clock. Preview -10
                                // returns to main instead of going on to prepareUnit.
                                finishRecording = false;
                                PlayerPrefs.SetInt("export_video", 1);
                                exportTime = 0;
                                if (preview == -10)
                                {
                                    Loading.Close();
                                    ViewSwitch("main");
                                }
                                else
                                {
                                    ViewSwitch("prepareUnit");
                                }
                            }
                            else
                            {
                                // A refused list is handled by the Catch below, as a failed request.
                                throw new Exception(result.message);
                            }
                        }).Catch(err => {
                            // Any failure closes the loading view. The cloud render server goes
                            // back to cloudrender. Everyone else gets a dialog that leads to
                            // liveDetail.
                            CommonUtil.LogError(err.ToString());
                            Loading.Close();
                            if (CommonUtil.CloudServer)
                            {
                                MainContainer.Instance.viewSwitch("cloudrender", "");
                            }
                            else
                            {
                                Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                                {
                                    MainContainer.Instance.viewSwitch("liveDetail", "");
                                });
                            }
                        });
                        // Runs as soon as the request is sent, before any response, so the next
                        // frame does not send the page-list request again. The response then moves
                        // on to prepareUnit.
                        ViewSwitch("none"); //停止请求
                    }
                    else
                    {
                        downloaderWidget.Update();
                        Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingTextUpdate, UILocalization.GetLocalText("视频资源下载中:") + string.Format("{0:0.0}",downloaderWidget.Progress) + "%" });
                    }
                    break;

                case "livingVideoDownload":
                    // Works like lipvideoDownload, except that totalUnitCount is reset, the page
                    // always goes on to prepareUnit with no preview check, and the failure path
                    // also ends the live session.
                    preparedUnit = false;
                    if (downloaderWidget.Finised && downloaderWidget.Started)
                    {
                        if (downloaderWidget.Failed)
                        {
                            string msg = UILocalization.GetLocalText("以下内容下载失败,可能会影响执行:") + "\n";
                            foreach (string url in downloaderWidget.FailUrls)
                            {
                                msg += url + "\n";
                            }
                            CommonUtil.LogError("RoomController 2185: " + msg);
                            Toast.ShowDialog("下载失败", msg, false);
                        }
                        string studioPageListUrl = CommonUtil.API_HOST + "/internal/studio/studioPageList?studio_id=" + PlayerPrefs.GetString("studio_id");
                        RequestHelper pageListRequest = new RequestHelper() { Uri = studioPageListUrl, Method = "GET", Timeout = 5, Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } } };
                        RestClient.Request(pageListRequest).Then(response =>
                        {
                            ResultData<SceneData[]> result = UnityEngine.JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
                            if (result.code == 0)
                            {
                                var datas = new List<SceneData>(result.data);
                                durationList = new List<float>();
                                sceneIdList = new List<string>();
                                float prevStartTime = 0;
                                // totalUnitCount is set to zero before the units are loaded, and
                                // this loop does not change it.
                                totalUnitCount = 0;
                                foreach (SceneData data in datas)
                                {
                                    prevStartTime = prevStartTime + float.Parse(data.voice_duration);
                                    durationList.Add(prevStartTime);
                                    sceneIdList.Add(data.id);
                                    Dictionary<string, string> unitDic = UnitSrv.PageUnitList[data.id];
                                    Debug.Log("totalUnitCount dic count:" + unitDic.Count);
                                    foreach (string unitId in unitDic.Keys)
                                    {
                                        Debug.Log("totalUnitCount dic unitId:" + unitId);
                                        UnitData unit = UnitSrv.getUnit(unitId);
                                        if (unit.unit_type != "9")
                                        {
                                            UICanvasManagerInit.Instance.LoadModuleData(unit, true);
                                        }
                                    }
                                    // As in lipvideoDownload, an empty page list leaves
                                    // preparedUnit false.
                                    preparedUnit = true;
                                }
                                ViewSwitch("prepareUnit");
                            }
                            else
                            {
                                throw new Exception(result.message);
                            }
                        }).Catch(err => {
                            UnityEngine.Debug.LogError(err);
                            Loading.Close();
                            if (CommonUtil.CloudServer)
                            {
                                MainContainer.Instance.viewSwitch("cloudrender", "");
                            }
                            else
                            {
                                // living is read again from PlayerPrefs when the failure arrives.
                                // The end notice is sent only when the websocket is available and
                                // living is 1.
                                int shouldSwitchToLiving = PlayerPrefs.GetInt("living");
                                if (MainContainer.Instance.BestHttpWs.getWebSocket() && shouldSwitchToLiving == 1)
                                {
                                    WebsocketStruct wsStruct;

                                    WebsocketStructData wsData;

                                    wsStruct = new WebsocketStruct();
                                    wsStruct.cmd = "studio.callbackNotice";

                                    wsData = new WebsocketStructData();
                                    wsData.studio_id = PlayerPrefs.GetString("studio_id");
                                    wsData.action = "end";
                                    wsData.token = PlayerPrefs.GetString("token");
                                    wsData.status = "1";

                                    wsStruct.data = wsData;
                                    MainContainer.Instance.BestHttpWs.send(wsStruct);
                                }
                                // A cloud live room with living 1 reports its status and then
                                // switches view. Every other case shows the network dialog leading
                                // to liveDetail.
                                if (CommonUtil.CloudServerLive && shouldSwitchToLiving == 1)
                                {
                                    CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "15", (res) =>
                                    {
                                        CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text);
                                        MainContainer.Instance.viewSwitch("cloudserverlive", "");
                                    });
                                }
                                else
                                {
                                    Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                                    {
                                        MainContainer.Instance.viewSwitch("liveDetail", "");
                                    });
                                }
                            }

                        });
                        ViewSwitch("none"); //停止请求
                    }
                    else
                    {
                        downloaderWidget.Update();
                        // Progress here uses the default float formatting instead of one decimal
                        // place.
                        Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LoadingTextUpdate, UILocalization.GetLocalText("视频资源下载中:") + downloaderWidget.Progress.ToString() + "%" });
                    }
                    break;
                case "prepareUnit":
                    // GameObject.Find runs on every frame in this page, even while waiting. If
                    // nothing exists at that path, Find returns null and the transform access
                    // throws.
                    var bgOjb = GameObject.Find("Front_Canvas/BackGround/PlayGameParent");
                    int bgCount = bgOjb.transform.childCount;
                    // Waits for the page-list callback to set preparedUnit.
                    if (!preparedUnit)
                    {
                        return;
                    }
                    // Living rooms start the live loop from the first living scene, so
                    // livingSceneList must not be empty. The AI human test matches the one in
                    // voiceDownload, choosing startLive or startLive2.
                    if (living == 1)
                    {
                        livingLoopModeInit();
                        selectLivingScene(livingSceneList[0].id);

                        UnitData aihumanUnit = null;
                        if (SceneListController.Instance.AihumanId != "")
                        {
                            aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                        }

                        if (aihumanUnit == null || aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
                        {
                            startLive();
                        }
                        else
                        {
                            startLive2("live");
                        }
                    }
                    else
                    {
                        // The export path runs for every living value other than 1.
                        runExportVideo();
                        // Leaves prepareUnit, so the recording is set up once while its timer runs.
                        ViewSwitch("none");
                    }
                    break;
                case "preview":
                    // liveDetalTime is kept in whole milliseconds, rounded each frame. A frame of
                    // 0.0167 seconds adds 17, so rounding can gain or lose up to half a
                    // millisecond per frame.
                    liveDetalTime = liveDetalTime + Mathf.RoundToInt(Time.deltaTime * 1000f);
                    // The next row is looked for only while the speaker is idle. While a line
                    // plays, only the animation and subtitle clocks move.
                    if (!AudioSpeaker.Instance.isPlaying)
                    {
                        // finishRecording is set when the cursor runs past the last row. The next
                        // idle frame then resets the cursor and clock and stops the preview.
                        if (finishRecording)
                        {
                            curScriptRow = 0;
                            liveDetalTime = 0;
                            StopPreview();
                            return;
                        }
                        // Rows are scanned in order. A row whose time window [start, end) contains
                        // the clock is played. A row that is still ahead makes the method wait. A
                        // row already past is skipped. With rows [0, 3000) and [3000, 5000) and
                        // the clock at 3100, row 0 is skipped and row 1 plays. With the cursor on
                        // row 1 and the clock at 2500, nothing plays until 3000.
                        while (true)
                        {
                            if (curScriptRow >= allVoiceList.Count)
                            {
                                finishRecording = true;
                                return;
                            }
                            VoiceData vdata = allVoiceList[curScriptRow];
                            if (liveDetalTime >= vdata.start_time && liveDetalTime < vdata.end_time)
                            {
                                //切换场景方案：根据时间的方式找到当前的页面ID
                                //如果找到的页面和当前页面不相同，则选择新的页面。
                                if (lastLivePageId != vdata.page_id)
                                {
                                    // The scene changes only when the row belongs to a different
                                    // page than the last one shown.
                                    selectLivingScene(vdata.page_id, false);
                                }
                                // The cursor moves forward only inside the play callback. If that
                                // callback never runs, the same row stays current.
                                AudioSpeaker.Instance.Play(vdata.store_path, (len) =>
                                {
                                    Debug.Log("Preview play: " + liveDetalTime.ToString() + ",curScriptRow: " + curScriptRow.ToString() + ",all_bt:" + vdata.start_time.ToString() + ",all_et:" + vdata.end_time.ToString());
                                    // When the first row starts, the animation clock and queue are
                                    // reset, so animations restart with the script.
                                    if (curScriptRow == 0)
                                    {
                                        liveAnimationTime = 0;
                                        GUIAnimationContainer.Instance.animationQueueDataReset();
                                    }
                                    curScriptRow++;
                                });
                                break;
                            }
                            if (liveDetalTime < vdata.end_time)
                            {
                                return;
                            }
                            curScriptRow++;
                        }
                    }

                    liveAnimationTime += Time.deltaTime;
                    GUIAnimationContainer.Instance.liveAnimationQueue(liveAnimationTime);
                    // Subtitles are sent only for studio type 1, in seconds: a clock of 3100 ms
                    // sends 3.1.
                    if (roomInfo.studio_type == 1)
                    {
                        Singleton<EventManager>.Instance.Send("UIEventTrigger", new object[] { UIEventType.Subtitle_Update, liveDetalTime / 1000f });
                    }
                    break;
                case "videoExporting":
                    // Only one scene boundary is handled per frame. With cumulative ends 3.5 and
                    // 5.5, when exportTime reaches 3.5 the second scene is selected and both lists
                    // drop their first entry. When the last entry is removed, no scene is
                    // selected.
                    exportTime += Time.deltaTime;
                    if (durationList.Count > 0 && exportTime >= durationList[0])
                    {
                        Debug.Log("====== videoExporting ======");
                        if (sceneIdList.Count >= 2)
                        {
                            selectLivingScene(sceneIdList[1], false);
                        }
                        sceneIdList.RemoveAt(0);
                        durationList.RemoveAt(0);
                    }

                    // Unlike preview, subtitles here are sent on every frame whatever the studio
                    // type, using the export clock in seconds.
                    Singleton<EventManager>.Instance.Send("UIEventTrigger", new object[] { UIEventType.Subtitle_Update, exportTime });

                    liveAnimationTime += Time.deltaTime;
                    GUIAnimationContainer.Instance.liveAnimationQueue(liveAnimationTime);

                    break;
                case "videoGenerating":
                    {
                        // A local status of "0" is changed to "1" straight away. Later polls
                        // overwrite it with the server's value.
                        if (roomInfo.status == "0")
                        {
                            roomInfo.status = "1";
                        }
                        statusCheckTime += Time.deltaTime;
                        // Polls about every five seconds. The timer is reset before the request,
                        // so the spacing does not depend on how long responses take.
                        if (statusCheckTime > 5f)
                        {
                            statusCheckTime = 0f;
                            StudioSrv.studioInfo(strStudioID, (response) =>
                            {
                                ResultData<RoomData> result = UnityEngine.JsonUtility.FromJson<ResultData<RoomData>>(response.Text);
                                roomInfo.status = result.data.status;
                                CommonUtil.LogInfo("check status:" + response.Text);
                                // Status "2" stores studio_status and shows the generated result.
                                // Status "3" leaves for the works list. Any other status updates
                                // the queue position in the status bar. Which page is shown
                                // depends on studio_type.
                                if (result.data.status == "2")
                                {
                                    PlayerPrefs.SetString("studio_status", "2");
                                    if (roomInfo.studio_type == 1)
                                    {

                                        ViewSwitch("videoGenerated");

                                    }
                                    else
                                    {
                                        MainContainer.Instance.viewSwitch("liveDetail", "");
                                    }

                                }
                                else if (result.data.status == "3")
                                {
                                    //切换到我的作品页面
                                    if (roomInfo.studio_type == 1)
                                    {
                                        MainContainer.Instance.viewSwitch("videoTpl", "");
                                    }
                                    else
                                    {
                                        MainContainer.Instance.viewSwitch("myLive", "");
                                    }
                                }
                                else
                                {
                                    rightStatusBar.UpdateQueueStatus(result.data.index, roomInfo.studio_type);
                                }
                            },true);
                        }

                        // The progress animation advances only while progressLoadingState is set
                        // and the status bar does not report the item as queued.
                        if (progressLoadingState && !rightStatusBar.IsInQueue)
                        {
                            progressLoadingTime += Time.deltaTime;
                            if (progressLoadingTime > progressLoadingCondition)
                            {
                                progressLoadingTime = 0;
                                progressLoading();
                            }
                        }
                    }
                    break;
                case "living":
                    // liveTimerHandle ticks about once a second. The timer returns to zero, so any
                    // fraction over a second is dropped.
                    detalTime = detalTime + Time.deltaTime;

                    if (detalTime >= 1)
                    {
                        liveTimerHandle();
                        detalTime = 0;
                    }

                    commentContentRefresUpdate();

                    // 更新打赏数据
                    if (livingRankingShow)
                    {
                        rankingUpdateTime += Time.deltaTime;
                        if (rankingUpdateTime > 3)
                        {
                            rankingUpdateTime = 0;
                            // The rank list is refreshed about every three seconds using a new
                            // unit whose id is empty.
                            UnitData emptyUnit = new UnitData();
                            emptyUnit.id = "";
                            UnitController.Instance.getRankList(emptyUnit, "normal");
                        }
                    }

                    // While paused, neither clock advances, so playback resumes from the same
                    // time. A pending on-demand request still hides top-bar button 1 and starts
                    // on-demand playback.
                    if (livingPause)
                    {
                        if (ondemandSceneList.Count > 0)
                        {
                            topBar.ShowBtn(1, false);
                            livingScriptOnDemandAuto("ondemand");
                        }
                        return;
                    }
                    LiveOptimizationController.Instance.Update();
                    // Only one of the two clocks moves each frame. During on-demand playback the
                    // main script clock stands still, so the main script resumes where it stopped.
                    if (ondemandPlaying)
                    {
                        onDemandDetalTime = onDemandDetalTime + Mathf.RoundToInt(Time.deltaTime * 1000f);
                    }
                    else
                    {
                        liveDetalTime = liveDetalTime + Mathf.RoundToInt(Time.deltaTime * 1000f);
                    }


                    liveAnimationTime += Time.deltaTime;
                    GUIAnimationContainer.Instance.liveAnimationQueue(liveAnimationTime);

                    // Without an AI human, audio playback drives the script here. With one, the
                    // script text is synced to the AiHuman component instead.
                    if (SceneListController.Instance.AihumanId == "")
                    {
                        // livingScriptOnDemandAuto("ondemand") is called on every frame in which
                        // ondemandSceneList has entries.
                        if (ondemandSceneList.Count > 0)
                        {
                            livingScriptOnDemandAuto("ondemand");
                        }
                        if (!AudioSpeaker.Instance.isPlaying)
                        {
                            if (ondemandPlaying)
                            {
                                // An empty on-demand voice list ends on-demand playback at once:
                                // lists and flags are cleared, the scene list is told, the living
                                // script resumes and audio stops.
                                if (onDemandCurSceneVoiceList.Count == 0)
                                {
                                    onDemandCurSceneVoiceList.Clear();
                                    ondemandSceneList.Clear();
                                    ondemandPlaying = false;
                                    onDemandComple = true;
                                    SceneListController.Instance.ondemandEndRest();
                                    livingScriptOnDemandAuto("living");
                                    AudioSpeaker.Instance.Stop();
                                    return;
                                }
                                // When on-demand playback starts, the current video time is
                                // recorded and the scene jumps to the page of the first line.
                                if (ondemandCurScriptRow == 0)
                                {
                                    getLivingVideoCurrentTime();
                                    string firstPageId = onDemandCurSceneVoiceList[0].page_id;
                                    if (lastLivePageId != firstPageId)
                                    {
                                        selectLivingScene(firstPageId, false);
                                    }
                                }

                                // The scan follows the preview rules. The difference is that once
                                // the cursor passes the last row, on-demand ends only when the
                                // clock reaches that row's end_time, and the cursor then goes back
                                // to 0. With a last row of [4000, 6000) and the clock at 5500, the
                                // method returns and tries again on the next frame.
                                bool findOnDemandRow = false;
                                while (!findOnDemandRow)
                                {
                                    if (ondemandCurScriptRow >= onDemandCurSceneVoiceList.Count)
                                    {
                                        // Row minus one is a valid index here: the list is not
                                        // empty, so a cursor at or past its count is at least 1.
                                        VoiceData previousData = onDemandCurSceneVoiceList[ondemandCurScriptRow - 1];
                                        Debug.Log("ondemand return onDemandDetalTime: " + onDemandDetalTime.ToString() + ",ondemandCurScriptRow: " + ondemandCurScriptRow.ToString() + ",all_bt:" + previousData.start_time.ToString() + ",all_et:" + previousData.end_time.ToString());
                                        if (onDemandDetalTime >= previousData.end_time)
                                        {
                                            onDemandCurSceneVoiceList.Clear();
                                            ondemandSceneList.Clear();
                                            ondemandPlaying = false;
                                            onDemandComple = true;
                                            SceneListController.Instance.ondemandEndRest();
                                            livingScriptOnDemandAuto("living");
                                            AudioSpeaker.Instance.Stop();
                                            ondemandCurScriptRow = 0;
                                        }
                                        return;
                                    }
                                    VoiceData vdata = onDemandCurSceneVoiceList[ondemandCurScriptRow];
                                    if (onDemandDetalTime >= vdata.start_time && onDemandDetalTime < vdata.end_time)
                                    {
                                        findOnDemandRow = true;
                                    }
                                    else if (onDemandDetalTime < vdata.end_time)
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        ondemandCurScriptRow++;
                                    }
                                }
                                if (ondemandCurScriptRow > onDemandCurSceneVoiceList.Count)
                                {
                                    return;
                                }
                                VoiceData vdata1 = onDemandCurSceneVoiceList[ondemandCurScriptRow];
                                // As in preview, the on-demand cursor moves forward in the play
                                // callback, not when play is requested.
                                AudioSpeaker.Instance.Play(vdata1.store_path, (len) =>
                                {
                                    if (ondemandCurScriptRow == 0)
                                    {
                                        liveAnimationTime = 0;
                                        GUIAnimationContainer.Instance.animationQueueDataReset();
                                    }
                                    ondemandCurScriptRow++;
                                });
                            }
                            else
                            {
                                // When streamed voice is ready it plays before the next script
                                // line and the frame ends. The script cursor does not move while
                                // the stream plays.
                                if (AudioStreamSpeaker.Instance.VoiceIsReady)
                                {
                                    AudioStreamSpeaker.Instance.Play(16000);
                                    return;
                                }
                                else
                                {
                                    // The living script loops. When the cursor passes the end,
                                    // both cursor and clock go back to zero, so livingAllVoiceList
                                    // must not be empty. Here the next line plays as soon as the
                                    // speaker is idle, with no time-window check.
                                    if (curScriptRow >= livingAllVoiceList.Count)
                                    {
                                        curScriptRow = 0;
                                        liveDetalTime = 0;
                                    }

                                    //如果找到的页面和当前页面不相同，则选择新的页面。
                                    VoiceData vdata = livingAllVoiceList[curScriptRow];
                                    if (lastLivePageId != vdata.page_id)
                                    {
                                        selectLivingScene(vdata.page_id, false);
                                    }
                                    AudioSpeaker.Instance.Play(vdata.store_path, (len) =>
                                    {
                                        CommonUtil.LogInfo("liveDetalTime play: " + liveDetalTime.ToString() + ",curScriptRow: " + curScriptRow.ToString() + ",all_bt:" + vdata.start_time.ToString() + ",all_et:" + vdata.end_time.ToString());
                                        if (curScriptRow == 0)
                                        {
                                            liveAnimationTime = 0;
                                            GUIAnimationContainer.Instance.animationQueueDataReset();
                                        }
                                        // The script widget scrolls to the row that just started,
                                        // before the cursor is incremented.
                                        livingScriptWidget.ScrollToTimerHandle(curScriptRow, livingAllVoiceList.Count);
                                        curScriptRow++;
                                    });
                                }
                            }

                        }
                    }
                    else
                    {
                        if (SceneListController.Instance.aihumanUnit.attr.mat_type != "0" && SceneListController.Instance.aihumanUnit.attr.mat_type != "")
                        {
                            // The ?. guards only an entry whose value is null. The dictionary
                            // indexer still needs AihumanId to be present as a key. The sync is
                            // skipped during on-demand playback.
                            GameObject humanObj = ServerDataControll.Instance._allCreatObj[SceneListController.Instance.AihumanId]?.newObj;
                            if (humanObj != null && !ondemandPlaying)
                            {
                                humanObj.GetComponent<AiHuman>().SyncScriptText(curLivingSenceI, livingSceneList, livingAllVoiceList);
                            }
                        }
                    }
                    // The PK queue is emptied completely each frame. Option "a" goes to the left
                    // side and any other option to the right.
                    while (wsPkList.Count > 0)
                    {
                        WsPKData wsdata = wsPkList.Dequeue();
                        if (wsdata.options == "a")
                        {
                            QAPK.Instance.addLeft(wsdata.headimg, wsdata.nickname);
                        }
                        else
                        {
                            QAPK.Instance.addRight(wsdata.headimg, wsdata.nickname);
                        }
                    }
                    break;
                case "realtimeLiving":
                    // Shares the one-second liveTimerHandle tick used by the living page.
                    detalTime = detalTime + Time.deltaTime;

                    if (detalTime >= 1)
                    {
                        liveTimerHandle();
                        detalTime = 0;
                    }

                    // Until loading completes, every frame returns here, and the reconnect flags
                    // are cleared each time. The setup block runs only while the loading clock is
                    // still exactly zero, which is on the first frame. After at least five
                    // seconds, loading completes once the scene materials report ready. Until then
                    // this block keeps waiting.
                    if (!liveStreamLoadingComplete)
                    {
                        reConnectRealtime = false;
                        reConnectRealtimeLock = false;
                        if(liveStreamLoadingTime == 0f)
                        {
                            Loading.Show("人物初始化中...");
                            liveLoopDropdownInit();
                            Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenParent").gameObject.SetActive(false);
                            realtimeLiveSceneMaterialInit();
                        }
                        liveStreamLoadingTime += Time.deltaTime;
                        if (liveStreamLoadingTime >= 5f)
                        {
                            if (sceneMaterialInitIsOk) 
                            { 
                                selectLivingScene(SceneListController.Instance.LiveSceneList[0].id);
                                Loading.Close();
                                liveStreamLoadingComplete = true;
                            }
                        }
                        return;
                    }

                    // Without a realtime connection the rest of the frame is skipped, including
                    // comment refresh, ranking and the PK queue.
                    if (!RealtimeController.Instance.CheckConnectOK())
                    {
                        return;
                    }

                    commentContentRefresUpdate();


                    // While paused, the voice-end signal is sent again on every frame.
                    if (livingPause)
                    {
                        RealtimeController.Instance.SendVoiceEnd();
                        return;
                    }
                    // The animation clock stops while a comment is being played into the realtime
                    // stream, and continues afterwards from the same value.
                    if (!RealtimeController.Instance.CommentInsertPlay)
                    {
                        realtimeLiveAnimationTime += Time.deltaTime;
                        GUIAnimationContainer.Instance.liveAnimationQueue(realtimeLiveAnimationTime);
                    }

                    RealtimeController.Instance.Update();

                    if (livingRankingShow)
                    {
                        rankingUpdateTime += Time.deltaTime;
                        if (rankingUpdateTime > 3)
                        {
                            rankingUpdateTime = 0;
                            UnitData emptyUnit = new UnitData();
                            emptyUnit.id = "";
                            UnitController.Instance.getRankList(emptyUnit, "normal");
                        }
                    }

                    while (wsPkList.Count > 0)
                    {
                        WsPKData wsdata = wsPkList.Dequeue();
                        if (wsdata.options == "a")
                        {
                            QAPK.Instance.addLeft(wsdata.headimg, wsdata.nickname);
                        }
                        else
                        {
                            QAPK.Instance.addRight(wsdata.headimg, wsdata.nickname);
                        }
                    }
                    break;
                case "live2dDriver":
                    // The timer tick, comment refresh, ranking refresh, pause handling and the two
                    // clocks match the living page. The PK queue is emptied earlier here, before
                    // any return related to the speaker.
                    detalTime = detalTime + Time.deltaTime;

                    if (detalTime >= 1)
                    {
                        liveTimerHandle();
                        detalTime = 0;
                    }

                    commentContentRefresUpdate();

                    // 更新打赏数据
                    if (livingRankingShow)
                    {
                        rankingUpdateTime += Time.deltaTime;
                        if (rankingUpdateTime > 3)
                        {
                            rankingUpdateTime = 0;
                            UnitData emptyUnit = new UnitData();
                            emptyUnit.id = "";
                            UnitController.Instance.getRankList(emptyUnit, "normal");
                        }
                    }

                    if (livingPause)
                    {
                        if (ondemandSceneList.Count > 0)
                        {
                            topBar.ShowBtn(1, false);
                            livingScriptOnDemandAuto("ondemand");
                        }
                        return;
                    }
                    LiveOptimizationController.Instance.Update();
                    if (ondemandPlaying)
                    {
                        onDemandDetalTime = onDemandDetalTime + Mathf.RoundToInt(Time.deltaTime * 1000f);
                    }
                    else
                    {
                        liveDetalTime = liveDetalTime + Mathf.RoundToInt(Time.deltaTime * 1000f);
                    }


                    liveAnimationTime += Time.deltaTime;
                    GUIAnimationContainer.Instance.liveAnimationQueue(liveAnimationTime);

                    while (wsPkList.Count > 0)
                    {
                        WsPKData wsdata = wsPkList.Dequeue();
                        if (wsdata.options == "a")
                        {
                            QAPK.Instance.addLeft(wsdata.headimg, wsdata.nickname);
                        }
                        else
                        {
                            QAPK.Instance.addRight(wsdata.headimg, wsdata.nickname);
                        }
                    }
                    // While an insert is flagged, no script or on-demand line is loaded.
                    if (MBSingleton<Live2DSpeaker>.Instance.Inserting)
                    {
                        return;
                    }

                    // A new line is loaded only when the Live2D speaker reports no voice ready.
                    if (!MBSingleton<Live2DSpeaker>.Instance.VoiceIsReady)
                    {
                        if(ondemandSceneList.Count> 0)
                        {
                            livingScriptOnDemandAuto("ondemand");
                        }
                        if (ondemandPlaying)
                        {
                            // An empty on-demand voice list ends on-demand playback and resumes
                            // the living script. This page does not call AudioSpeaker.Stop.
                            if (onDemandCurSceneVoiceList.Count == 0)
                            {
                                onDemandCurSceneVoiceList.Clear();
                                ondemandSceneList.Clear();
                                ondemandPlaying = false;
                                onDemandComple = true;
                                SceneListController.Instance.ondemandEndRest();
                                livingScriptOnDemandAuto("living");
                                return;
                            }
                            if (ondemandCurScriptRow == 0)
                            {
                                getLivingVideoCurrentTime();
                                string firstPageId = onDemandCurSceneVoiceList[0].page_id;
                                if (lastLivePageId != firstPageId)
                                {
                                    selectLivingScene(firstPageId, false);
                                }
                            }

                            if (ondemandCurScriptRow >= onDemandCurSceneVoiceList.Count)
                            {
                                VoiceData previousData = onDemandCurSceneVoiceList[ondemandCurScriptRow - 1];
                                CommonUtil.LogInfo("ondemand return onDemandDetalTime: " + onDemandDetalTime.ToString() + ",ondemandCurScriptRow: " + ondemandCurScriptRow.ToString() + ",all_bt:" + previousData.start_time.ToString() + ",all_et:" + previousData.end_time.ToString());
                                // On-demand ends only once the clock is strictly past the last
                                // row's end_time. Until then the following check returns.
                                if (onDemandDetalTime > previousData.end_time)
                                {
                                    onDemandCurSceneVoiceList.Clear();
                                    ondemandSceneList.Clear();
                                    ondemandPlaying = false;
                                    onDemandComple = true;
                                    SceneListController.Instance.ondemandEndRest();
                                    livingScriptOnDemandAuto("living");
                                    ondemandCurScriptRow = 0;
                                    return;
                                }
                            }
                            // Without the time-window scan used by the living page, each on-demand
                            // row is loaded in order as soon as the speaker is idle.
                            if (ondemandCurScriptRow >= onDemandCurSceneVoiceList.Count)
                            {
                                return;
                            }
                            VoiceData vdata1 = onDemandCurSceneVoiceList[ondemandCurScriptRow];
                            CommonUtil.LogInfo($"ondemand row:{ondemandCurScriptRow} play:{vdata1.content}");
                            MBSingleton<Live2DSpeaker>.Instance.Load(vdata1.store_path, (len) =>
                            {
                                if (ondemandCurScriptRow == 0)
                                {
                                    liveAnimationTime = 0;
                                    GUIAnimationContainer.Instance.animationQueueDataReset();
                                }
                                ondemandCurScriptRow++;
                            });
                        }
                        else
                        {
                            if (AudioStreamSpeaker.Instance.VoiceIsReady)
                            {
                                // Streamed voice is given priority by setting Inserting. Later
                                // frames then return at the Inserting check until it is cleared.
                                MBSingleton<Live2DSpeaker>.Instance.Inserting = true;
                            }
                            else
                            {
                                // Same looping as the living page: past the last row, the cursor
                                // and clock go back to zero, so the list must not be empty.
                                if (curScriptRow >= livingAllVoiceList.Count)
                                {
                                    curScriptRow = 0;
                                    liveDetalTime = 0;
                                }

                                //如果找到的页面和当前页面不相同，则选择新的页面。
                                VoiceData vdata = livingAllVoiceList[curScriptRow];
                                if (lastLivePageId != vdata.page_id)
                                {
                                    selectLivingScene(vdata.page_id, false);
                                }
                                // The cursor moves forward and the script widget scrolls only
                                // inside the load callback, so a load that never calls back keeps
                                // the same row current.
                                MBSingleton<Live2DSpeaker>.Instance.Load(vdata.store_path, (len) =>
                                {
                                    CommonUtil.LogInfo("live2dDriver content:" + vdata.content);
                                    CommonUtil.LogInfo("live2dDriver play: " + liveDetalTime.ToString() + ",curScriptRow: " + curScriptRow.ToString() + ",all_bt:" + vdata.start_time.ToString() + ",all_et:" + vdata.end_time.ToString());
                                    if (curScriptRow == 0)
                                    {
                                        liveAnimationTime = 0;
                                        GUIAnimationContainer.Instance.animationQueueDataReset();
                                    }
                                    livingScriptWidget.ScrollToTimerHandle(curScriptRow, livingAllVoiceList.Count);
                                    curScriptRow++;
                                });
                            }
                        }
                    }
                    break;
            }
        }
    }

}
