/*
 * Drives the room page between its states (editing, video generating, exporting, export success,
 * failure, and several live modes) and handles the clicks that lead into them. ViewSwitch runs in
 * two passes: when the status really changes it first undoes what the previous status set up, then
 * it builds the new status's right-hand status bar, top-bar state, capture or live notifications.
 * The click handlers mostly run a content audit first, show either a confirmation dialog or the
 * sensitive-word dialog, then write PlayerPrefs flags (export_video, video_preview, living,
 * realtime_voice_create) before calling createBeforCheck. Several Loading.Show callbacks call
 * ViewSwitch("main"), and the status bar buttons call ViewSwitch again, so the states form a loop.
 * In cloud-server mode, export success trims the captured file with FFmpeg, uploads it on a
 * background task, reports the result and deletes the local capture files.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System;
using Proyecto26;
using System.IO;
public partial class RoomController : IDisposable
{
    /// <summary>
    /// Teardown of lastPageStatus runs only when the new status differs from it, but the setup
    /// switch below runs on every call. So calling ViewSwitch("videoExporting") twice in a row
    /// skips teardown both times yet builds a new status bar and calls StartCapture each time.
    /// </summary>
    public void ViewSwitch(string status)
    {
        Debug.Log("widget ViewSwitch status:" + status + " last:" + lastPageStatus);
        // lastPageStatus still holds the state being left here, which is why it selects the
        // teardown branch before it is overwritten further down.
        if (lastPageStatus != status)
        {
            //初始化
            switch (lastPageStatus)
            {
                case "main":
                    UICanvasManagerInit.Instance.DontEdit();
                    break;
                // Leaving an export stops the capture, signals VideoExportEnd, clears export_video
                // and puts the digital human back on its cached local figure video. Cancel and OK
                // in the export states both route through ViewSwitch("videoGenerated"), so they
                // reach this teardown.
                case "videoExporting":
                    capture.StopCapture();
                    Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.VideoExportEnd);
                    finishRecording = true;
                    recording = false;
                    PlayerPrefs.SetInt("export_video", 0);
                    //数字人素材
                    UnitData aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                    string figureId = aihumanUnit.attr.mat_id;
                    aihumanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + figureId + ".mp4";
                    aihumanUnit.mat_localtype = 2;
                    aihumanUnit.mat_localLoop = true;
                    UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);

                    GameObject MainCameraObj = GameObject.FindGameObjectWithTag("MainCamera");

                    // Both canvases get the camera tagged MainCamera as their world camera again
                    // once the export ends.
                    GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = MainCameraObj.GetComponent<Camera>();
                    GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = MainCameraObj.GetComponent<Camera>();

                    // The first child of the VideoRecorder-tagged object and the first child of
                    // RecorderCanvasBox are hidden together, closing the recorder overlay.
                    GameObject.FindGameObjectWithTag("VideoRecorder").transform.GetChild(0).gameObject.SetActive(false);
                    GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.SetActive(false);
                    break;
                // Leaving any of the three live modes runs the same three steps: it clears the
                // playing flag and elapsed live time, hides child index 4 (the fifth child) of
                // Front_Canvas/BackGround, and sets QAPK to Enabled = false before activating it.
                case "living":
                    livingPlaying = false;
                    liveDetalTime = 0;

                    GameObject.Find("Front_Canvas/BackGround").transform.GetChild(4).gameObject.SetActive(false);
                    
                    MBSingleton<QAPK>.Instance.Enabled = false;
                    MBSingleton<QAPK>.Instance.SetActive(true);
                    break;
                case "realtimeLiving":
                    livingPlaying = false;
                    liveDetalTime = 0;

                    GameObject.Find("Front_Canvas/BackGround").transform.GetChild(4).gameObject.SetActive(false);

                    MBSingleton<QAPK>.Instance.Enabled = false;
                    MBSingleton<QAPK>.Instance.SetActive(true);
                    break;
                case "live2dDriver":
                    livingPlaying = false;
                    liveDetalTime = 0;

                    GameObject.Find("Front_Canvas/BackGround").transform.GetChild(4).gameObject.SetActive(false);

                    MBSingleton<QAPK>.Instance.Enabled = false;
                    MBSingleton<QAPK>.Instance.SetActive(true);
                    break;
                // Leaving export success resets totalUnitCount to zero.
                case "videoExportSuccess":
                    totalUnitCount = 0;
                    break;
            }
            // Recording the status inside the if means lastPageStatus only moves on a real
            // transition, so the next call tears down the state that was actually set up.
            lastPageStatus = status;
        } 
        // studioType comes from PlayerPrefs. Unity returns 0 when the key is missing, which sends
        // the failure view down its live-room branch. The videoGenerating close button reads
        // roomInfo.studio_type instead.
        int studioType = PlayerPrefs.GetInt("studio_type");
        // pageStatus is written on every call, even when the status repeats.
        pageStatus = status;
        switch (status)
        {
            case "init":
                break;
            // An empty status is handled exactly like "main".
            case "":
            case "main":
                // Edit mode is only switched back on when roomInfo.status is the string "0". Other
                // room statuses leave the canvas in whatever edit state it had.
                if (roomInfo.status == "0")
                {
                    UICanvasManagerInit.Instance.DoEdit();
                }
                //关闭循环
               
                MBSingleton<QAPK>.Instance.Enabled = false;
                MBSingleton<QAPK>.Instance.SetActive(true);

                // Entering main also stops subtitle playback through the UIEventTrigger channel.
                Singleton<EventManager>.Instance.Send("UIEventTrigger", UIEventType.Subtitle_Stop);
                break;
            // While a video is generating, the bar shows a single close button. That button
            // disposes the bar and clears the canvas, then navigates to videoTpl when
            // roomInfo.studio_type is 1 and to myLive otherwise.
            case "videoGenerating":
                IconButton generatingCloseButton = new IconButton
                {
                    name = "ok",
                    iconUri = "",
                    text = "关闭",
                    status = "",
                    clickAction = (evt) =>
                    {
                        rightStatusBar.Dispose();
                        UICanvasManagerInit.Instance.ClearAll();
                        if (roomInfo.studio_type == 1)
                        {
                            MainContainer.Instance.viewSwitch("videoTpl");
                        }
                        else
                        {
                            MainContainer.Instance.viewSwitch("myLive");
                        }
                    }
                };
                rightStatusBar = new RoomRightStatusBarWidget(true, "", "", new IconButton[]
                {
                    generatingCloseButton
                }, "", null);
                // The queue status is seeded with -1 together with the studio type.
                // statusCheckTime is set to 5 seconds in the same step.
                rightStatusBar.UpdateQueueStatus(-1, studioType);
                statusCheckTime = 5f;
                topBar.setBtnList(false);
                break;
            // A finished video shows the copy-and-edit button (copyCreateTipClick) and the export
            // button (WidgetClickExportVideo). Its back link disposes the bar and returns to
            // videoTpl.
            case "videoGenerated":
                topBar.ToggleBackBtn(true);
                IconButton iconBtn = new IconButton
                {
                    name = "copy",
                    iconUri = "",
                    text = "复制并编辑",
                    style = "iconbtn-main-gray",
                    clickAction = copyCreateTipClick
                };
                IconButton studioOkButton = new IconButton
                {
                    name = "ok",
                    iconUri = "",
                    text = "导出视频",
                    status = "",
                    clickAction = WidgetClickExportVideo
                };
                rightStatusBar = new RoomRightStatusBarWidget(false, "UI/Icons/livebroadcast/live-create-success@3x", "数字人视频已生成", new IconButton[]
                {
                    iconBtn,
                    studioOkButton
                }, "返回“我的视频”页", delegate (ClickEvent evt)
                {
                    rightStatusBar.Dispose();
                    MainContainer.Instance.viewSwitch("videoTpl");
                });

                topBar.setBtnList(false);

                // Caption playback is flagged off when the generated view opens.
                CaptionComponent.IsPlaying = false;

                break;
            // Exporting shows only a cancel button. Cancel calls ViewSwitch("videoGenerated"),
            // whose teardown pass for "videoExporting" stops the capture started here and restores
            // the camera and recorder UI.
            case "videoExporting":
                IconButton exportingCancelButton = new IconButton
                {
                    name = "cancel",
                    iconUri = "",
                    text = "取消",
                    status = "",
                    clickAction = (evt) =>
                    {
                        ViewSwitch("videoGenerated");
                    }
                };
                rightStatusBar = new RoomRightStatusBarWidget(true, "", "导出中", new IconButton[]
                {
                    exportingCancelButton
                }, "", null);
                topBar.ToggleBackBtn(false);

                // Capture starts only after the status bar is built and the back button is hidden,
                // so the user cannot leave the page mid-export except through cancel.
                capture.StartCapture();
                CommonUtil.LogInfo("videoExporting=> runing"); 
                break;
            // On success the OK button goes back to videoGenerated, which triggers the
            // totalUnitCount reset in teardown. selectFirstScene and OpenFolderInit run whether or
            // not cloud upload is enabled.
            case "videoExportSuccess":
                IconButton exportSuccessOkButton = new IconButton
                {
                    name = "ok",
                    iconUri = "",
                    text = "确定",
                    status = "",
                    clickAction = (evt) =>
                    {
                        ViewSwitch("videoGenerated");
                    }
                };
                topBar.ToggleBackBtn(true);

                SceneListController.Instance.selectFirstScene();
                rightStatusBar = new RoomRightStatusBarWidget(false, "UI/Icons/livebroadcast/video-export-success@3x", "导出成功", new IconButton[]
                {
                    exportSuccessOkButton
                }, "", null);

                OpenFolderInit();
                // The upload and cleanup flow below runs only in cloud-server mode. Local mode
                // stops after opening the folder.
                if (CommonUtil.CloudServer)
                {
                    Loading.Show("上传中..");
                    string pathForAutoCut = PlayerPrefs.GetString("video_save_path");
                    string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    // The capture folder is the saved video_save_path when it is not empty,
                    // otherwise the user's desktop. For example, with no saved path openPath
                    // becomes the Desktop folder. The same path is scanned for files to delete
                    // after the upload.
                    openPath = pathForAutoCut!=""?pathForAutoCut: desktopPath;
                    // The capture's last file path, the machine id and the studio values are read
                    // on the UI thread before the asynchronous token request, and the callbacks
                    // close over them.
                    string localFileName = capture.Capture.LastFilePath;
                    string machineUuid = PlayerPrefs.GetString("system_uuid");
                    CommonSrv.getOssSTSToken((res) => {
                        
                        Debug.Log("getOssSTSToken received");
                        
                        // The STS token response supplies region, bucket and temporary
                        // credentials. The endpoint host is built by inserting RegionId into the
                        // host name template.
                        OssSTSToken ossData = JsonUtility.FromJson<OssSTSToken>(res.Text);
                        string regionId = ossData.RegionId;
                        string bucket = ossData.bucket;
                        string endpoint = "https://oss-" + regionId + ".aliyuncs.com";
                        string accessKeyId = ossData.AccessKeyId;
                        string accessKeySecret = ossData.AccessKeySecret;
                        string securityToken = ossData.SecurityToken;
                        // The month folder uses local time formatted as yyyy-MM.
                        string month = DateTime.Now.ToString("yyyy-MM");
                        string studioId = PlayerPrefs.GetString("studio_id");
                        // One object per studio per month. For example, studio "42" is stored as
                        // "rensaviopc/cloud_video/<yyyy-MM>/42.mp4", and a second export in the
                        // same month overwrites it.
                        string objectName = "rensaviopc/cloud_video/" + month + "/" + studioId + ".mp4";
                        CommonUtil.LogInfo("objectName:" + objectName);
                        // These per-studio cache paths are not touched here. They are handed to
                        // CloudRenderController's clear lists once the upload finishes.
                        string materialFolder= Application.persistentDataPath + "/materialcache/" + studioId;
                        string voiceFolder = Application.persistentDataPath + "/voicecache/" + studioId;
                        string videoFolder = Application.persistentDataPath + "/lipvideocache/" + studioId;
                        string figureFile = Application.persistentDataPath + "/lipvideocache/" + studioId + ".mp4";
                        //裁切视频
                        string cutFile = localFileName.Replace("MovieCapture_", "T_MovieCapture_");
                        string cutCmd = Application.streamingAssetsPath + "/FFmpeg/x86_64/ffmpeg.exe";
                        // Placing -ss before -i seeks the input past its first 0.03 seconds. "-c:v
                        // copy -c:a copy" copies both streams without re-encoding, so the trim is
                        // fast.
                        string cmdArg = " -ss 00:00:00.03 -i \"" + localFileName + "\" -c:v copy -c:a copy  \"" + cutFile + "\"";
                        CommonUtil.LogInfo("cutCmd: " + cutCmd + " " + cmdArg);

                        // The trim and the upload run together off the UI thread, and any
                        // exception restarts both. retry is incremented before the check, so
                        // attempts 1 through 6 are made and the sixth failure (retry = 6 > 5)
                        // returns false.
                        CI.TaskParallel.UnityTask.Run(() =>
                        {
                            int retry = 0;
                            while (true)
                            {
                                try
                                {
                                    string cmdReturn = CommonUtil.RunCMD(cutCmd, cmdArg);
                                    CommonUtil.LogInfo("cmdReturn:" + cmdReturn);
                                    // A fresh storage client is built for each attempt from the
                                    // temporary credentials, and PutObject uploads the trimmed
                                    // file, not the original capture.
                                    var client = new Aliyun.OSS.OssClient(endpoint, accessKeyId, accessKeySecret, securityToken);
                                    client.PutObject(bucket, objectName, cutFile);
                                    return true;
                                }
                                catch (Exception e)
                                {
                                    retry++;
                                    Debug.LogError(e);
                                    if (retry > 5)
                                    {
                                        return false;
                                    }
                                    continue;
                                }
                            }
                            
                        }).ContinueOnUIThread((t) =>
                        {
                            Debug.Log("t.result:" + t.Result);
                            if (t.Result)
                            {
                                // Success reports the uploaded object name. Failure reports an
                                // empty object name and a failure message, rereading studio_id
                                // from PlayerPrefs.
                                CloudSrv.processRenderData(machineUuid, "success", studioId, objectName,"", (r) => {
                                    CommonUtil.LogInfo("processRenderData success:" + r.Text);
                                });
                            }
                            else {
                                string studio_id = PlayerPrefs.GetString("studio_id");
                                CloudSrv.processRenderData(machineUuid, "fail", studio_id, "", "上传存储失败", (s) => {
                                    CommonUtil.LogError("processRenderData fail:" + s.Text);
                                });
                            }

                            //清理文件
                            foreach (string mov in Directory.GetFiles(openPath))
                            {
                                if (mov.Contains("MovieCapture_") || mov.Contains("T_MovieCapture_"))
                                {
                                    File.Delete(mov);
                                }
                            }

                            // The figure video and the three cache folders are queued on
                            // CloudRenderController rather than deleted here.
                            CloudRenderController.Instance.ClearFileList.Add(figureFile);
                            CloudRenderController.Instance.ClearDirList.Add(materialFolder);
                            CloudRenderController.Instance.ClearDirList.Add(voiceFolder);
                            CloudRenderController.Instance.ClearDirList.Add(videoFolder);
                            //关闭
                            Loading.Close();
                            // The page leaves the room for the cloudrender view, closing the
                            // loading overlay opened before the token request.
                            MainContainer.Instance.viewSwitch("cloudrender");
                        });
                    });      
                }
                break;
            // A failed generation shows a copy-and-edit button wired to WidgetClickCopyStudio.
            // studioType 1 switches the icon, title and back-link tip to the video variants; any
            // other value keeps the live-room texts.
            case "videoGenerateFaile":
                topBar.setBtnList(false);

                IconButton studioCopyButton = new IconButton
                {
                    name = "ok",
                    iconUri = "",
                    style = "iconbtn-main-gray",
                    text = "复制并编辑",
                    clickAction = WidgetClickCopyStudio
                };

                string resource = "UI/Icons/livebroadcast/live-create-fail@3x";
                string title = "直播创建失败";
                string tip = "返回“我的直播间”页";
                if (studioType == 1)
                {
                    resource = "UI/Icons/livebroadcast/video-create-fail@3x";
                    title = "视频生成失败";
                    tip = "返回“我的视频”页";
                }
                rightStatusBar = new RoomRightStatusBarWidget(false, resource, title, new IconButton[]
                {
                    studioCopyButton
                }, tip, delegate (ClickEvent evt)
                {
                    // The back link uses the same studioType test as the texts, returning to
                    // videoTpl for videos and myLive otherwise.
                    rightStatusBar.Dispose();
                    if (studioType == 1)
                    {
                        MainContainer.Instance.viewSwitch("videoTpl");
                    }
                    else
                    {
                        MainContainer.Instance.viewSwitch("myLive");
                    }
                });
                break;
            // Entering live mode sets livingPlaying and restarts liveDetalTime at zero. The
            // teardown for "living" undoes both.
            case "living":
                //开始直播
                livingPlaying = true;
                liveDetalTime = 0;
                topBar.ToggleBackBtn(false);

                // The start notice is only sent when getWebSocket reports an open connection. It
                // carries studio_id, token, action "start" and status "1" under the
                // studio.callbackNotice command.
                if (MainContainer.Instance.BestHttpWs.getWebSocket())
                {
                    WebsocketStruct callbackInfo = new WebsocketStruct();
                    callbackInfo.cmd = "studio.callbackNotice";
                    WebsocketStructData callbackData = new WebsocketStructData();
                    callbackData.studio_id = PlayerPrefs.GetString("studio_id");
                    callbackData.action = "start";
                    callbackData.token = PlayerPrefs.GetString("token");
                    callbackData.status = "1";
                    callbackInfo.data = callbackData;
                    MainContainer.Instance.BestHttpWs.send(callbackInfo);
                }

                //CloudServerLive
                if (CommonUtil.CloudServerLive)
                {
                    CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "10", (res) =>
                    {
                        CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text);
                    });
                }
                break;
            // Realtime live calls livingLoopModeInit before startLive2("realtimeLive"). Unlike
            // "living" and "live2dDriver", this branch sets neither livingPlaying nor the back
            // button itself.
            case "realtimeLiving":
                livingLoopModeInit();
                //开始直播
                startLive2("realtimeLive");

                if (MainContainer.Instance.BestHttpWs.getWebSocket())
                {
                    WebsocketStruct callbackInfo = new WebsocketStruct();
                    callbackInfo.cmd = "studio.callbackNotice";
                    WebsocketStructData callbackData = new WebsocketStructData();
                    callbackData.studio_id = PlayerPrefs.GetString("studio_id");
                    callbackData.action = "start";
                    callbackData.token = PlayerPrefs.GetString("token");
                    callbackData.status = "1";
                    callbackInfo.data = callbackData;
                    MainContainer.Instance.BestHttpWs.send(callbackInfo);
                }

                //CloudServerLive
                if (CommonUtil.CloudServerLive)
                {
                    CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "10", (res) =>
                    {
                        CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text);
                    });
                }

                break;
            // The live2d driver mode sets the same flags as "living", then initialises loop mode
            // and starts with the "live2dDriver" mode name. After that it sends the same notices.
            case "live2dDriver":
                //开始直播
                livingPlaying = true;
                liveDetalTime = 0;
                topBar.ToggleBackBtn(false);
                livingLoopModeInit();
                startLive2("live2dDriver");

                if (MainContainer.Instance.BestHttpWs.getWebSocket())
                {
                    WebsocketStruct callbackInfo = new WebsocketStruct();
                    callbackInfo.cmd = "studio.callbackNotice";
                    WebsocketStructData callbackData = new WebsocketStructData();
                    callbackData.studio_id = PlayerPrefs.GetString("studio_id");
                    callbackData.action = "start";
                    callbackData.token = PlayerPrefs.GetString("token");
                    callbackData.status = "1";
                    callbackInfo.data = callbackData;
                    MainContainer.Instance.BestHttpWs.send(callbackInfo);
                }

                //CloudServerLive
                if (CommonUtil.CloudServerLive)
                {
                    CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "10", (res) =>
                    {
                        CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text);
                    });
                }
                break;
            // A created live room shows copy-and-create (copyCreateTipClick) and start-live
            // (WidgetClickStartLive). Its back link disposes the bar and returns to myLive.
            case "livingGenerated":
                topBar.ToggleBackBtn(true);
                topBar.setBtnList(false);
                IconButton copyRoomButton = new IconButton
                {
                    name = "copy",
                    iconUri = "",
                    text = "复制并创建\n新直播间",
                    style = "iconbtn-main-biggray",
                    clickAction = copyCreateTipClick
                };
                IconButton roomOkButton = new IconButton
                {
                    name = "ok",
                    iconUri = "",
                    text = "开始直播",
                    status = "",
                    style = "iconbtn-main-big",
                    clickAction = WidgetClickStartLive
                };
                rightStatusBar = new RoomRightStatusBarWidget(false, "UI/Icons/livebroadcast/live-create-success@3x", "直播已创建成功", new IconButton[]
{
                    copyRoomButton,
                    roomOkButton
}, "返回“我的直播间”", delegate (ClickEvent evt)
{
    rightStatusBar.Dispose();
    MainContainer.Instance.viewSwitch("myLive");
});

                // setBtnList(false) and ShowAllBtn(false) are both applied to the top bar here.
                topBar.ShowAllBtn(false);
                break;
        }
    }
    //预览Preview
    private void WidgetClickPreview(ClickEvent evt)
    {
        // Preview first runs the sensitive-word audit, then asks which preview to run. When the
        // current page_id matches a scene in DemandSceneList, only the current-scene option is
        // offered; otherwise both current-scene and all-scenes are offered.
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");
        bool singlePreview = false;
        foreach (SceneData scene in SceneListController.Instance.DemandSceneList)
        {
            if (scene.id == page_id)
            {
                singlePreview = true;
                break;
            }
        }

        // The loading overlay is shown with an empty callback and closed as soon as the audit
        // response arrives.
        Loading.Show("敏感词检测中...", delegate ()
        {
        });
        StudioSrv.ContentAudit(studio_id, delegate (ResponseHelper res)
        {
            Loading.Close();
            Debug.Log("contentAudit:" + res.Text);
            ResultData<string> contentAudit = JsonUtility.FromJson<ResultData<string>>(res.Text);
            // An empty data string means the audit found nothing. Otherwise the returned words go
            // to the SensitiveWord dialog, whose confirm leads to the same preview choice, so the
            // user can still proceed.
            if (contentAudit.data == "")
            {
                string maleId = SceneListController.Instance.aihumanUnit.attr.mat_id;
                if (singlePreview)
                    Dialog_Normal.Show("确认预览", "", null, "当前场景预览", null, WidgetClickPreviewScene, DialogType.WithClose);
                else
                    Dialog_Normal.Show("确认预览", "", "当前场景预览", "全部预览", WidgetClickPreviewScene, WidgetClickPreviewAll, DialogType.WithClose);
            }
            else
            {
                MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/SensitiveWord", UIName.GetAttchView("Root_Dialogs"), new SensitiveWordInfo
                {
                    senstiveWord = contentAudit.data,
                    confirmCallback = (e) => {
                        Debug.Log("sensitive confirm");
                        if (singlePreview)
                            Dialog_Normal.Show("确认预览", "", null, "当前场景预览", null, WidgetClickPreviewScene, DialogType.WithClose);
                        else
                            Dialog_Normal.Show("确认预览", "", "当前场景预览", "全部预览", WidgetClickPreviewScene, WidgetClickPreviewAll, DialogType.WithClose);
                    }
                });
            }
                
        });
    }
    /// <summary>
    /// Previewing one scene sets video_preview to 2 and passes the current page_id to
    /// createBeforCheck with the preview flag true. firstPreview is raised and export_video is
    /// cleared beforehand.
    /// </summary>
    private void WidgetClickPreviewScene(ClickEvent evt)
    {
        Debug.Log("widget: previewScene");
        firstPreview = true;
        Dialog_Normal.Close();
        PlayerPrefs.SetInt("export_video", 0);
        PlayerPrefs.SetInt("video_preview", 2);
        string pageId = PlayerPrefs.GetString("page_id");
        createBeforCheck(pageId, true);
        Loading.Show("预览生成中...", delegate ()
        {
            ViewSwitch("main");
        });
    }
    /// <summary>
    /// Previewing everything sets video_preview to 1 and passes an empty page id. The loading
    /// overlay is shown here before createBeforCheck is called, the reverse of the single-scene
    /// order.
    /// </summary>
    private void WidgetClickPreviewAll(ClickEvent evt)
    {
        Debug.Log("widget: startPreviewAll");
        firstPreview = true;
        Dialog_Normal.Close();
        PlayerPrefs.SetInt("export_video", 0);
        PlayerPrefs.SetInt("video_preview", 1);
        Loading.Show("预览生成中...", delegate ()
        {
            ViewSwitch("main");
        });
        createBeforCheck("", true);
    }
    
    //导出Export
    private void WidgetClickVideoGenerate(ClickEvent evt)
    {
        // Export is refused while no digital human is set, that is, while AihumanId is empty.
        if (SceneListController.Instance.AihumanId == "")
        {
            Toast.ShowDialog("错误", "必须添加人物才可导出视频");
        }
        else
        {
            string studio_id = PlayerPrefs.GetString("studio_id");

            Loading.Show("敏感词检测中...");
            // After the audit, a clean result shows a cancel/confirm dialog. Flagged words show
            // the SensitiveWord dialog, whose confirm calls WidgetClickVideoGenerateConfirm(null);
            // that method ignores its event argument, so null is accepted.
            StudioSrv.ContentAudit(studio_id, delegate (ResponseHelper res)
            {
                Debug.Log("contentAudit:" + res.Text);
                ResultData<string> contentAudit = JsonUtility.FromJson<ResultData<string>>(res.Text);
                Loading.Close();
                if (contentAudit.data == "")
                {
                    
                    string maleId = SceneListController.Instance.aihumanUnit.attr.mat_id;
                    Dialog_Normal.Show("确认导出", "", "取消", "确定", (e) => Dialog_Normal.Close(), WidgetClickVideoGenerateConfirm, DialogType.NoHeader);
                }
                else
                {
                    MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/SensitiveWord", UIName.GetAttchView("Root_Dialogs"), new SensitiveWordInfo
                    {
                        senstiveWord = contentAudit.data,
                        confirmCallback = (e) => {
                            Debug.Log("sensitive confirm");
                            WidgetClickVideoGenerateConfirm(null);
                        }
                    });
                }

            });
        }
    }
    /// <summary>
    /// Creating a live room runs the audit, then fetches tips for type "1" through LiveTipSrv. It
    /// then opens the LivingSetting dialog, whose create button runs WidgetClickLiveCreate. The
    /// sensitive-word path reaches the same dialog after confirm.
    /// </summary>
    private void WidgetClickLivingGenerate(ClickEvent evt)
    {
        Loading.Show("");
        string studio_id = PlayerPrefs.GetString("studio_id");

        Loading.Show("敏感词检测中...");
        StudioSrv.ContentAudit(studio_id, delegate (ResponseHelper res)
        {
            Debug.Log("contentAudit:" + res.Text);
            ResultData<string> contentAudit = JsonUtility.FromJson<ResultData<string>>(res.Text);
            Loading.Close();
            if (contentAudit.data == "")
            {
                LiveTipSrv.createTips("1", delegate (string tips)
                {
                    LivingSettingInfo info = new LivingSettingInfo
                    {
                        tipsText = tips,
                        type = "1",
                        createCallback = WidgetClickLiveCreate
                    };
                    MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/LivingSetting", UIName.GetAttchView("Root_Dialogs"), info);
                });
            }
            else
            {
                MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/SensitiveWord", UIName.GetAttchView("Root_Dialogs"), new SensitiveWordInfo
                {
                    senstiveWord = contentAudit.data,
                    confirmCallback = delegate (ClickEvent e)
                    {
                        Debug.Log("sensitive confirm");
                        LiveTipSrv.createTips("1", delegate (string tips)
                        {
                            LivingSettingInfo info = new LivingSettingInfo
                            {
                                tipsText = tips,
                                type = "1",
                                createCallback = WidgetClickLiveCreate
                            };
                            MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/LivingSetting", UIName.GetAttchView("Root_Dialogs"), info);
                        });
                    }
                });
            }
        });

    }
    /// <summary>
    /// The video_preview values set in this file are 0 for live creation, 1 for all-scene preview,
    /// 2 for single-scene preview, 3 for video generation and 11 for realtime voice. Generation
    /// clears realtime_voice_create so the voice path is not taken.
    /// </summary>
    private void WidgetClickVideoGenerateConfirm(ClickEvent evt)
    {
        PlayerPrefs.SetString("realtime_voice_create", "");
        PlayerPrefs.SetInt("video_preview", 3);
        createBeforCheck("", false);
        Dialog_Normal.Close();
        Loading.Show("生成准备中...", delegate ()
        {
            ViewSwitch("main");
        });
    }
    /// <summary>
    /// This variant has the same effect as the confirm handler except that it takes no click event
    /// and leaves any open dialog alone.
    /// </summary>
    public void WidgetClickVideoGenerateConfirm2()
    {
        PlayerPrefs.SetString("realtime_voice_create", "");
        PlayerPrefs.SetInt("video_preview", 3);
        createBeforCheck("", false);

        Loading.Show("生成准备中...", delegate ()
        {
            ViewSwitch("main");
        });
    }
    /// <summary>
    /// The realtime variant marks realtime_voice_create as genVoice and converts the scene units to
    /// the animation list. It clears realtimeInitCancel, and the loading callback sets it back to
    /// true before returning to main.
    /// </summary>
    public void WidgetClickVideoGenerateConfirm3()
    {
        PlayerPrefs.SetInt("video_preview", 11);//同步工程到实时语音数据
        PlayerPrefs.SetString("realtime_voice_create", "genVoice");
        createBeforCheck("", false);
        
        SceneListController.Instance.sceneUnitListToAnimationList();
        realtimeInitCancel = false;
        Loading.Show("创建中...", delegate ()
        {
            realtimeInitCancel = true;
            ViewSwitch("main");
        });
        
    }
    /// <summary>
    /// The top-bar live button blocks rooms without a digital human, then asks the API's createTips
    /// endpoint with the stored token header and studio_id. The returned data.data.tips text goes
    /// into the LivingSetting dialog.
    /// </summary>
    private void widgetClickTopCreateLive(ClickEvent evt)
    {
        if (SceneListController.Instance.AihumanId == "")
        {
            Toast.ShowDialog("提示", "暂不支持无人直播");
            return;
        }
        string studio_id = PlayerPrefs.GetString("studio_id");
        //检查是否可直播
        RSG.IPromise promise = RestClient.Get(new Proyecto26.RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createTips",
            Headers = new Dictionary<string, string>()
                {
                    { "Token", PlayerPrefs.GetString("token") }
                },
            Params = new Dictionary<string, string>()
                {
                   { "studio_id", studio_id }
                }
        }).Then(response =>
        {
            ResultData<LiveTipData> data = JsonUtility.FromJson<ResultData<LiveTipData>>(response.Text);
            LivingSettingInfo info = new LivingSettingInfo
            {
                tipsText = data.data.tips,
                type = "1",
                createCallback = WidgetClickLiveCreate
            };
            MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/LivingSetting", UIName.GetAttchView("Root_Dialogs"), info);
        });

        // The Catch is chained on the promise returned by the request, so request failures are
        // logged here rather than surfacing to the UI.
        promise.Catch(err =>
        {
            Debug.LogError(err);
        });
    }
    /// <summary>
    /// Confirming live creation converts the scene units to animation data first. It then sets
    /// export_video 0, video_preview 0 and living 1 before createBeforCheck runs, and leaves the
    /// loading overlay open.
    /// </summary>
    private void WidgetClickLiveCreate(ClickEvent evt)
    {
        SceneListController.Instance.sceneUnitListToAnimationList();
        PlayerPrefs.SetInt("export_video", 0);
        PlayerPrefs.SetInt("video_preview", 0);
        PlayerPrefs.SetInt("living", 1);
        Loading.Show("直播创建中...");
        createBeforCheck("", false);
    }
    /// <summary>
    /// Saving a scene script rejects empty text. It then closes the dropdown masks, swaps the two
    /// bottom buttons and makes the field read-only before the request is sent.
    /// </summary>
    private void scriptGenerateClickHandle(ClickEvent evt)
    {
        string content = rootView.Query<TextField>("BroadcastDWMRSContent").First().text;
        if (content.Length == 0)
        {
            Toast.ShowDialog("提示", "脚本不能为空");
            return;
        }

        rootView.Query<VisualElement>("LiveScriptDropdownWrapMask").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First().style.display = DisplayStyle.None;

        rootView.Query<Label>("BroadcastDWMRSBBtn").First().style.display = DisplayStyle.Flex;
        rootView.Query<Label>("BroadcastDWMRSBBtn2").First().style.display = DisplayStyle.None;

        rootView.Query<TextField>("BroadcastDWMRSContent").First().isReadOnly = true;
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");
        string text_type = "1";
        // text_type becomes "2" when the second tip block is resolved as displayed.
        // DisplayStyle.Flex prints as "Flex", hence the lower-case comparison. Any other display
        // keeps type "1".
        if (rootView.Query<VisualElement>("LiveScriptTip2Wrap").First().resolvedStyle.display.ToString().ToLower() == "flex")
        {
            text_type = "2";
        }
        Loading.Show("保存中...");
        StudioSrv.saveSenceScript(studio_id, page_id, content, text_type, delegate (string text)
        {
            Loading.Close();
            // An empty or null response text is treated as a network failure and leaves the field
            // read-only.
            if (string.IsNullOrEmpty(text))
            {
                Toast.ShowDialog("网络错误", "请检查网络");
                return;
            }
            ResultData<VoiceData> scriptResponse = JsonUtility.FromJson<ResultData<VoiceData>>(text);
            Debug.Log("====== saveSenceScript: " + text + " ======");
            // Code 0 means saved. The active row is found by name plus the live-scene-row-active
            // class, and its label shows the new text.
            if (scriptResponse.code == 0)
            {
                rootView.Query<VisualElement>("LiveMLLRMain", "live-scene-row-active")
                    .First().Query<Label>("LiveMLLRMContent").First().text = content;
                // The cached scene model is updated to match when it exists. sceneReset("script")
                // and sceneScriptComposeChange run after that update so they see the new content.
                SceneData scene = SceneListController.Instance.GetScene(page_id);
                if (scene != null)
                {
                    scene.content = content;
                    scene.text_type = text_type;
                }
                SceneListController.Instance.sceneReset("script");
                SceneListController.Instance.sceneScriptComposeChange(true, "");
            }
            else
            {
                // A non-zero code shows the server's message, and the local scene data is left
                // unchanged.
                Toast.ShowDialog("提示", scriptResponse.message);
            }
        });
    }
}
