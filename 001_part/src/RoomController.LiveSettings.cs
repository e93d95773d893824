/*
 * Drives the live-room panel after live settings are saved and reacts to websocket events during
 * the broadcast. OnLivingSetingSave picks one of three layouts from the comment channel type and
 * the interact flag. Only the interactive layout resets the connection flags and calls
 * bestHttpConnectWebsocket, which sends a registration message over the shared websocket.
 * bestHttpWebsocketUpdate then dispatches incoming events by type and flips the shared flags
 * (exeStartupOnOff, interactEnable, crawlerException, pcKeepLiveStatus,
 * commentContentRefreshSwitch), queues PK data or adds comments. The rest handles the dialogue
 * tabs, the camera popup and its hover labels, and a looping noise-video overlay that jumps to
 * random start times.
 */
using System;
using UnityEngine;

using UnityEngine.UIElements;
using UnityEngine.Video;
/// <summary>
/// 移动端的直播间面板(开播，实时直播，生成剧本，直播配置，导出视频)控制器
/// </summary>
public partial class RoomController : IDisposable
{
    /// <summary>
    /// 设置过直播配置后的界面
    /// </summary>
    public void OnLivingSetingSave()
    {
        // A channel without comments and the non-interactive branch lay out the same panels. They
        // differ only in the comment area height: 500 px here and 440 px below.
        if (CommentListController.Instance.commentChannelType == CommentChannelType.None)
        {
            rootView.Query<VisualElement>("LiveingRNoOpenWrap").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LivingClimbTipWrap").First().style.display = DisplayStyle.Flex;
            rootView.Query<Label>("LiveCommentSLBtn").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LiveCommentSIDef").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("LiveCommentSISuccess").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LiveCommentSIFaile").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("DialogueWrap").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("LivingCommentWrap").First().style.height = new Length(500, LengthUnit.Pixel);
            // With interactEnable false, "pcNotConnected" events are not counted in
            // bestHttpWebsocketUpdate. Because exeStartupOnOff is not set on this path, a later
            // "startExe" cannot turn interaction on either.
            interactEnable = false;
            pcKeepLiveStatus = false;
        }
        else
        {
            // isInteract is compared with the string "1". Any other value, including null or
            // empty, takes the non-interactive layout below.
            if (CommentListController.Instance.isInteract == "1")
            {
                // exeStartupOnOff has to be true before the socket reports "startExe", because
                // only then does that case enable interaction. websocketJoinTimeoutStatus stays
                // true until a "pcReplace" event clears it.
                exeStartupOnOff = true;
                websocketJoinTimeoutStatus = true;
                // Restarting the count at 0 means the threshold in the "pcNotConnected" case is
                // measured from this session's start.
                websocketStatus11Cnt = 0;
                crawlerException = false;
                crawlerExceptionCode = 0;
                // Interaction stays off until a "startExe" event arrives, so disconnect reports
                // received before that are ignored.
                interactEnable = false;
                // Registration is sent here, after the flags above are reset, so any event that
                // answers it sees the fresh state.
                bestHttpConnectWebsocket();
                //直播间互⼊板块\直播间交互板块\直播间直播板块\直播间对话记录板块\对话记录输⼊框
                rootView.Query<VisualElement>("LiveingRNoOpenWrap").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("LivingClimbTipWrap").First().style.display = DisplayStyle.None;
                // The label gets its localized "starting" text while its wrapper is hidden just
                // above.
                rootView.Query<Label>("LivingClimbTip").First().text = UILocalization.GetLocalText("启动中（服务连接中...)");
                rootView.Query<Label>("LiveCommentSLBtn").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("DialogueWrap").First().style.display = DisplayStyle.Flex;
                // The comment list comes back after a stop or a failed connection hid it.
                rootView.Query<VisualElement>("LivingCommentWrap").First().style.display = DisplayStyle.Flex;
                rootView.Query<ScrollView>("LivingCommentList").First().style.display = DisplayStyle.Flex;
                RandomScriptController.Instance.getRule();
            }
            else
            {
                //直播间互⼊板块\直播间交互板块\直播间直播板块\直播间对话记录板块\对话记录输⼊框
                rootView.Query<VisualElement>("LiveingRNoOpenWrap").First().style.display = DisplayStyle.None;
                rootView.Query<VisualElement>("LivingClimbTipWrap").First().style.display = DisplayStyle.Flex;
                rootView.Query<Label>("LiveCommentSLBtn").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("LiveCommentSIDef").First().style.display = DisplayStyle.None;
                rootView.Query<VisualElement>("LiveCommentSISuccess").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("LiveCommentSIFaile").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("DialogueWrap").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("LivingCommentWrap").First().style.height = new Length(440, LengthUnit.Pixel);
                interactEnable = false;
                pcKeepLiveStatus = false;
            }
        }
    }

    /// <summary>
    /// Stops the click so parent elements don't handle it, then applies the tab through
    /// commentTagReset.
    /// </summary>
    private void commentTagChange(ClickEvent evt, string type = "")
    {
        evt.StopPropagation();
        commentTagReset(type);
    }
    /// <summary>
    /// Clears the dialogue input, turns off the send button's active and clickable classes, resets
    /// the counter label to "0" and hides the hint. Only "aihuman" and "question" change
    /// rightContentType and the active tab. Any other value, including the default "", leaves both
    /// unchanged and keeps the dialogue area shown.
    /// </summary>
    private void commentTagReset(string type = "") {
        rootView.Query<TextField>("LivingVCIpt").First().value = "";
        rootView.Query<Label>("LivingVCBtn").First().EnableInClassList("living-comment-sendbtn-active", false);
        rootView.Query<Label>("LivingVCBtn").First().EnableInClassList("cursor-click", false);
        VisualElement dialogueWrap = rootView.Query<VisualElement>("DialogueWrap").First();
        dialogueWrap.style.display = DisplayStyle.Flex;
        rootView.Query<Label>("LivingVCST1").First().text = "0";
        Label dialogueHintLabel = rootView.Query<Label>("LivingVCTip").First();
        dialogueHintLabel.style.display = DisplayStyle.None;
        // The tab container's child order matters: index 0 is treated as the "aihuman" tab and
        // index 1 as the "question" tab.
        VisualElement LivingRBTab1 = rootView.Query<VisualElement>("LivingRBTabs").First().ElementAt(0);
        VisualElement LivingRBTab2 = rootView.Query<VisualElement>("LivingRBTabs").First().ElementAt(1);
        if (type == "aihuman")
        {
            rightContentType = "aihuman";
            // The hint text is updated even though the hint label was hidden a few lines above.
            dialogueHintLabel.text = UILocalization.GetLocalText("输入文本将自动转换为数字人语音");
            LivingRBTab1.EnableInClassList("active", true);
            LivingRBTab2.EnableInClassList("active", false);

        }
        else if (type == "question")
        {
            rightContentType = "question";
            dialogueHintLabel.text = UILocalization.GetLocalText("输入问题, 让数字人回答您");
            LivingRBTab1.EnableInClassList("active", false);
            LivingRBTab2.EnableInClassList("active", true);
            dialogueWrap.style.display = DisplayStyle.None;
        }
    }
    private void exePopupProc() { 
        VisualElement exePopupWrap = rootView.Query<VisualElement>("ExePopupWrap").First();
        // One click handler on the wrapper serves both the open and the close buttons.
        // exePopupClick tells them apart by the tooltip of the clicked element.
        exePopupWrap.RegisterCallback<ClickEvent>(exePopupClick);
        exePopupWrap.style.display = DisplayStyle.Flex;
        VisualElement exePopupOMask = rootView.Query<VisualElement>("ExePopupOMask").First();
        exePopupOMask.RegisterCallback<MouseEnterEvent>(exePopupOpenMouseEnter);
        exePopupOMask.RegisterCallback<MouseLeaveEvent>(exePopupOpenMouseLeave);

        VisualElement exePopupCMask = rootView.Query<VisualElement>("ExePopupCMask").First();
        exePopupCMask.RegisterCallback<MouseEnterEvent>(exePopupCloseMouseEnter);
        exePopupCMask.RegisterCallback<MouseLeaveEvent>(exePopupCloseMouseLeave);
        VisualElement noiseIcon1 = rootView.Query<VisualElement>("NoiseWIcon1").First();
        // The bool passed as user data becomes the "on" argument of noiseClick. Icon 1 turns the
        // overlay on and icon 2 turns it off.
        noiseIcon1.RegisterCallback<ClickEvent, bool>(noiseClick, true);
        VisualElement noiseIcon2 = rootView.Query<VisualElement>("NoiseWIcon2").First();
        noiseIcon2.RegisterCallback<ClickEvent, bool>(noiseClick, false);

        VisualElement vCardIcon1 = rootView.Query<VisualElement>("VCardIcon1").First();
        VisualElement vCardIcon2 = rootView.Query<VisualElement>("VCardIcon2").First();
        vCardIcon1.RegisterCallback<ClickEvent, bool>(VCardClick, true);
        vCardIcon2.RegisterCallback<ClickEvent, bool>(VCardClick, false);
    }

    /// <summary>
    /// evt is null-checked, so code can call this without a click. on=true shows icon 2 and hides
    /// icon 1, and on=false does the reverse. The same bool is then passed to
    /// RegisterVSC.SwitchAudio.
    /// </summary>
    private void VCardClick(ClickEvent evt, bool on)
    {
        evt?.StopPropagation();
        VisualElement vCardIcon1 = rootView.Query<VisualElement>("VCardIcon1").First();
        VisualElement vCardIcon2 = rootView.Query<VisualElement>("VCardIcon2").First();
        if (on)
        {
            vCardIcon1.style.display = DisplayStyle.None;
            vCardIcon2.style.display = DisplayStyle.Flex;
        }
        else {
            vCardIcon1.style.display = DisplayStyle.Flex;
            vCardIcon2.style.display = DisplayStyle.None;
        }
        RegisterVSC.SwitchAudio(on, false);

    }
    private void exePopupClick(ClickEvent evt) {
        evt.StopPropagation();
        // evt.target is the innermost element under the pointer. Its tooltip must be exactly
        // "open" or "close", and any other tooltip does nothing.
        VisualElement target = evt.target as VisualElement;
        VisualElement exePopupWOpen = rootView.Query<VisualElement>("ExePopupWOpen").First();
        VisualElement exePopupWClose = rootView.Query<VisualElement>("ExePopupWClose").First();

        string tip = target.tooltip;
        if (tip == "open")
        {
            // GetInt returns 0 when "screenMode" was never saved, and the value is passed as text,
            // e.g. 1 becomes "1".
            int screenMode = PlayerPrefs.GetInt("screenMode");
            ExeUtil.OpeanCamera(string.Format("{0}", screenMode));

            exePopupWOpen.style.display = DisplayStyle.Flex;
            exePopupWClose.style.display = DisplayStyle.None;

        }
        else if (tip == "close")
        {
            ExeUtil.CloseCamera();
            exePopupWOpen.style.display = DisplayStyle.None;
            exePopupWClose.style.display = DisplayStyle.Flex;
        }
    }
    private void exePopupOpenMouseEnter(MouseEnterEvent evt)
    {
        evt.StopPropagation();
        // While the pointer is over the open mask its text label is hidden, and the leave handler
        // below shows it again.
        VisualElement exePopupWFOText = rootView.Query<Label>("ExePopupWOText").First();
        exePopupWFOText.style.display = DisplayStyle.None;
    }
    private void exePopupOpenMouseLeave(MouseLeaveEvent evt) {
        evt.StopPropagation();
        VisualElement exePopupWFOText = rootView.Query<Label>("ExePopupWOText").First();
        exePopupWFOText.style.display = DisplayStyle.Flex;
    }
    private void exePopupCloseMouseEnter(MouseEnterEvent evt)
    {
        evt.StopPropagation();
        // Same hover behaviour for the close mask and its text label.
        VisualElement exePopupWCText = rootView.Query<Label>("ExePopupWCText").First();
        exePopupWCText.style.display = DisplayStyle.None;
    }
    private void exePopupCloseMouseLeave(MouseLeaveEvent evt) {
        evt.StopPropagation();
        VisualElement exePopupWCText = rootView.Query<Label>("ExePopupWCText").First();
        exePopupWCText.style.display = DisplayStyle.Flex;
    }
    /// <summary>
    /// 对视频启动暂停
    /// </summary>
    /// <param name="on"></param>
    private void noiseClick(ClickEvent evt, bool on=false) {
        // Null is allowed so code can switch the overlay without a click.
        if (evt != null) { 
            evt.StopPropagation();
        }
        Debug.LogError(on);
        // The objects are found again under Front_Canvas on every call. noiseV1Play and
        // noiseV2Play are reassigned each time, so the loop handlers below act on the players
        // found most recently.
        GameObject hiddenBg = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenParent").gameObject;
        GameObject hiddenVideo1 = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenVideo1").gameObject;
        noiseV1Play = hiddenVideo1.GetComponent<VideoPlayer>();

        GameObject hiddenVideo2 = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenVideo2").gameObject;
        noiseV2Play = hiddenVideo2.GetComponent<VideoPlayer>();

        VisualElement noiseIcon1 = rootView.Query<VisualElement>("NoiseWIcon1").First();
        VisualElement noiseIcon2 = rootView.Query<VisualElement>("NoiseWIcon2").First();
        if (on)
        {
            noiseIcon1.style.display = DisplayStyle.None;
            noiseIcon2.style.display = DisplayStyle.Flex;

            // Removed first, so two "on" clicks in a row attach each handler once.
            noiseV1Play.loopPointReached -= noiseV1PlayComplete;
            noiseV1Play.loopPointReached += noiseV1PlayComplete;
            noiseV2Play.loopPointReached -= noiseV2PlayComplete;
            noiseV2Play.loopPointReached += noiseV2PlayComplete;

            // Activating the hidden parent object is what shows the noise overlay.
            hiddenBg.SetActive(true);
        }
        else
        {
            noiseIcon1.style.display = DisplayStyle.Flex;
            noiseIcon2.style.display = DisplayStyle.None;

            // Unsubscribing means a player reaching its end no longer triggers a random jump once
            // the overlay is off.
            noiseV1Play.loopPointReached -= noiseV1PlayComplete;
            noiseV2Play.loopPointReached -= noiseV2PlayComplete;

            hiddenBg.SetActive(false);
        }
    }
   

    private void noiseV1PlayComplete(VideoPlayer video)
    {
        // Next(3, 33) returns 3 to 32 inclusive, so each time the first video reaches its loop
        // point it restarts somewhere between second 3 and second 32.
        int randomStartCount = new System.Random().Next(3, 33);
        noiseV1Play.time = randomStartCount;
    }
    private void noiseV2PlayComplete(VideoPlayer video)
    {
        // For the second video the range is 3 to 65 seconds.
        int randomStartCount = new System.Random().Next(3, 66);
        noiseV2Play.time = randomStartCount;
    }

    /// <summary>
    /// Reads studio_id and token from PlayerPrefs (empty strings if never saved), wraps them in a
    /// "user.mainRelation" message and sends it on the shared MainContainer websocket. It also asks
    /// for a comment-content refresh.
    /// </summary>
    public void bestHttpWebsocketRegister()
    {
        //微信授权信息
        string studio_id_str = PlayerPrefs.GetString("studio_id");
        string oauth_token_str = PlayerPrefs.GetString("token");

        WebsocketStruct register = new WebsocketStruct();
        register.cmd = "user.mainRelation";
        register.data = new WebsocketStructData();

        register.data.studio_id = studio_id_str;
        register.data.token = oauth_token_str;

        register.ext = new WebsocketStructExt();
        register.ext.title = "注册";

        MainContainer.Instance.BestHttpWs.send(register);
        commentContentRefreshSwitch = true;
    }

    /// <summary>
    /// Sends the registration first, then puts the comment status icons into their connecting
    /// state. It also clears the crawler error and keep-alive flags so the next socket events start
    /// from a known state.
    /// </summary>
    public void bestHttpConnectWebsocket()
    {
        
        bestHttpWebsocketRegister();
        rootView.Query<VisualElement>("LiveCommentSIDef").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentSISuccess").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentSIFaile").First().style.display = DisplayStyle.Flex;

        rootView.Query<VisualElement>("LiveCommentWSIDef").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("LiveCommentWSISuccess").First().style.display = DisplayStyle.Flex;
        rootView.Query<VisualElement>("LiveCommentWSIFaile").First().style.display = DisplayStyle.Flex;

        bool contentRefreshInit = true;
        crawlerException = false;
        crawlerExceptionCode = 0;

        // These flags stay false until the socket reports otherwise: "pc10002" sets
        // pcKeepLiveStatus and "startExe" sets websocketKeepliveStatus.
        pcKeepLiveStatus = false;
        websocketKeepliveStatus = false;

        // contentRefreshInit is a local set to true just above, so this block runs on every call.
        if (contentRefreshInit)
        {
            Debug.Log(string.Format("====== websocket contentRefresh: {0} ======", contentRefreshInit));
            contentRefreshInit = false;
        
            commentContentRefreshSwitch = true;
        }
    }
    /// <summary>
    /// websocket命令路由
    /// </summary>
    /// <param name="type"></param>
    public void bestHttpWebsocketUpdate(string type, string responseText = "")
    {
        // The studio id is read for each event and used only to drop "normalMessage" events that
        // belong to another studio.
        string studio_id_str = PlayerPrefs.GetString("studio_id");

        switch (type)
        {
            // 启动Exe
            case "startExe":
                // Acts only if the interactive branch of OnLivingSetingSave set exeStartupOnOff.
                // Only this case sets interactEnable to true.
                if (exeStartupOnOff)
                {
                    websocketKeepliveStatus = true;
                    exeStartupStatus = true;
                    interactEnable = true;
                }
                break;
            // 爬虫未连接
            case "pcNotConnected":
                if (interactEnable)
                {

                    // Nothing here resets the counter on other events. With
                    // websocketStatus11MaxCnt at 3, for example, the third counted report raises
                    // error 11 and sets the count back to 0, so three more reports are needed to
                    // raise it again.
                    websocketStatus11Cnt += 1;
                    if (websocketStatus11Cnt >= websocketStatus11MaxCnt)
                    {
                        websocketStatus11Cnt = 0;
                        crawlerException = true;
                        crawlerExceptionCode = 11;
                        pcKeepLiveStatus = false;
                        CommonUtil.LogError("====== 爬虫异常-未连接 user.ping status 11 ======");
                    }
                }
                break;
            // PK信息
            case "gameMessage":
                if (!string.IsNullOrEmpty(responseText))
                {
                    // The payload is parsed as a ResultWebSocketData envelope and its data is
                    // queued in wsPkList. An empty response queues nothing.
                    WsPKData pkData = JsonUtility.FromJson<ResultWebSocketData<WsPKData>>(responseText).data;
                    wsPkList.Enqueue(pkData);
                }
                break;
            // 爬虫异常-出错
            case "pc10001":
                // Error 10001 and recovery event 10002 are mirror images. Both also ask for a
                // comment-content refresh.
                crawlerException = true;
                crawlerExceptionCode = 10001;
                pcKeepLiveStatus = false;
                commentContentRefreshSwitch = true;
                CommonUtil.LogError("====== 爬虫异常-出错 user.ping code 10001 ======");
                break;
            // 爬虫异常-修复
            case "pc10002":
                crawlerException = false;
                crawlerExceptionCode = 0;
                pcKeepLiveStatus = true;
                commentContentRefreshSwitch = true;
                break;
            // 服务器已连接
            case "pcReplace":
                // The connection is confirmed, so the join-timeout state is cleared before
                // websocketExeSetupSuccess runs.
                websocketJoinTimeoutStatus = false;
                websocketJoinTime = 0;
                websocketExeSetupSuccess();
                break;
            // 普通评论
            case "normalMessage":
                // These returns leave the whole method, so comments that arrive while paused or
                // while the microphone records are dropped, not queued.
                if (livingPause) return;
                if (MicrophoneController.Instance.Recording)
                {
                    return;
                }
                InteractionData pcData = JsonUtility.FromJson<ResultWebSocketData<InteractionData>>(responseText).data;
                // Events for another studio are discarded before any scene or comment handling.
                if (studio_id_str != pcData.studio_id) return;
                // Interact type "30" carries a scene to play on demand: its page_id is always
                // added to ondemandSceneList. Only on the "realtimeLiving" page does it also set
                // RealtimeController's OndemandSceneId, mark ondemandPlaying and hide the realtime
                // mask.
                if (pcData.interact_type == "30")
                {
                    if(pageStatus== "realtimeLiving")
                    {
                        RealtimeController.Instance.OndemandSceneId = pcData.page_id;
                        ondemandPlaying = true;
                        rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.None;
                        ondemandSceneList.Add(new SceneData() { id = pcData.page_id});
                    }
                    else
                    {
                        if (this.PageStatus == "live2dDriver")
                        {
                            rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.None; //live2d换剧需要加快改变talk显示加快以免误解
                        }
                        ondemandSceneList.Add(new SceneData() { id = pcData.page_id});
                    }
                }
                // Every event that passes the checks above is added to the comment list, type "30"
                // included.
                CommentListController.Instance.AddComment(pcData);
                break;
            default:
                break;


        }
    }
}
