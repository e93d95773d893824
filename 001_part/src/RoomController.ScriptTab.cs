/*
 * Drives the live-room side panel: switching between the scripted live list and on-demand
 * playback, the script text/voice tabs, and the uploaded script-voice list with its upload, delete
 * and move-up actions. Each piece looks up its UI Toolkit elements in rootView by name (and
 * sometimes class) on every call. The voice list is always rebuilt by genScriptVoiceList fetching
 * from StudioSrv and then genScriptVoice redrawing, so upload, delete and reorder all end by
 * re-fetching. Studio and page IDs are read from PlayerPrefs at each call. The progress code turns
 * server timestamps into a percentage in shared fields that progressLoading then advances one step
 * per call.
 */
using System.IO;
using System;
using Proyecto26;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

public partial class RoomController : IDisposable
{
    /// <summary>
    /// Switches the live panel between on-demand playback ("ondemand") and the scripted live list
    /// ("living"); any other type only logs and queries elements.
    /// </summary>
    public void livingScriptOnDemandAuto(string type = "", bool realtime = false)
    {
        Debug.Log($"====== livingScriptOnDemandAuto type: {type} ondemanPlaying:{ondemandPlaying}======");
        // This guard applies to both types: while on-demand is playing, even a switch back to
        // "living" is ignored unless realtime is true.
        if (ondemandPlaying && !realtime)
        {
            return;
        }
        Debug.Log($"====== ondemandSceneList.Count: {ondemandSceneList.Count} ======");

        VisualElement topListEle = rootView.Query<VisualElement>("LiveingLTop").First();
        ScrollView scriptListEle = rootView.Query<ScrollView>("LiveingLScriptList").First();
        ScrollView ondemandListEle = rootView.Query<ScrollView>("LiveingLOnList").First();
        Debug.Log($"====== topListEle: {topListEle} - scriptListEle: {scriptListEle} - ondemandListEle: {ondemandListEle} ======");

        // Only the first queued scene is played; the whole queue is cleared afterwards, so any
        // further queued scenes are dropped.
        if (type == "ondemand")
        {
            //按需直播
            if(ondemandSceneList.Count <= 0){
                return;
            }
            try {
                // Any exception from the steps below is only logged by the catch; flags already
                // set, such as ondemandPlaying, are not reverted.
                Singleton<EventManager>.Instance.Send(VO.EventType.UIEventTrigger, VO.UIEventType.OnDemandStart);
                ondemandPlaying = true;
                onDemandComple = false;

                scriptListEle.style.display = DisplayStyle.None;
                topListEle.ElementAt(0).EnableInClassList("active", false);

                ondemandListEle.style.display = DisplayStyle.Flex;
                topListEle.ElementAt(1).EnableInClassList("active", true);

                
                // Saves the current live scene so the "living" branch can reselect it through
                // selectLivingScene when on-demand ends.
                liveSceneId = curLiveSceneId;

                string sceneId = ondemandSceneList[0].id;
                // The row is found by element name plus the per-scene class "ondemand-{id}"; if no
                // row matches, the next lookup throws and lands in the catch.
                VisualElement curOndemandRow = rootView.Query<VisualElement>("LiveMLLRow", "ondemand-" + sceneId).First();
                VisualElement contentEle = curOndemandRow.Query<VisualElement>("LiveMLLRMain").First();
                // Marks the row with "live-scene-row-active"; the "living" branch later finds the
                // row again by this class to undo the highlight.
                contentEle.EnableInClassList("live-scene-row-active", true);
                VisualElement maskEle = curOndemandRow.Query<VisualElement>("LiveMLLRMask").First();
                maskEle.style.display = DisplayStyle.Flex;
                VisualElement playBtn = curOndemandRow.Query<VisualElement>("LiveMLLRPlay").First();
                playBtn.style.display = DisplayStyle.None;
                VisualElement pauseBtn = curOndemandRow.Query<VisualElement>("LiveMLLRPause").First();
                pauseBtn.style.display = DisplayStyle.Flex;

                ondemandInsert(ondemandSceneList[0]);
                ondemandSceneList.Clear();
                // Hides top-bar button 0 during on-demand playback; the "living" branch shows it
                // again.
                topBar.ShowBtn(0, false);
            }catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        else if(type == "living")
        {
            scriptListEle.style.display = DisplayStyle.Flex;
            topListEle.ElementAt(0).EnableInClassList("active", true);

            ondemandListEle.style.display = DisplayStyle.None;
            topListEle.ElementAt(1).EnableInClassList("active", false);

            // Finds the LiveMLLRMain element that the "ondemand" branch marked active; its parent
            // is the row, so the mask and buttons are searched from the parent.
            VisualElement curOndemandRow = ondemandListEle.Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
            if (curOndemandRow != null)
            {
                curOndemandRow.EnableInClassList("live-scene-row-active", false);
                VisualElement maskEle = curOndemandRow.parent.Query<VisualElement>("LiveMLLRMask").First();
                maskEle.style.display = DisplayStyle.None;
                VisualElement playBtn = curOndemandRow.parent.Query<VisualElement>("LiveMLLRPlay").First();
                // Both play and pause are hidden here, leaving the row with no playback control
                // shown.
                playBtn.style.display = DisplayStyle.None;
                VisualElement pauseBtn = curOndemandRow.parent.Query<VisualElement>("LiveMLLRPause").First();
                pauseBtn.style.display = DisplayStyle.None;
            }
            
            // Restores the AI human to the saved live video only when such a unit exists and a
            // live video path is stored.
            if(SceneListController.Instance.aihumanUnit != null && liveHumanVideo != "")
            {
                UnitData aihumanUnit = SceneListController.Instance.aihumanUnit;
                aihumanUnit.mat_localpath = liveHumanVideo;
                aihumanUnit.mat_localpathIndex = liveHumanVideoIndex;
                // Type 1 with looping off, together with the path and index, is pushed to the
                // module through UpdateModuleData before playback is resumed.
                aihumanUnit.mat_localtype = 1;
                aihumanUnit.mat_localLoop = false;

                UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
            
                // This indexer throws if aihumanUnit.id has no created object. Only the component
                // lookup is null-checked.
                IAiHuman aiHuman = Singleton<ServerDataControll>.Instance._allCreatObj[aihumanUnit.id].newObj.GetComponentInChildren<VO.IAiHuman>();
                if (aiHuman != null)
                {
                    // Play is called before Seek, so playback resumes at the stored liveHumanTime
                    // rather than at the start.
                    aiHuman.Play();
                    aiHuman.Seek(liveHumanTime);
                }
                selectLivingScene(liveSceneId, false);
            }
            topBar.ShowBtn(0, true);
            Singleton<EventManager>.Instance.Send(VO.EventType.UIEventTrigger, VO.UIEventType.OnDemandStop);
        }
    }


    //脚本页签切换
    public void scriptTabInit()
    {
        // Read and logged only; nothing below branches on it.
        int studioType = PlayerPrefs.GetInt("studio_type");
        Debug.Log($"====== studioType: {studioType} ======");

        //脚本切换按钮
        VisualElement scriptTabTypeWrap = rootView.Query<VisualElement>("LiveScriptTypeWrap").First();
        // Tab 0 (text) starts active and every panel starts hidden; the stored voice type then
        // decides what is shown.
        scriptTabTypeWrap.ElementAt(0).EnableInClassList("active", true);
        scriptTabTypeWrap.ElementAt(1).EnableInClassList("active", false);

        VisualElement composeTopDom = rootView.Query<VisualElement>("BroadcastDWMRSTop").First();
        composeTopDom.style.display = DisplayStyle.None;
        VisualElement composeBottomDom = rootView.Query<VisualElement>("BroadcastDWMRSBottom").First();
        composeBottomDom.style.display = DisplayStyle.None;

        VisualElement scriptVoiceDom = rootView.Query<VisualElement>("ScriptVoiceWrap").First();
        scriptVoiceDom.style.display = DisplayStyle.None;

        string voiceType = PlayerPrefs.GetString("studio_voice_type");
        Debug.Log($"====== voiceType: {voiceType} ======");

        // "1" opens the text compose panels, "2" opens the voice panel with tab 1 active; any
        // other value leaves tab 0 active and both compose and voice panels hidden.
        if (voiceType == "1")
        {
            composeTopDom.style.display = DisplayStyle.Flex;
            composeBottomDom.style.display = DisplayStyle.Flex;

            SceneListController.Instance.sceneScriptComposeChange(true, "init");
        }
        else if (voiceType == "2")
        {
            scriptTabTypeWrap.ElementAt(0).EnableInClassList("active", false);
            scriptTabTypeWrap.ElementAt(1).EnableInClassList("active", true);

            scriptVoiceDom.style.display = DisplayStyle.Flex;

            SceneListController.Instance.sceneScriptComposeChange(false, "");
        }

        // One handler on the wrapper serves both tabs; scriptTabToggle tells them apart by the
        // clicked Label's tooltip.
        scriptTabTypeWrap.RegisterCallback<ClickEvent>(scriptTabToggle);

        //上传按钮
        VisualElement uploadBtn = rootView.Query<Label>("ScriptVoiceWBtn").First();
        // Removing before adding keeps a single registration of this handler when scriptTabInit
        // runs more than once.
        uploadBtn.UnregisterCallback<ClickEvent>(uploadScriptVoiceHandle);
        uploadBtn.RegisterCallback<ClickEvent>(uploadScriptVoiceHandle);

        // Fetches and draws the voice list right away, whatever tab is selected.
        genScriptVoiceList();
    }

    /// <summary>
    /// Handles a click on the script tab wrapper and shows either the text compose panels or the
    /// voice panel.
    /// </summary>
    private void scriptTabToggle(ClickEvent evt)
    {
        evt.StopPropagation();
        VisualElement scriptTabTypeWrap = rootView.Query<VisualElement>("LiveScriptTypeWrap").First();
        VisualElement composeTopDom = rootView.Query<VisualElement>("BroadcastDWMRSTop").First();
        VisualElement composeBottomDom = rootView.Query<VisualElement>("BroadcastDWMRSBottom").First();
        VisualElement scriptVoiceDom = rootView.Query<VisualElement>("ScriptVoiceWrap").First();

        // The tab is chosen from the clicked Label's tooltip. A click on the wrapper itself, or on
        // a child that is not a Label, leaves target null and switches nothing.
        string target = (evt.target as Label)?.tooltip;
        if (target == "script-text")
        {
            scriptTabTypeWrap.ElementAt(0).EnableInClassList("active", true);
            scriptTabTypeWrap.ElementAt(1).EnableInClassList("active", false);

            composeTopDom.style.display = DisplayStyle.Flex;
            composeBottomDom.style.display = DisplayStyle.Flex;

            scriptVoiceDom.style.display = DisplayStyle.None;

            VisualElement composeMask = rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First();
            // Compose mode is turned back on only if the compose mask's inline display is Flex;
            // otherwise only the visible panels change.
            if(composeMask.style.display == DisplayStyle.Flex) {
                SceneListController.Instance.sceneScriptComposeChange(true, "");
            }
        }
        else if(target == "script-voice")
        {
            scriptTabTypeWrap.ElementAt(0).EnableInClassList("active", false);
            scriptTabTypeWrap.ElementAt(1).EnableInClassList("active", true);

            composeTopDom.style.display = DisplayStyle.None;
            composeBottomDom.style.display = DisplayStyle.None;

            scriptVoiceDom.style.display = DisplayStyle.Flex;

            // Leaving the text tab always turns compose mode off.
            SceneListController.Instance.sceneScriptComposeChange(false, "");
        }
    }

    /// <summary>
    /// Lets the user pick a voice file, uploads it for the current studio and page, and on success
    /// refreshes the list and switches compose mode on.
    /// </summary>
    private void uploadScriptVoiceHandle(ClickEvent evt)
    {
        evt.StopPropagation();
        // The loading overlay is shown before the file dialog. Every early exit after this point
        // closes it.
        Loading.Show("上传中...");

        string localPath = LocalDialog.OpenVoiceFile();
        // A null or empty path means no file was chosen; the overlay is closed with no message.
        if (localPath == null || localPath == "")
        {
            Loading.Close();
            return;
        }

        if (!File.Exists(localPath))
        {
            Loading.Close();
            Toast.ShowDialog("操作失败", "文件不存在");
            return;
        }
        string studioID = PlayerPrefs.GetString("studio_id");
        string pageId = PlayerPrefs.GetString("page_id");

        MainContainer.Instance.startUploadScriptVoice(studioID, pageId, localPath, (UnityWebRequest www) =>
        {
            // Any failed request result is reported as a network failure, without reading the
            // response body.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Loading.Close();
                Toast.ShowDialog("上传失败", "网络链接失败，请检查网络");
                return;
            }
            ResultData<MaterialData> result = JsonUtility.FromJson<ResultData<MaterialData>>(www.downloadHandler.text);
            Debug.Log($"====== result: {JsonUtility.ToJson(result)} ======");
            // Code 0 means success; any other code shows the server's message.
            if (result.code == 0)
            {
                // genScriptVoiceList is asynchronous, so the overlay closes below before the
                // refreshed list arrives.
                genScriptVoiceList();

                SceneListController.Instance.sceneReset("vioce");
                SceneListController.Instance.sceneScriptComposeChange(true, "");
                Loading.Close();
            }
            else
            {
                Loading.Close();
                Toast.ShowDialog("操作失败", result.message);
            }
        });
    }

    //获取脚本配音列表
    private void genScriptVoiceList()
    {
        string studioId = PlayerPrefs.GetString("studio_id");
        string pageId = PlayerPrefs.GetString("page_id");
        StudioSrv.genScriptVoiceList(studioId, pageId, (ResponseHelper response) =>
        {
            Debug.Log($"====== genScriptVoiceList studioId: {studioId} - pageId: {pageId} - " + response.Text + " ======");
            ResultData<ScriptVoiceData[]> result = JsonUtility.FromJson<ResultData<ScriptVoiceData[]>>(response.Text);
            if (result.code == 0)
            {
                ScriptVoiceData[] data = result.data;
                genScriptVoice(data);
                
            }
            else
            {
                Toast.ShowDialog("提示", result.message);
            }
        });
    }

    //绘制脚本配音列表dom
    private void genScriptVoice(ScriptVoiceData[] scriptVoiceList)
    {
        ScrollView scriptVoiceWList = rootView.Query<ScrollView>("ScriptVoiceWList").First();
        // Clearing first keeps repeated refreshes from stacking duplicate rows; an empty array
        // leaves the list empty.
        scriptVoiceWList.Clear();
        int scriptVoiceIndex = 0;

        if (scriptVoiceList.Length == 0)
        {
            return;
        }

        foreach (ScriptVoiceData row in scriptVoiceList)
        {
            VisualElement scriptVoiceRow = new VisualElement();
            scriptVoiceRow.name = "ScriptVoiceWLRow";
            scriptVoiceRow.AddToClassList("scriptvoice-wl-row");

            VisualElement scriptVoiceWLRIcon = new VisualElement();
            scriptVoiceWLRIcon.name = "ScriptVoiceWLRIcon";
            scriptVoiceWLRIcon.AddToClassList("scriptvoice-wlr-icon");

            VisualElement scriptVoiceWLRIUp = new VisualElement();
            scriptVoiceWLRIUp.name = "ScriptVoiceWLRIUp";
            scriptVoiceWLRIUp.AddToClassList("scriptvoice-wlri-up");
            // Only the first row has no move-up handler and gets the "disible" class; with three
            // rows, rows 1 and 2 get scriptVoiceUp and row 0 does not.
            if (scriptVoiceIndex == 0)
            {
                scriptVoiceWLRIUp.AddToClassList("disible");
            }
            else
            {
                scriptVoiceWLRIUp.RegisterCallback<ClickEvent, ScriptVoiceData>(scriptVoiceUp, row);
                scriptVoiceWLRIUp.AddToClassList("scriptvoice-wlri-up-hover");
            }
            scriptVoiceRow.Add(scriptVoiceWLRIUp);

            Label scriptVoiceWLRTitle = new Label();
            scriptVoiceWLRTitle.name = "ScriptVoiceWLRTitle";
            scriptVoiceWLRTitle.text = row.content;
            scriptVoiceWLRTitle.AddToClassList("scriptvoice-wlri-title");
            scriptVoiceRow.Add(scriptVoiceWLRTitle);

            VisualElement scriptVoiceWLRDel = new VisualElement();
            scriptVoiceWLRDel.name = "ScriptVoiceWLRDel";
            // The id is stored in the tooltip because scriptVoiceDel reads the delete id back from
            // the clicked element's tooltip, not from the bound data.
            scriptVoiceWLRDel.tooltip = row.id;
            scriptVoiceWLRDel.AddToClassList("cursor-click");
            scriptVoiceWLRDel.AddToClassList("scriptvoice-wlri-del");
            scriptVoiceRow.Add(scriptVoiceWLRDel);

            scriptVoiceWLRDel.RegisterCallback<ClickEvent, ScriptVoiceData>(scriptVoiceDel, row);
            scriptVoiceWList.Add(scriptVoiceRow);
            scriptVoiceIndex++;
        }

        scriptVoiceWList.showVertical = true;
    }

    //版本播报脚本删除
    void scriptVoiceDel(ClickEvent evt, ScriptVoiceData data)
    {
        evt.StopPropagation();
        // Captured before the request so the callback can still reach the clicked element's row
        // through its parent.
        var curTarget = evt.target as VisualElement;
        var delId = (evt.target as VisualElement).tooltip;
        Debug.Log($"====== tooltip: {delId} ======");

        // An empty or null tooltip sends no request.
        if (delId == "" || delId == null) { return; }

        string studioId = PlayerPrefs.GetString("studio_id");
        StudioSrv.delScriptVoice(studioId, delId, (ResponseHelper response) =>
        {
            Debug.Log($"====== scriptVoiceDel: {response.Text} ======");
            ResultData result = JsonUtility.FromJson<ResultData>(response.Text);
            if (result.code == 0)
            {
                curTarget.parent.style.display = DisplayStyle.None;
                genScriptVoiceList();
            }
            else
            {
                Toast.ShowDialog("提示", result.message);
            }
        });
    }

    //版本播报脚本顺序移动
    void scriptVoiceUp(ClickEvent evt, ScriptVoiceData data)
    {
        evt.StopPropagation();

        Debug.Log($"====== scriptVoiceUp-id: {data.id} ======");

        string studioId = PlayerPrefs.GetString("studio_id");
        string pageId = PlayerPrefs.GetString("page_id");

        StudioSrv.orderScriptVoice(studioId, pageId, data.id, (ResponseHelper response) => {
            Debug.Log($"====== scriptVoiceUp: {response.Text} ======");
            ResultData result = JsonUtility.FromJson<ResultData>(response.Text);
            if (result.code == 0)
            {
                genScriptVoiceList();
            }
            else
            {
                Toast.ShowDialog("提示", result.message);
            }
        });
    }

    //直播状态
    public void genProgressLoading()
    {
        // Reset before the request, so a failed response leaves the count at zero.
        progressLoadingNum = 0;
        StudioSrv.genProgressLoading(
            PlayerPrefs.GetString("studio_id"),
            (ResponseHelper response) =>
            {
                Debug.Log($"====== genProgressLoading: {response.Text} ======");

                ResultData<VideoCreateData> result = JsonUtility.FromJson<ResultData<VideoCreateData>>(response.Text);

                if (result.code == 0)
                {
                    // Elapsed time between creation and the server's current time; the time fields
                    // are strings and are parsed here.
                    long surplusTime = long.Parse(result.data.current_time) - long.Parse(result.data.created_at);
                    // Float division: 700 / 3 gives 233.33, and a multiple of "0" gives infinity,
                    // which reads as finished below.
                    float sTime = (float)surplusTime / int.Parse(result.data.multiple);
                    // Example: created 1000, current 1700, multiple 3 gives sTime 233.33; with
                    // duration 200 the job counts as finished and surplusTime becomes 0.
                    if (long.Parse(result.data.created_at) > 0 && sTime >= float.Parse(result.data.duration))
                    {
                        surplusTime = 0;
                    }

                    // Checked before the finished case, so when created equals current the start
                    // branch wins even though surplusTime is 0 there too.
                    if (long.Parse(result.data.created_at) == long.Parse(result.data.current_time))
                    {
                        Debug.Log("genProgressLoading begin");
                        // Start: condition 0.3 and duration scaled by the multiple, e.g. 200 × 3 =
                        // 600, with divisor 6.
                        progressLoadingCondition = 0.3f;
                        progressLoadingDuration = float.Parse(result.data.duration) * int.Parse(result.data.multiple);
                        progressLoadingDivisor = 6f;
                    }
                    else if (surplusTime == 0)
                    {
                        Debug.Log("genProgressLoading complate");
                        // Finished: the count jumps straight to 95, the cap that progressLoading
                        // displays.
                        progressLoadingCondition = 1.0f;
                        progressLoadingNum = 95;
                    }
                    else
                    {
                        // Example: sTime 233.33 with duration 500 gives 46.67, rounded up to 47 as
                        // the starting count.
                        float durationNum = ((sTime / float.Parse(result.data.duration)) * 100);
                        //向上取整
                        durationNum = (float)Math.Ceiling(durationNum);

                        Debug.Log($"====== durationNum: {durationNum} ======");

                        progressLoadingNum = (int)durationNum;
                        progressLoadingCondition = 1.0f;
                        progressLoadingDuration = float.Parse(result.data.duration) * int.Parse(result.data.multiple);
                        progressLoadingDivisor = 6f;
                        Debug.Log("genProgressLoading continue");
                    }
                    
                    Debug.Log($"====== duration: {result.data.duration} - createdAt: {result.data.created_at} - time: {result.data.current_time} - surplusTime: {surplusTime} - sTime: {sTime} ======");

                    // Shows the progress block with blank text; progressLoading fills in the
                    // number and "%" on its next call.
                    progressLoadingState = true;

                    rootView.Query<Label>("StatusPLTitle").First().text = "";
                    rootView.Query<Label>("StatusPLSymbol").First().text = "";
                    rootView.Query<VisualElement>("StatusProgressLoading").First().style.display = DisplayStyle.Flex;
                    rootView.Query<VisualElement>("StatusProgressLWText").First().style.display = DisplayStyle.Flex;
                }
                else
                {
                    Toast.ShowDialog("提示", result.message);
                }
            });
    }

    //进度加载
    private void progressLoading()
    {
        if (progressLoadingNum < 95)
        {
            // From 10 onward the condition is the scaled duration over 85, e.g. 600 / 85 ≈ 7.06;
            // both branches then increment and show the count.
            if(progressLoadingNum >= 10) {
                progressLoadingCondition = progressLoadingDuration / 85;
                rootView.Query<Label>("StatusPLTitle").First().text = string.Format("{0}", ++progressLoadingNum);
            }else{
                rootView.Query<Label>("StatusPLTitle").First().text = string.Format("{0}", ++progressLoadingNum);
            }
        }
        else
        {
            // Stays at 95 from here on; this method never shows 100.
            rootView.Query<Label>("StatusPLTitle").First().text = "95";
        }
        rootView.Query<Label>("StatusPLSymbol").First().text = "%";

        VisualElement actProgressLoading = rootView.Query<VisualElement>("StatusProgressLoading", "active").First();
        VisualElement proProgressLoading = rootView.Query<VisualElement>("StatusProgressLoading").First();

        // Adds "active" once: only when no progress element already has the class and
        // statusCheckTime exceeds 1.0.
        if(actProgressLoading == null && proProgressLoading != null && statusCheckTime > 1.0f){
            proProgressLoading.EnableInClassList("active", true);
        }
    }

    /// <summary>
    /// Wires the open-folder button and chooses the folder it opens: the saved video path, or the
    /// user's Documents folder when none is saved.
    /// </summary>
    void OpenFolderInit()
    {
        VisualElement openFolderDom = rootView.Query<VisualElement>("SuccessOpenFolder").First();
        // Removing first keeps one registration of OpenFolderClick across repeated init calls.
        openFolderDom.UnregisterCallback<ClickEvent>(OpenFolderClick);
        openFolderDom.RegisterCallback<ClickEvent>(OpenFolderClick);

        string savePath = PlayerPrefs.GetString("video_save_path", "");
        string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        openPath = savePath != "" ? savePath : defaultPath;
    }

    //点击文件夹
    private void OpenFolderClick(ClickEvent evt)
    {
        // Opens openPath as last set by OpenFolderInit by handing it to Application.OpenURL.
        evt.StopPropagation();

        Application.OpenURL(openPath);
        Debug.Log(openPath);
    }

    //评论分区错误
    private void commentError()
    {
        rootView.Query<VisualElement>("LiveCommentSIDef").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentSISuccess").First().style.display = DisplayStyle.None;

        VisualElement failElement = rootView.Query<VisualElement>("LiveCommentSIFaile").First();
        failElement.style.display = DisplayStyle.None;
        Label failButton = rootView.Query<Label>("LiveCommentSLBtn").First();
        failButton.style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LivingCommentWrap").First().style.height = new StyleLength(new Length(440, LengthUnit.Pixel));

        VisualElement failRefreshNoteWrap = rootView.Query<VisualElement>("LivingClimbTipWrap").First();
        Label failRefreshNote = rootView.Query<Label>("LivingClimbTip").First();
        // Codes 11 and 10001 each show the tip, failure element and retry button with their own
        // localized text.
        if (crawlerExceptionCode == 11)
        {
            failRefreshNote.text = UILocalization.GetLocalText("服务连接失败");
            failRefreshNoteWrap.style.display = DisplayStyle.Flex;
            failElement.style.display = DisplayStyle.Flex;
            failButton.style.display = DisplayStyle.Flex;
        }

        // For any other code the failure element and button stay hidden, and the tip wrapper keeps
        // whatever display it already had.
        if (crawlerExceptionCode == 10001)
        {
            failRefreshNote.text = UILocalization.GetLocalText("爬虫存在异常");
            failRefreshNoteWrap.style.display = DisplayStyle.Flex;
            failElement.style.display = DisplayStyle.Flex;
            failButton.style.display = DisplayStyle.Flex;
        }
    }
}
