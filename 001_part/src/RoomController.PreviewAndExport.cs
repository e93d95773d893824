/*
 * Runs the room screen's preview, live-start, studio-copy and video-export flows. previewStart
 * renders both UI canvases through the capture camera into a 480 texture. It gives the digital
 * human a random cached figure clip, reloads the script list and shows the preview view.
 * StopPreview undoes these steps and returns to liveDetail. Export runs in stages:
 * WidgetClickExportVideo requests a lip-sync video and downloads it, runExportVideo plays that
 * file on the human and configures the capture target and output folder, and humanPrepared starts
 * capture once the video player is prepared. State moves between the steps through PlayerPrefs
 * keys (studio_id, living, video_export_resolution, video_save_path) and through fields such as
 * capture, recording and liveDetalTime.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Proyecto26;
using RSG;
using System;

/// <summary>
/// 创建直播间
/// </summary>
public partial class RoomController : IDisposable
{
#region create
    void previewStart()
    {
        CommonUtil.LogInfo("previewStart");
        // runExportVideo reads this key later: "1080P" and "720P" choose larger textures, and any
        // other value falls back to 480. Resetting it here means an unchanged setting exports at
        // 480.
        PlayerPrefs.SetString("video_export_resolution","480P");
        PlayerPrefs.SetInt("living",0);
        liveDetalTime = 0;
        MainContainer.Instance.navSwitch = false;
        finishRecording = false;
        SceneListController.Instance.sceneUnitListToAnimationList();
        Loading.Close();

        // The single status-bar button calls WidgetClickStopPreview, which is the only way out of
        // preview in this code.
        IconButton closeBtn = default(IconButton);
        closeBtn.name = "close";
        closeBtn.iconUri = "";
        closeBtn.text = "结束预览";
        closeBtn.clickAction = WidgetClickStopPreview;
        IconButton[] btns = { closeBtn };
        rightStatusBar = new RoomRightStatusBarWidget(false, "", "预览模式下动作和唇形尚未同步，\n完整效果请在生成视频后查看",btns);
        topBar.ToggleBackBtn(false);

        // 脚本列表重置
        ScrollView scrollView = this.rootView.Query<ScrollView>("LiveingLScriptList").First();
        // Query(...).First() returns null when no element has that name, so the clear step is
        // skipped instead of throwing.
        if (scrollView != null)
        {
            scrollView.contentContainer.Clear();
        }
        // Each live scene is selected in turn. The voiceList loop below then re-selects one scene
        // so preview starts there.
        foreach (SceneData scene in SceneListController.Instance.LiveSceneList)
        {
                selectLivingScene(scene.id, false);
        }

        // 播放第一个场景
        var firstSceneId = "";
        // firstSceneId is set only on the first iteration, so it becomes the first key in the
        // dictionary's enumeration order. If voiceList is empty it stays "" and is still passed to
        // selectLivingScene.
        foreach (KeyValuePair<string, List<VoiceData>> scene in voiceList)
        {
            string sceneId = scene.Key;
            List<VoiceData> sceneVoice = scene.Value;
            if (firstSceneId == "")
            {
                firstSceneId = sceneId;
            }
        }
        selectLivingScene(firstSceneId, false);
        curScriptRow = 0;

        UnitData aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
        if(aihumanUnit != null)
        {
            var figureId = aihumanUnit.attr.mat_id;
            string[] figureFiles = new string[] { };
            // The existence check is needed because Directory.GetFiles throws
            // DirectoryNotFoundException for a missing folder.
            if (Directory.Exists(Application.persistentDataPath + "/aihuman/figure_" + figureId))
            {
                figureFiles = Directory.GetFiles(Application.persistentDataPath + "/aihuman/figure_" + figureId, "*.mp4");// 获取指定路径下面的所有资源文件  
            }

            Debug.Log("figure file:"+JsonUtility.ToJson(figureFiles)+" figure_id:"+figureId);

            // Random.Range with int arguments excludes the upper bound. With 3 clips it returns 0,
            // 1 or 2, so the index is always valid. With no clips, mat_localpath keeps its
            // previous value.
            if (figureFiles.Length > 0)
            {
                aihumanUnit.mat_localpath = figureFiles[UnityEngine.Random.Range(0,figureFiles.Length)]; //url本地缓存src
            }
            aihumanUnit.mat_localtype = 2;
            aihumanUnit.mat_localLoop = true;
            // The hierarchy is copied from the controller's own human unit so the replacement
            // keeps the same layer order.
            if (SceneListController.Instance.aihumanUnit != null)
            {
                aihumanUnit.attr.hierarchy = SceneListController.Instance.aihumanUnit.attr.hierarchy;
            }
            aihumanUnit.relate_unit_id = aihumanUnit.id;
            UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
        }
        GameObject CaptureCamera = GameObject.FindGameObjectWithTag("CaptureCamera");
        // Both canvases now render through the capture camera, so the preview shows what a
        // recording would contain.
        GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = CaptureCamera.GetComponent<Camera>();
        GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = CaptureCamera.GetComponent<Camera>();

        GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.SetActive(true);
        GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.SetActive(true);

        RenderTexture _captureTexture;
        // Both anchor pairs are centred. Horizontal mode spans x 0.2568–0.7432 (0.2568 + 0.7432 =
        // 1, width 0.4864). Vertical mode spans x 0.32–0.68 (width 0.36).
        if (UICanvasManagerInit.Instance.ScreenMode == 1)
        {
            _captureTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal480");
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.2568f, 0.3f);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.7432f, 0.697674f);
        }
        else
        {
            _captureTexture = Resources.Load<RenderTexture>("CaptureTexture480");
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.32f, 0);
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.68f, 0.9302f);
        }
        GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<UnityEngine.UI.RawImage>().texture = _captureTexture;
        // The camera writes into the same texture the RawImage shows, so the background displays
        // the live capture output.
        CaptureCamera.GetComponent<Camera>().targetTexture = _captureTexture;
        //预览界面展示
        ViewSwitch("preview");
        EventManager.Instance.Send("UIEventTrigger", new object[] { UIEventType.PreviewStart });
    }

    void WidgetClickStopPreview(ClickEvent evt)
    {
        StopPreview();
    }
    /// <summary>
    /// Reverses previewStart step by step. It disposes rightStatusBar, which previewStart creates,
    /// so it relies on a preview having been started.
    /// </summary>
    void StopPreview()
    {
        CaptionComponent.IsPlaying = false;
        MainContainer.Instance.navSwitch = true;
        AudioSpeaker.Instance.Stop();
        topBar.ToggleBackBtn(true);

        //去数字人视频
        UnitData aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
        if(aihumanUnit != null)
        {
            var figureId = aihumanUnit.attr.mat_id;
            
            // Points at figure_<id>.mp4 beside the folder that previewStart picks random clips
            // from, not at one of those clips.
            aihumanUnit.mat_localpath =Application.persistentDataPath + "/aihuman/figure_" + figureId+".mp4"; //url本地缓存src
            aihumanUnit.mat_localtype = 2;
            aihumanUnit.mat_localLoop = true;
            aihumanUnit.relate_unit_id = aihumanUnit.id;
            UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
        }
        GameObject MainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = MainCamera.GetComponent<Camera>();
        GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = MainCamera.GetComponent<Camera>();

        GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.SetActive(false);
        GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.SetActive(false);
        rightStatusBar.Dispose();


        topBar.ShowBtn(0, true);
        topBar.ShowBtn(1, true);
        topBar.setScreenMode(true, UICanvasManagerInit.Instance.ScreenMode);

        // Returns to the scene saved under page_id, not the first scene that preview started on.
        var curSceneId = PlayerPrefs.GetString("page_id");
        selectLivingScene(curSceneId, false);

        MainContainer.Instance.viewSwitch("liveDetail");

        EventManager.Instance.Send("UIEventTrigger", new object[] { UIEventType.PreviewStop });
    }

    private void copyCreateTipClick(ClickEvent evt)
    {
        evt.StopPropagation();
        Dialog_Normal.Show("复制并编辑", "温馨提示：复制后只要该场景的“脚本、数字人和发音人”三者均选择不变，则不会消耗合成时长。", "取消", "确认复制", copyCreateTipCancelClick, WidgetClickCopyStudio);
    }
    private void copyCreateTipCancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        Dialog_Normal.Close();
    }
    /// <summary>
    /// Sends the current studio_id as template_id to create a copy. RestClient's Timeout is in
    /// seconds, so the request fails after 5 s.
    /// </summary>
    private void WidgetClickCopyStudio(ClickEvent evt)
    {
        string template_id = PlayerPrefs.GetString("studio_id");
        int studio_type = PlayerPrefs.GetInt("studio_type");
        Debug.Log("wavlip studio_type:"+studio_type);
        Dictionary<string, string> newPost = new Dictionary<string, string>();
        newPost.Add("template_id", template_id);
        newPost.Add("studio_type", studio_type.ToString());
        newPost.Add("version", "2");

        IPromise p = RestClient.Request(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createStudio",
            Method = "POST",
            Timeout = 5,
            Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } },
            SimpleForm = newPost
        }).Then(response =>
        {
            Debug.Log("wavlip copyAndEditStudio:"+response.Text);
            ResultData<RoomData> result = JsonUtility.FromJson<ResultData<RoomData>>(response.Text);
            // On success the new id replaces studio_id before Init, so the screen reloads as the
            // copy; code 403 sends the user to the membership view, and any other code or a failed
            // request shows why in the dialog instead.
            if (result.code == 0)
            {
                Dialog_Normal.Close();
                rightStatusBar.Dispose();
                PlayerPrefs.SetString("studio_id", result.data.id);
                Init(this.rootView);
            }else if (result.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Toast.ShowDialog("提示", result.message);
            }
        });
        // Catch is attached to the promise returned by Then. It handles a failed request and also
        // any exception thrown inside the Then handler, such as a failed parse.
        p.Catch(err =>
        {
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false);
        });
    }

    /// <summary>
    /// Clears the export counter and the living flag, then opens the export settings dialog.
    /// Nothing in createCallback runs until the dialog invokes it.
    /// </summary>
    private void WidgetClickExportVideo(ClickEvent evt)
    {
        evt.StopPropagation();
        videoExportingI = 0;
        PlayerPrefs.SetInt("living", 0);
        EventCallback<ClickEvent> createCallback = (ClickEvent e) =>
        {
            EventManager.Instance.Send("UIEventTrigger", new object[] { UIEventType.VideoExportStart });
            SceneListController.Instance.sceneUnitListToAnimationList();
            SubtitleController.Instance.getSubtitleList();
            string studio_id = PlayerPrefs.GetString("studio_id");
            // The first callback handles a server reply. The second handles a failed request and
            // picks its view based on CommonUtil.CloudServer.
            StudioSrv.getLipSyncVideo(studio_id,
            (response) =>
            {
                Debug.Log("wavlip getLipSyncVideo"+response.Text);
                ResultData<LipVideoData> result = JsonUtility.FromJson<ResultData<LipVideoData>>(response.Text);
                // Any non-zero code ends the export here. Loading is closed so the user is not
                // left on the spinner.
                if(result.code != 0 )
                {
                    Loading.Close();
                    Toast.ShowDialog("导出失败","视频导出错误，请退出后重试");
                    return;
                }
                // runExportVideo assigns this same path to the human unit, so the two path
                // expressions must stay identical.
                string saveFile = Application.persistentDataPath + "/lipvideocache/" + studio_id + ".mp4";
                // 下载对嘴视频
                downloaderWidget.Init();
                // The download target and expected size both come from the lip-sync reply. The
                // screen switches to the download view once the download has started.
                downloaderWidget.SetDownload("", result.data.final_output2, saveFile, result.data.size);
                downloaderWidget.StartDownload();
                ViewSwitch("lipvideoDownload");

            },()=>
            {
                if (CommonUtil.CloudServer)
                {
                    MainContainer.Instance.viewSwitch("cloudrender");
                }
                else
                {
                    Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                    {
                        MainContainer.Instance.viewSwitch("liveDetail");
                    });
                }
            });

            // Loading is shown right after the request is issued, so it stays visible while the
            // reply is pending.
            Loading.Show("导出准备中...", () =>
            {
                ViewSwitch("main");
            });            
        };

        MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/VideoExportSetting", UIName.GetAttchView("Root_Dialogs"), createCallback);
    }

    private void WidgetClickStartLive(ClickEvent evt)
    {
        // The loop dropdown is prepared before the settings dialog opens. saveLiveLoopDropdown
        // stores its choice once the user confirms.
        liveLoopDropdownInit();
        LivingSettingInfo info = new LivingSettingInfo();

        info.tipsText = "";
        info.type = "2";
        info.createCallback = (ClickEvent e) =>
            {
            // Going live sets living to 1 and clears both video flags, which separates this mode
            // from preview and export.
            PlayerPrefs.SetInt("living", 1);
            PlayerPrefs.SetInt("video_preview", 0);
            PlayerPrefs.SetInt("export_video", 0);
            livingPlay = true;
            // Shows the two broadcast panels and hides the regular live panel for the duration of
            // the broadcast.
            rootView.Query<VisualElement>("BroadcastDWMRight").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LiveingRight").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("BroadcastDWRight").First().style.display = DisplayStyle.Flex;

            //保存最新直播设置
            saveLiveLoopDropdown();
            SceneListController.Instance.sceneUnitListToAnimationList();
            Loading.Show("直播准备中...", () =>
            {
                Loading.Close();
                ViewSwitch("main");
            });
            //直播间生成
            createBeforCheck("", false);
            };
   
        MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml2/Widgets/Room/LivingSetting", UIName.GetAttchView("Root_Dialogs"),info);
    }

    /// <summary>
    /// Plays the downloaded lip-sync file on the human through the capture pipeline so it can be
    /// recorded.
    /// </summary>
    void runExportVideo()
    {
        CommonUtil.LogInfo("RoomController runExportVideo");
        Loading.Close();
        CaptionComponent.IsPlaying = true;
        var studio_id = PlayerPrefs.GetString("studio_id");
        string saveFile = Application.persistentDataPath + "/lipvideocache/" + studio_id + ".mp4";

        if(SceneListController.Instance.AihumanId != "")
        {
           var humanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            if (humanUnit != null)
            {
                humanUnit.mat_localpath = saveFile; //url本地缓存src
                // mat_localLoop is false here, unlike in preview, so the clip plays once from
                // start to end.
                humanUnit.mat_localtype = 1;//1-视频，2-序列帧
                humanUnit.mat_localLoop = false;
                humanUnit.relate_unit_id = humanUnit.id;
                UICanvasManagerInit.Instance.UpdateModuleData(humanUnit);
            }
        }
        // Indexing element 0 throws if sceneIdList is empty.
        var curSceneId = sceneIdList[0];//导出视频的开始一定是第一个场景
        selectLivingScene(curSceneId, false);
        // On a cloud server, the capture setup runs after a 0.2 s timer. Otherwise it waits 0 s
        // and still goes through the promise timer.
        float waitTime = CommonUtil.CloudServer?0.2f:0f;

        GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().PromiseTimer.WaitFor(waitTime).Then(() =>
        {
            recording = true;
            GameObject.FindGameObjectWithTag("VideoRecorder").transform.GetChild(0).gameObject.SetActive(true);
            GameObject CaptureCamera = GameObject.FindGameObjectWithTag("CaptureCamera");
            GameObject.Find("Front_Canvas").GetComponent<Canvas>().worldCamera = CaptureCamera.GetComponent<Camera>();
            GameObject.Find("Back_Canvas").GetComponent<Canvas>().worldCamera = CaptureCamera.GetComponent<Camera>();

            GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.SetActive(true);
            GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.SetActive(true);

            RenderTexture _captureTexture;

            // Horizontal "720P" loads CaptureTextureHorizontal720. Any value other than "1080P" or
            // "720P", including an empty one, loads the 480 texture.
            var videoResolution = PlayerPrefs.GetString("video_export_resolution");
            if (UICanvasManagerInit.Instance.ScreenMode == 1)
            {
                if(videoResolution == "1080P"){
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal");
                }else if(videoResolution == "720P"){
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal720");
                }else{
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal480");
                }
                
                GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.2568f, 0.3f); 
                GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.7432f, 0.697674f);
            }
            else
            {
                if(videoResolution == "1080P"){
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTexture");
                }else if(videoResolution == "720P"){
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTexture720");
                }else{
                    _captureTexture = Resources.Load<RenderTexture>("CaptureTexture480");
                }

                GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMin = new Vector2(0.32f, 0);
                GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<RectTransform>().anchorMax = new Vector2(0.68f, 0.9302f);
            }
            GameObject.FindGameObjectWithTag("RecorderCanvasBackground").GetComponent<UnityEngine.UI.RawImage>().texture = _captureTexture;
            CaptureCamera.GetComponent<Camera>().targetTexture = _captureTexture;
            capture = GameObject.FindGameObjectWithTag("VideoRecorder").transform.GetChild(0).gameObject.GetComponent<ScreenCaptureAVPro>();
            if (CommonUtil.CloudServer)
            {
                // This writes the cloud folder into PlayerPrefs, so the path stays saved after
                // this export as well.
                PlayerPrefs.SetString("video_save_path","C:\\cloudrender");
            }
            var path = PlayerPrefs.GetString("video_save_path");
            // An empty setting means the recording goes to a "Captures" folder relative to the
            // project. Any other value is used as an absolute folder.
            if (path == "")
            {
                path = "Captures";
                capture.Capture.OutputFolder = RenderHeads.Media.AVProMovieCapture.CaptureBase.OutputPath.RelativeToProject;
                capture.Capture.OutputFolderPath = path;
            }
            else
            {
                capture.Capture.OutputFolder = RenderHeads.Media.AVProMovieCapture.CaptureBase.OutputPath.Absolute;
                capture.Capture.OutputFolderPath = path;
            }
            ViewSwitch("videoExporting");
        });
    }

    /// <summary>
    /// Registered as a prepareCompleted handler. The capture field must already be set by
    /// runExportVideo, because this handler starts recording with it.
    /// </summary>
    void humanPrepared(UnityEngine.Video.VideoPlayer player)
    {
        UnityEngine.Debug.Log("humanPrepared: " + liveDetalTime);
        // Resetting the timer just before capture makes elapsed live time count from the first
        // recorded frame.
        liveDetalTime = 0;

        capture.StartCapture();
        // Unsubscribing means a later prepare of the same player cannot start a second capture.
        player.prepareCompleted -= humanPrepared;
    }
#endregion
}
