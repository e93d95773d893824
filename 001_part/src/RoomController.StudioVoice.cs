/*
 * Drives the live room's comment interaction and prepares the studio's voice and video files. A
 * per-frame update method keeps several timers. They retry the exe startup, refresh the comment
 * list, update the two groups of status indicators and detect a join timeout.
 * closeCommentInteraction and the timeout branch of websocketErrorHandle clear the same flags,
 * which stops that update work, and they hide the comment area. createBeforCheck asks the server
 * to create speech for a page, and when the voice already exists it calls initStudioVoice.
 * initStudioVoice fetches the voice rows, checks each one, maps its voice and video files to local
 * cache paths, sorts them into the live and on-demand playlists and only then starts the
 * downloads. When a request fails during a live, both methods can send an end notice over the
 * websocket and, in cloud live mode, mark the live closed with status "15".
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;
using System.IO;

public partial class RoomController : System.IDisposable
{
    /// <summary>
    /// Every timer here grows by Time.deltaTime, so the timings below hold only when this runs once
    /// per frame. Each timer advances only while its own flag is set, and
    /// commentContentRefreshSwitch gates everything except the exe startup retry.
    /// </summary>
    public void commentContentRefresUpdate()
    {
        // While exeStartupStatus stays set, exeStartup is retried about once per second. The timer
        // resets to 0 on each retry, so frame time beyond 1 s is dropped, not carried over.
        if(exeStartupStatus) {
            // The retry timer runs even while commentContentRefreshSwitch is off, because it sits
            // outside that block. Only exeStartupStatus stops it.
            exeStartupCommentContentTime += Time.deltaTime;
            if( exeStartupCommentContentTime > 1 ){
                UnityEngine.Debug.LogError($"====== exeStartupStatus: {exeStartupStatus} ======");
                exeStartupCommentContentTime = 0;
                exeStartup();
            }
        }

        // Everything in this block stops once closeCommentInteraction, or the timeout branch of
        // websocketErrorHandle, sets commentContentRefreshSwitch to false. The timers below then
        // keep their last values until the switch is turned on again.
        if( commentContentRefreshSwitch )
        {
            // 爬虫取正异常
            if(crawlerException) {
                // 评论区合流 1：直播开播，接收弹幕，与发言互动
                string  isInteract = CommentListController.Instance.isInteract;
                // isInteract is a string flag, so only the exact value "1" triggers the error
                // handling.
                if (isInteract == "1") {
                    // This method never clears crawlerException, so commentError is called again
                    // on every frame while the flag stays set and isInteract stays "1".
                    commentError();
                }
            }

            // These are applied every frame while pcKeepLiveStatus is set. closeCommentInteraction
            // and timeout handling clear the flag and restore the 440 px height.
            if(pcKeepLiveStatus) {
                // Every element looked up by name here must exist in rootView; First() returns
                // null otherwise and the style access throws.
                UQueryBuilder<VisualElement> livingClimbTipWrapquery = rootView.Query<VisualElement>("LivingClimbTipWrap");
                VisualElement livingClimbTipWrap = livingClimbTipWrapquery.First();
                livingClimbTipWrap.style.display = DisplayStyle.Flex;

                UQueryBuilder<VisualElement> livingCommentWrapquery = rootView.Query<VisualElement>("LivingCommentWrap");
                VisualElement livingCommentWrap = livingCommentWrapquery.First();
                // The 500 px height and the visible climb tip are written again every frame, so
                // anything else that changes them is overwritten on the next frame while
                // pcKeepLiveStatus holds.
                livingCommentWrap.style.height = new Length(500, LengthUnit.Pixel);
            }

            // 弹幕刷新
            commentContentRefreshTime += Time.deltaTime;
            // The comment list is refreshed about three times per second, while scrolling to the
            // bottom runs every frame.
            if( commentContentRefreshTime > 0.33f )
            {
                // Setting the timer back to 0, rather than subtracting 0.33, drops the overshoot.
                // At 50 fps each frame adds 0.02 s, the sum first passes 0.33 on the 17th frame at
                // 0.34 s, and so the refresh runs every 0.34 s, not every 0.33 s.
                commentContentRefreshTime = 0;
                CommentListController.Instance.commentContentRefresh();
            }
            // 弹幕自动滚动到底部
            CommentListController.Instance.livingCommentScrollBottom();

            // SI刷新
            UQueryBuilder<VisualElement> liveCommentSIDefQuery = rootView.Query<VisualElement>("LiveCommentSIDef");
            // There are two groups of three elements, the SI group and the WSI group, each with a
            // Def, a Success and a Faile element. They are looked up every frame, but they are
            // only changed inside the 5 s branch below, and each branch sets a whole group at
            // once.
            VisualElement liveCommentSIDef = liveCommentSIDefQuery.First();
            UQueryBuilder<VisualElement> liveCommentSISuccessQuery = rootView.Query<VisualElement>("LiveCommentSISuccess");
            VisualElement liveCommentSISuccess = liveCommentSISuccessQuery.First();
            UQueryBuilder<VisualElement> liveCommentSIFaileQuery = rootView.Query<VisualElement>("LiveCommentSIFaile");
            VisualElement liveCommentSIFaile = liveCommentSIFaileQuery.First();
            UQueryBuilder<VisualElement> liveCommentWSIDefQuery = rootView.Query<VisualElement>("LiveCommentWSIDef");
            VisualElement liveCommentWSIDef = liveCommentWSIDefQuery.First();
            UQueryBuilder<VisualElement> liveCommentWSISuccessQuery = rootView.Query<VisualElement>("LiveCommentWSISuccess");
            VisualElement liveCommentWSISuccess = liveCommentWSISuccessQuery.First();
            UQueryBuilder<VisualElement> liveCommentWSIFaileQuery = rootView.Query<VisualElement>("LiveCommentWSIFaile");
            VisualElement liveCommentWSIFaile = liveCommentWSIFaileQuery.First();
            // This 5 s timer, the 3 s error timer and the refresh timer count on their own, so
            // their firing points do not line up with one another.
            websocketKeepliveTime += Time.deltaTime;
            // The indicators are re-evaluated every 5 seconds, not every frame, so a status change
            // can take up to 5 s to show.
            if( websocketKeepliveTime > 5f )
            {
                websocketKeepliveTime = 0;

                // 错误次数达到上限
                if (MainContainer.Instance.KeepLiveErrCnt >= MainContainer.Instance.KeepLiveErrTryCnt) {
                    // When KeepLiveErrCnt reaches KeepLiveErrTryCnt, for example 3 errors with 3
                    // tries allowed, this branch takes the place of all the status checks below.
                    // It sets only the WSI group, so the SI group keeps whatever the last check
                    // showed.
                    websocketErrorHandle(2);
                    liveCommentWSIDef.style.display = DisplayStyle.Flex;
                    liveCommentWSISuccess.style.display = DisplayStyle.Flex;
                    liveCommentWSIFaile.style.display = DisplayStyle.None;
                } else {
                    // A true websocketKeepliveStatus sets the WSI group to Def and Faile shown
                    // with Success hidden. When the flag is false, the WSI group changes only if
                    // the else branch below runs.
                    if (websocketKeepliveStatus) {
                        liveCommentWSIDef.style.display = DisplayStyle.Flex;
                        liveCommentWSISuccess.style.display = DisplayStyle.None;
                        liveCommentWSIFaile.style.display = DisplayStyle.Flex;
                    }
                    // The SI group changes here only while PC live is off and interaction is on.
                    // In every other case the WSI group gets the same Def and Faile layout as the
                    // keep-alive check above.
                    if(!pcKeepLiveStatus && interactEnable) {
                        // 口播SI Def画面显示
                        liveCommentSIDef.style.display = DisplayStyle.None;
                        liveCommentSISuccess.style.display = DisplayStyle.Flex;
                        liveCommentSIFaile.style.display= DisplayStyle.Flex;
                    } else {
                        // With interaction disabled, the SI group is not touched at all in this
                        // branch. It keeps the display it had before.
                        if(interactEnable) {
                            // 口播直播中 Error 显示提示信息
                            liveCommentSIDef.style.display= DisplayStyle.Flex;
                            liveCommentSISuccess.style.display = DisplayStyle.None;
                            liveCommentSIFaile.style.display= DisplayStyle.Flex;
                        }

                        // 弹幕WSDef画面显示
                        liveCommentWSIDef.style.display = DisplayStyle.Flex;
                        liveCommentWSISuccess.style.display = DisplayStyle.None;
                        liveCommentWSIFaile.style.display = DisplayStyle.Flex;
                    }
                }
            }
            // 连接错误三秒监听
            websocketErrListTime += Time.deltaTime;
            // Every 3 s websocketErrorHandle runs with type 0. As with the other timers, the
            // overshoot past 3 s is dropped when the timer is reset.
            if (websocketErrListTime > 3f) {
                websocketErrListTime = 0;
                websocketErrorHandle(0);
            }

            // 链接超时
            if (websocketJoinTimeoutStatus) {
                websocketJoinTime += Time.deltaTime;
                
                // websocketJoinTime grows only while websocketJoinTimeoutStatus is set. With a
                // websocketJoinTimeout of 10, the type 1 branch fires on the first frame where the
                // total reaches 10 s. That branch clears the flag and resets the time, so it fires
                // once for each join attempt.
                if (websocketJoinTime >= websocketJoinTimeout) {
                    websocketErrorHandle(1);
                }
            }
        }
    }

    // 评论互动关闭
    public void closeCommentInteraction() {
        // 1. 停止rexec，停止bestWs监听
        exeStartupOnOff = false;
        // Clearing exeStartupStatus stops the once-per-second exeStartup retry in the update
        // method. Clearing commentContentRefreshSwitch stops every other timer there.
        exeStartupStatus = false;
        commentContentRefreshSwitch = false;
        // 2. 爬虫是否异常监听close
        crawlerException = false;
        crawlerExceptionCode = 0;
        // pc直播标识 初始状态
        pcKeepLiveStatus = false;
        // 3. 评论区隐藏
        UQueryBuilder<VisualElement> livingCommentWrapquery = rootView.Query<VisualElement>("LivingCommentWrap");
        VisualElement livingCommentWrap = livingCommentWrapquery.First();
        // Hiding the wrap while also setting its height means the next session starts from the 440
        // px layout, not from the 500 px PC-live layout.
        livingCommentWrap.style.display = DisplayStyle.None;
        // This restores the height from the 500 px used during PC live so the next session starts
        // at 440 px.
        livingCommentWrap.style.height = new Length(440, LengthUnit.Pixel);
        
        // 4. 欢迎语隐藏
        UQueryBuilder<VisualElement> livingWelcomeWrapquery = rootView.Query<VisualElement>("LivingWelcomeWrap");
        VisualElement livingWelcomeWrap = livingWelcomeWrapquery.First();
        livingWelcomeWrap.style.display = DisplayStyle.None;

        UQueryBuilder<ScrollView> livingCommentListquery = rootView.Query<ScrollView>("LivingCommentList");
        ScrollView livingCommentList = livingCommentListquery.First();
        livingCommentList.style.display = DisplayStyle.None;

        // 5. 评论区配置未开启隐藏
        UQueryBuilder<VisualElement> livingRNoOpenWrapquery = rootView.Query<VisualElement>("LiveingRNoOpenWrap");
        VisualElement livingRNoOpenWrap = livingRNoOpenWrapquery.First();
        // The stop-live handler calls this method and later shows LiveingRNoOpenWrap again as part
        // of its own reset, so on that path this hide does not last.
        livingRNoOpenWrap.style.display = DisplayStyle.None;

        // 6. 发送closeSpider给exe_startup
        SocketMessage closeSpider = SocketMessage.getCloseSpider();
        // The close message is sent only after every flag and style above has been reset, so a
        // throw from send still leaves the local state cleared.
        ConnectManager.Instance.send(closeSpider);
    }

    #region 互动流程
    /// <summary>
    /// Closes the comment settings popup through UIManager. Only while dialogueSwitch is false does
    /// it also show LiveingRNoOpenWrap.
    /// </summary>
    private void websocketExeSetupSuccess() {
        // websocket 服务开启中。。。
        UnityEngine.Debug.Log("====== websocketExeSetupSuccess ======");
        // UIManager关闭弹幕设置页面
        MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/CommentSetPopup", true);

        // websocket 服务开启后    开播提示显示
        if (!dialogueSwitch)
        {
            UQueryBuilder<VisualElement> livingRNoOpenWrapquery = rootView.Query<VisualElement>("LiveingRNoOpenWrap");
            // The null check lets this run before that element exists in the tree, for example
            // while another view is loaded.
            VisualElement livingRNoOpenWrap = livingRNoOpenWrapquery.First();
            // This is the only lookup here that tolerates a missing element.
            if (livingRNoOpenWrap != null)
            {
                livingRNoOpenWrap.style.display = DisplayStyle.Flex;
            }
        }
    }

    #endregion

    #region 互动流程
    // websocket错误处理
    private void websocketErrorHandle(int type = 0){
        // Only type 1 has handling here.
        switch(type) {
            // 超时处理
            case 1:
                // 超时停止
                websocketJoinTimeoutStatus = false;
                websocketJoinTime = 0;
                // 显示错误信息
                UQueryBuilder<Label> livingConnTimeOutquery = rootView.Query<Label>("LivingSPMError");
                Label livingConnTimeOut = livingConnTimeOutquery.First();
                // Both the text and the visibility are set, so the label shows the message even if
                // it was earlier hidden through visibility rather than through display.
                livingConnTimeOut.text = "直播间连接失败！请确认直播间地址，并重试！";
                livingConnTimeOut.style.visibility = Visibility.Visible;

                UQueryBuilder<Label> liveingSPMCancelquery = rootView.Query<Label>("LivingSPMOCancel");
                VisualElement liveingSPMCancel = liveingSPMCancelquery.First();
                // Cancel and Save come back in place of their disabled and loading forms, so the
                // user can retry.
                liveingSPMCancel.style.display = DisplayStyle.Flex;
                UQueryBuilder<Label> liveingSPMCancelDisablequery = rootView.Query<Label>("LivingSPMOCancelDisable");
                VisualElement liveingSPMCancelDisable = liveingSPMCancelDisablequery.First();
                liveingSPMCancelDisable.style.display = DisplayStyle.None;

                UQueryBuilder<Label> liveingSPMSavequery = rootView.Query<Label>("LivingSPMOSave");
                VisualElement liveingSPMSave = liveingSPMSavequery.First();
                liveingSPMSave.style.display = DisplayStyle.Flex;
                UQueryBuilder<VisualElement> livingSPMOSaveLoadingWrapquery = rootView.Query<VisualElement>("LivingSPMOSaveLoadingWrap");
                VisualElement livingSPMOSaveLoadingWrap = livingSPMOSaveLoadingWrapquery.First();
                livingSPMOSaveLoadingWrap.style.display = DisplayStyle.None;
                // 2. 爬虫是否异常监听close
                exeStartupOnOff = false;
                // From here the branch repeats closeCommentInteraction's flag and layout reset,
                // but it does not send the closeSpider message. A change to one of these two
                // places needs the same change in the other to keep them in step.
                exeStartupStatus = false;
                commentContentRefreshSwitch = false;
                crawlerException = false;
                crawlerExceptionCode = 0;
                // pc直播标识 初始状态
                pcKeepLiveStatus = false;
                // 3. 评论区隐藏
                UQueryBuilder<VisualElement> livingCommentWrapquery = rootView.Query<VisualElement>("LivingCommentWrap");
                VisualElement livingCommentWrap = livingCommentWrapquery.First();
                livingCommentWrap.style.display = DisplayStyle.None;
                livingCommentWrap.style.height = new Length(440, LengthUnit.Pixel);
        
                // 4. 欢迎语隐藏
                UQueryBuilder<ScrollView> livingCommentListquery = rootView.Query<ScrollView>("LivingCommentList");
                ScrollView livingCommentList = livingCommentListquery.First();
                livingCommentList.style.display = DisplayStyle.None;
                UQueryBuilder<VisualElement> livingWelcomeWrapquery = rootView.Query<VisualElement>("LivingWelcomeWrap");
                VisualElement livingWelcomeWrap = livingWelcomeWrapquery.First();
                livingWelcomeWrap.style.display = DisplayStyle.None;

                // 5. 评论区配置未开启隐藏
                UQueryBuilder<VisualElement> livingRNoOpenWrapquery = rootView.Query<VisualElement>("LiveingRNoOpenWrap");
                VisualElement livingRNoOpenWrap = livingRNoOpenWrapquery.First();
                livingRNoOpenWrap.style.display = DisplayStyle.None;
                break;
        }
    }

    /// <summary>
    /// This sets the initial state to "hidden". The mask's tooltip holds the visibility state read
    /// by the click handler, so the icon, text and tooltip must change together.
    /// </summary>
    private void aiManSwitch() {
        // 形象可见切换按钮
        UQueryBuilder<VisualElement> aiManSwitchIconUQueryBuilder = rootView.Query<VisualElement>("AiManSwitchWIcon");
        // The icon, the label and the mask tooltip are set here as one starting state, and the
        // click handler below expects exactly this pairing.
        VisualElement aiManSwitchIcon = aiManSwitchIconUQueryBuilder.First();
        // 设为不可见图片
        Texture2D aiIcon = Resources.Load<Texture2D>("UI/Icons/livebroadcast/ic-hide@3x");
        aiManSwitchIcon.style.backgroundImage = new StyleBackground(aiIcon);

        UQueryBuilder<VisualElement> aiManSwitchWrapquery = rootView.Query<VisualElement>("AiManSwitchWrap");
        Label aiManSwitchText = aiManSwitchWrapquery.Children<Label>("AiManSwitchWText").First();
        aiManSwitchText.text = "设为不可见";

        UQueryBuilder<VisualElement> aiManSwitchWMaskquery = rootView.Query<VisualElement>("AiManSwitchWMask");
        VisualElement aiManSwitchWMask = aiManSwitchWMaskquery.First();
        aiManSwitchWMask.tooltip = "hidden";
        aiManSwitchWMask.RegisterCallback<ClickEvent>(aiManSwitchClickHandle);

    }

    /// <summary>
    /// This flips between "visible" and "hidden" using the clicked element's tooltip. Any other
    /// tooltip value leaves everything unchanged.
    /// </summary>
    private void aiManSwitchClickHandle(ClickEvent evt) {
        // ClickEvent
        VisualElement target = evt.target as VisualElement;
        // The tooltip is read from the element that received the click. A click that lands on a
        // child without that tooltip matches neither branch below, so nothing changes.
        string tooltip = target.tooltip;
        UQueryBuilder<VisualElement> aiManSwitchWrapquery = rootView.Query<VisualElement>("AiManSwitchWrap");
        Label aiManSwitchText = aiManSwitchWrapquery.Children<Label>("AiManSwitchWText").First();
        UQueryBuilder<VisualElement> aiManSwitchIconUQueryBuilder = rootView.Query<VisualElement>("AiManSwitchWIcon");
        VisualElement aiManSwitchIcon = aiManSwitchIconUQueryBuilder.First();

        // 可见/不可见 状态切换
        UnityEngine.Debug.Log($"====== tooltip: {tooltip} ======");
        // Both branches keep the pairing used by aiManSwitch: tooltip "hidden" always goes with
        // the hide icon and the 设为不可见 label, and "visible" with the visible icon and 设为可见. Only
        // the label, the icon and the tooltip change here.
        if(tooltip == "visible") {
            aiManSwitchText.text = "设为不可见";
            target.tooltip = "hidden";
            // 设为不可见图片
            Texture2D aiIcon = Resources.Load<Texture2D>("UI/Icons/livebroadcast/ic-hide@3x");
            aiManSwitchIcon.style.backgroundImage = new StyleBackground(aiIcon);
        } else if (tooltip == "hidden") {
            aiManSwitchText.text = "设为可见";
            target.tooltip = "visible";
            // 设为可见图片
            Texture2D aiIcon2 = Resources.Load<Texture2D>("UI/Icons/livebroadcast/ic-visible@3x");
            aiManSwitchIcon.style.backgroundImage = new StyleBackground(aiIcon2);
        }
    }
    #endregion

    public void Dispose()
    {
        // Only the top bar is released here. The other widgets, lists and controllers this class
        // uses are left as they are.
        topBar.Dispose();       
    }

    /// <summary>
    /// This asks the server to create speech for a page. studio_status "2" means the voice already
    /// exists and is reloaded, and index &gt; 0 is the position in the synthesis queue.
    /// </summary>
    private void createBeforCheck(string pageId = "", bool previewFlag = false)
    {
        // Takes the last two settings from PlayerPrefs at call time, so a change to studio_id or
        // the takeover flags is seen on the next call without any reset.
        UnityEngine.Debug.Log($"widget: createBeforCheck pageId: {pageId} previewFlag:{previewFlag}");
        // 状态取得
        string studioId = PlayerPrefs.GetString("studio_id");
        // 是否为接管状态
        int apiTakeover = PlayerPrefs.GetInt("api_takeover");
        int takeoverStream = PlayerPrefs.GetInt("takeover_stream");
        // stream is "1" only when realtime is supported, unless the takeover rule below forces it.
        // For example, with SupportRealtime false, api_takeover 1 and takeover_stream 0, stream
        // stays "0".
        string haveRtmp = LiveController.Instance.SupportRealtime ? "1" : "0";
        // When both takeover flags are 1, stream is forced to "1" even without realtime support.
        if (apiTakeover == 1 && takeoverStream == 1){
            haveRtmp = "1";
        }

        // Every field goes as a string in a simple form. page_id may be the empty default, which
        // is sent as an empty value, not left out.
        Dictionary<string, string> sendForm = new Dictionary<string, string>()
        {
            {"page_id" , pageId},
            {"studio_id" , studioId},
            {"stream" , haveRtmp}
        };

        // The preview key is sent only when previewFlag is true; otherwise it is absent, not "0".
        if (previewFlag)
        {
            sendForm.Add("preview", "1");
        }

        // The token is read from PlayerPrefs when the request is built and goes in a Token header,
        // not in the form.
        RequestHelper options = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/voice/createVoice",
            Headers = new Dictionary<string, string>
            {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = sendForm
        };

        // Then runs only for replies the client accepts. A failed request skips it and goes to the
        // Catch handler registered below on the same promise.
        var promise = RestClient.Post(options).Then(response => {
            CommonUtil.LogInfo("createBeforeCheck:" + response.Text, null);            
            
            // JsonUtility leaves any missing field at its default. A reply with no index therefore
            // has index 0 and shows the generating text, not the queue text.
            ResultData<VoiceData> resultData = JsonUtility.FromJson<ResultData<VoiceData>>(response.Text);
            if (resultData.code == 0)
            {
                // 页面已经生成过语音
                if(resultData.data.studio_status == "2")
                {
                    // 重新初始化并缓存语音列表
                    voiceFinished = 0;
                    // 重新获取页面的跟读音频 mp3文件
                    SubtitleController.Instance.getSubtitleList(pageId);
                    // voiceFinished was just set to 0, so initStudioVoice takes its download path
                    // here, not the shortcut used when the voice has already finished.
                    initStudioVoice(pageId);
                }

                // 返回index为队列中位数
                if (resultData.data.index > 0)
                {
                    CommonUtil.LogInfo($"UpdateQueueStatus audio:{resultData.data.index}", null);
                    // The queue position is put into the localized text. For example, index 3 says
                    // that three people are still ahead.
                    Singleton<EventManager>.Instance.Send("UIBaseEvent", UIBaseEventType.LoadingTextUpdate, string.Format(UILocalization.GetLocalText("声音合成排队中，前方还剩{0}人"),resultData.data.index));
                }
                else
                {
                    Singleton<EventManager>.Instance.Send("UIBaseEvent", UIBaseEventType.LoadingTextUpdate, "音频生成中...");
                }

                // This runs for every code-0 reply, including the studio_status "2" path that has
                // already called initStudioVoice.
                ViewSwitch("voiceCheck");                               
            }
            else if(resultData.code == 301 || resultData.code == 302)
            {
                // Codes 301 and 302 return to the main view and close the loading overlay without
                // any dialog. MemberController.durationProc then handles what follows.
                ViewSwitch("main");
                Loading.Close();
                MemberController.Instance.durationProc();
            }
            else
            {
                ViewSwitch("main");
                Toast.ShowDialog(
                    text1: "提示",
                    text2: resultData.message,
                    doubleButton: false);
                Loading.Close();
            }
        });

        // On a failed request during a live session, the end notice is sent over the websocket
        // first. In cloud live mode the room is then marked closed with status "15" and no dialog
        // is shown.
        promise.Catch(err => {
            
            CommonUtil.LogError(err.ToString());
            // Only a stored living value of 1 counts as live. With 0 or no value, neither the end
            // notice nor the cloud status is sent, and the network dialog is shown.
            int RoomLivingSta = UnityEngine.PlayerPrefs.GetInt("living");
            
            if (MainContainer.Instance.BestHttpWs.getWebSocket() && RoomLivingSta == 1)
            {
                WebsocketStruct wsstruct = new WebsocketStruct();
                wsstruct.cmd = "studio.callbackNotice";
                WebsocketStructData wsStructData = new WebsocketStructData();
                wsStructData.studio_id = UnityEngine.PlayerPrefs.GetString("studio_id");
                wsStructData.action = "end";
                wsStructData.token = UnityEngine.PlayerPrefs.GetString("token");
                wsStructData.status = "1";
                wsstruct.data = wsStructData;
                MainContainer.Instance.BestHttpWs.send(wsstruct);
            }

            // 云服务器模式
            if (CommonUtil.CloudServerLive && RoomLivingSta == 1)
            {
                // cloud set living close
                CloudSrv.livingOpenStatus(UnityEngine.PlayerPrefs.GetString("studio_id"), "15", (Proyecto26.ResponseHelper res) => {
                    CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text, null);
                    
                    // On the cloud live path the view changes only after the status call replies,
                    // and this path does not call Loading.Close or show the dialog.
                    MainContainer.Instance.viewSwitch("cloudserverlive", "");

                    return ;
                });
            }
            else
            {
                Toast.ShowDialog(
                    text1: "网络异常",
                    text2: "网络连接失败，请检查网络设置",
                    doubleButton: false);
                Loading.Close();
            }
        });
    }

    /// <summary>
    /// Fetches the studio's voice rows for a page and turns them into download jobs and playlists.
    /// The rows must all be ready before any file starts downloading.
    /// </summary>
    public void initStudioVoice(string pageId = "")
    {
        UnityEngine.Debug.Log("widget: initStudioVoice");
        // 如果已经下载语音 直接进入 页面配音已经完成
        if( voiceFinished == 2 ){
            // voiceFinished is also set to 2 after an empty reply below. A later call then comes
            // straight here and makes no request, which is why createBeforCheck sets it to 0
            // before calling.
            ViewSwitch("voiceDownload");
            // 重新计算全体语音数量
            voiceCount = 0;
        }
        else
        {         
            // 初始化缓存进度数数据
            downloaderWidget = new DownloaderWidget();

            // 获取studio_id
            string studio_id = PlayerPrefs.GetString("studio_id");
            try
            {
                // 重新初始化并缓存语音列表
                voiceList.Clear();
                // These lists are cleared before the request is sent, so a failed or aborted build
                // leaves them empty rather than holding the previous data. studioVoicePathList is
                // cleared only once a non-empty reply arrives.
                liveVoiceList.Clear();

                allVoiceList.Clear();
                onDemandAllVoiceList.Clear();
                studioOnDemandVoiceList.Clear();
                livingAllVoiceList.Clear();

                
                StudioSrv.studioVoiceList(studio_id, pageId, (Proyecto26.ResponseHelper response) => 
                {

                    // http response
                    ResultData<VoiceData[]> resultData = JsonUtility.FromJson<ResultData<VoiceData[]>>(response.Text);
                    CommonUtil.LogInfo("initStudioVoice: " + response.Text, null);

                    if (resultData.code == 0)
                    {
                        // A code 0 reply with no rows is treated as a failed synthesis, not as a
                        // success with nothing to play.
                        if(resultData.data == null || resultData.data.Length == 0) {
                            voiceFinished = 2;
                            voiceCount = 0;
                            Toast.ShowDialog(
                                text1: "错误",
                                text2: "语音生成失败,请检查文本和发音人语言是否一致",
                                doubleButton: false);
                            Loading.Close();
                            ViewSwitch("main");
                            return;
                        }

                        // The path playlist is rebuilt from key 0 here, because the index counter
                        // below also starts at 0 and the keys must not clash with old entries.
                        studioVoicePathList.Clear();
                        // 获取语音数据
                        VoiceData[] voices = resultData.data;

                        // 获取数据的音频
                        voiceCount = voices.Length;
                        voiceFinished = 1;
                        CommonUtil.LogInfo("Living voiceCount:" + voiceCount.ToString(), null);

                        // matLocalpathList is rebuilt from scratch on every successful reply.
                        // ondemandInsert later takes its last entries as the presenter videos to
                        // return to after an on-demand scene.
                        matLocalpathList = "";

                        // 本地下载链接设定开始 --- start
                        // 初始化映射数据
                        downloaderWidget.Init();
                        // 1,音频下载映射
                        // 2,视频化身下载映射
                        // 本地下载链接设定开始 --- end

                        UnitData aihumanUnit = null;
                        // An empty AihumanId means no presenter unit is looked up, and the
                        // page_type filter in the loop is skipped.
                        if (SceneListController.Instance.AihumanId != "") {
                            // 扮演者具体信息
                            aihumanUnit = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                        }
                        // aihumanUnit stays null when no presenter id is set, and the filter below
                        // then lets every page through.
                        UnityEngine.Debug.Log("Living aihumanUnit:" + JsonUtility.ToJson(aihumanUnit));

                        int index = 0;
                        liveVoiceList = new Dictionary<string, List<VoiceData>>();
                        foreach(VoiceData t in voices)
                        {
                            CommonUtil.LogInfo("====== initStudioVoice row: " + JsonUtility.ToJson(t) + " ======", null);
                            SceneData sceneData = SceneListController.Instance.GetScene(t.page_id);
                            UnityEngine.Debug.Log("Living sceneData:" + JsonUtility.ToJson(sceneData));
                            // When the presenter's mat_type is "0" or empty, only pages whose
                            // scene page_type is "0" are kept. With no presenter set, every page
                            // is kept. GetScene must return a scene here or the access throws.
                            if (aihumanUnit != null) {
                                // 扮演者形象类型为0或未设定时，只处理类型为0的页面
                                if (aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
                                {
                                    UnityEngine.Debug.Log("Living aihumanUnit3:" + JsonUtility.ToJson(aihumanUnit));
                                    // For a presenter with an empty or "0" mat_type, a row whose
                                    // scene has page_type "1" is skipped before any list, download
                                    // or playlist entry is made for it.
                                    if (sceneData.page_type != "0")
                                    {
                                        continue;
                                    }
                                }
                            }
                            UnityEngine.Debug.Log("Living aihumanUnit2:" + JsonUtility.ToJson(aihumanUnit));
                            // The page key is added before the row is validated, so an aborted run
                            // can leave an empty list for that page.
                            if (!voiceList.ContainsKey(t.page_id))
                            {
                                voiceList.Add(t.page_id, new List<VoiceData>());
                            }

                            UnityEngine.Debug.Log("t.voice_status:" + t.voice_status);
                            // Any row that is failed, still generating or has a non-positive
                            // duration aborts the whole build. StartDownload runs only after the
                            // loop, so an abort leaves nothing downloading, and voiceFinished
                            // stays 1.
                            if (t.voice_status == "-1")
                            {
                                UnityEngine.Debug.LogError("语音状态不正确");
                                Loading.Close();
                                Toast.ShowDialog(
                                text1: "以下语音内容生成失败，请重新生成",
                                text2: t.content,
                                doubleButton: false);
                                ViewSwitch("main");
                                return;
                            }
                            else if (t.voice_status != "2") {
                                UnityEngine.Debug.LogError("语音状态不正确");
                                Loading.Close();
                                Toast.ShowDialog(
                                text1: "以下语音内容生成中，请稍后再试",
                                text2: t.content,
                                doubleButton: false);
                                ViewSwitch("main");
                                return;
                            }

                            // Equal times fail as well. A row with start_time 5 and end_time 5
                            // stops the whole build in the same way as one with end_time 4.
                            if (t.end_time <= t.start_time) {
                                UnityEngine.Debug.LogError("语音状态不正确");
                                Loading.Close();
                                Toast.ShowDialog(
                                text1: "脚本时长与视频时长不符，请调整后重新生成",
                                text2: t.content,
                                doubleButton: false);
                                ViewSwitch("main");
                                return;
                            }

                            // A row is added to voiceList only after all three checks pass, so an
                            // aborted run leaves the earlier rows in place and this row out.
                            voiceList[t.page_id].Add(t);

                            // 本地下载link 单项下载设定
                            string localpath = "";
                            string size = "0";

                            // 音频下载link映射
                            string filename = Path.GetFileName(t.voice);
                            // The cache layout is
                            // persistentDataPath/voicecache/{studio_id}/{page_id}/{file name}. For
                            // example, voice "a/b/x.mp3" for studio 7 and page p1 lands in
                            // .../voicecache/7/p1/x.mp3.
                            localpath = Application.persistentDataPath + "/voicecache/" + studio_id + "/" + t.page_id + "/" + filename;
                            size = t.voice_size;
                            // ulong.Parse throws unless voice_size holds only decimal digits; an
                            // empty or null size fails here inside the callback.
                            downloaderWidget.SetDownload(t.page_id, t.voice, localpath, ulong.Parse(size));
                            // store_path is set on the row object itself, so the same object in
                            // allVoiceList, liveVoiceList and the other lists carries the local
                            // voice path.
                            t.store_path = localpath;

                            // aihuman视频下载link映射
                            if (t.video != null && t.video != "")
                            {
                                string videoFilename = Path.GetFileName(t.video);
                                localpath = Application.persistentDataPath + "/videocache/" + studio_id + "/" + t.page_id + "/" + videoFilename;

                                if (matLocalpathList == "")
                                {
                                    matLocalpathList = "file:///" + localpath;
                                }
                                else
                                {
                                    matLocalpathList = matLocalpathList + ",file:///" + localpath;
                                }

                                size = t.video_size;
                                // video_size is parsed with ulong.Parse just like voice_size, so a
                                // row with a video needs a digits-only size for both files or the
                                // callback throws here.
                                downloaderWidget.SetDownload(t.page_id, t.video, localpath, ulong.Parse(size));
                                t.video_path = localpath;
                                // The playlists below take the voice's file again.
                                localpath = t.store_path;
                            }

                            // Live rows (page_type "0") go to allVoiceList, the per-page
                            // liveVoiceList and livingAllVoiceList. On-demand rows ("1") go to
                            // onDemandAllVoiceList and allVoiceList. Any other page_type is left
                            // out of all of them.
                            if( t.page_type == "0") {
                                allVoiceList.Add(t);
                                // 储存直播语音
                                if (!liveVoiceList.ContainsKey(t.page_id)) {
                                    liveVoiceList.Add(t.page_id, new List<VoiceData>());
                                }
                                // A page's live rows keep the server's row order inside
                                // liveVoiceList. That order is also the order in which they are
                                // added to livingAllVoiceList.
                                liveVoiceList[t.page_id].Add(t);
                                livingAllVoiceList.Add(t);
                            } else if( t.page_type == "1") {
                                // 储存点播语音
                                onDemandAllVoiceList.Add(t);
                                allVoiceList.Add(t);
                            }

                            // 录音生成播放dic
                            if(t.voice_type == "2" && t.page_type == "0") {
                                // 实时录制语音
                                if(index == 0){
                                    // Keys run 0, 1, 2 with no gaps because index advances only
                                    // when an entry is added. It counts playlist entries, not
                                    // rows.
                                    studioVoicePathList.Add(index ++, new VoicePathListData{ pageId = t.page_id, voicePath = localpath});
                                } else {
                                    // A recorded live row is appended only when its path differs
                                    // from the previous entry, so consecutive rows sharing one
                                    // recording collapse. For example, three rows on one file
                                    // followed by a row on another give keys 0 and 1, not 0 to 3.
                                    if(studioVoicePathList[index - 1].voicePath != localpath) {
                                        string pageIdTmp = studioVoicePathList[index - 1].pageId;
                                        studioVoicePathList.Add(index ++, new VoicePathListData{ pageId = t.page_id, voicePath = localpath});
                                    }
                                }
                            } else if(t.voice_type == "2" && t.page_type == "1") {
                                // 实时录制语音 (点播语音)
                                string pageId = t.page_id;
                                if (!studioOnDemandVoiceList.ContainsKey(pageId)) {
                                    studioOnDemandVoiceList.Add(pageId, new List<VoicePathListData>());
                                }

                                // On-demand recordings are grouped per page with no check for
                                // repeats. Two rows on the same file give two entries, unlike the
                                // live playlist, which merges consecutive rows on one file.
                                studioOnDemandVoiceList[pageId].Add(new VoicePathListData{ pageId = pageId, voicePath = localpath});
                            }  else if( t.page_type == "1") {
                                // 合成语音 (点播语音)
                                string pageId = t.page_id;
                                if (!studioOnDemandVoiceList.ContainsKey(pageId)) {
                                    studioOnDemandVoiceList.Add(pageId, new List<VoicePathListData>());
                                }
                                // Synthesized on-demand entries also carry the row's content,
                                // which the recorded on-demand entries above do not.
                                studioOnDemandVoiceList[pageId].Add(new VoicePathListData{ pageId = pageId, voicePath = localpath, content = t.content});
                            } else if(t.page_type == "0") {
                                // Synthesized live rows are always appended under the next key.
                                // Both branches add the same entry, and the index > 0 branch only
                                // logs the previous entry first.
                                if (index > 0)
                                {
                                    CommonUtil.LogInfo($"====== studioVoicePathList - tVI: {index - 1} - pageId: {studioVoicePathList[index-1].pageId} - t.page_id: {t.page_id} ======", null);
                                    studioVoicePathList.Add(index++, new VoicePathListData{ pageId = t.page_id, voicePath = localpath});
                                }
                                else
                                {
                                    studioVoicePathList.Add(index++, new VoicePathListData{ pageId = t.page_id, voicePath = localpath});
                                }
                            }
                        }
                        CommonUtil.LogInfo("InitStudioVoice loop stop", null);

                        CommonUtil.LogInfo("InitStudioVoice download start", null);
                        // Downloads start only after every row has passed validation and been
                        // mapped.
                        downloaderWidget.StartDownload();
                        // The view switches to voiceDownload right after the downloads start,
                        // without waiting for them to finish.
                        ViewSwitch("voiceDownload");
                        return;
                    }
                    else
                    {
                        // For a non-zero code, cloud render mode comes before everything else. It
                        // switches the view and returns before any end notice or dialog.
                        int RoomLivingSta = UnityEngine.PlayerPrefs.GetInt("living");
                        UnityEngine.Debug.LogError("wavlip initStudioVoice" + response.Text);
                        // 云服务器模式
                        if (CommonUtil.CloudServer)
                        {
                            MainContainer.Instance.viewSwitch("cloudrender", "");

                            return;
                        }
                        // The end notice is sent whenever the websocket is open and the room is
                        // live. After that, cloud live mode returns without the dialog, and any
                        // other mode shows the dialog.
                        if (MainContainer.Instance.BestHttpWs.getWebSocket() && RoomLivingSta == 1)
                        {
                            WebsocketStruct wsstruct = new WebsocketStruct();
                            wsstruct.cmd = "studio.callbackNotice";
                            WebsocketStructData wsStructData = new WebsocketStructData();
                            wsStructData.studio_id = UnityEngine.PlayerPrefs.GetString("studio_id");
                            wsStructData.action = "end";
                            wsStructData.token = UnityEngine.PlayerPrefs.GetString("token");
                            wsStructData.status = "1";
                            wsstruct.data = wsStructData;
                            MainContainer.Instance.BestHttpWs.send(wsstruct);

                        }

                        // 云服务器模式
                        if (CommonUtil.CloudServerLive && RoomLivingSta == 1)
                        {
                            // cloud set living close
                            CloudSrv.livingOpenStatus(UnityEngine.PlayerPrefs.GetString("studio_id"), "15", (Proyecto26.ResponseHelper res) => {
                                CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text, null);
                                
                                MainContainer.Instance.viewSwitch("cloudserverlive", "");

                                return ;
                            });

                            // This return keeps the network dialog from showing in cloud live
                            // mode. The view changes once the status call replies.
                            return;
                        }

                        // Confirming the dialog returns to the live detail view.
                        Toast.ShowDialog(
                            text1: "网络错误",
                            text2: "网络连接异常，需重新进入直播间",
                            doubleButton: false,
                            yesCallback: () =>
                                { MainContainer.Instance.viewSwitch("liveDetail", ""); });
                        return;
                    }
                });
            }
            catch (Exception e)
            {
                // Unlike the response branch, this shows the dialog first and then still sends the
                // end notice and the cloud status update.
                UnityEngine.Debug.LogError( e );
                // 云服务器模式
                if (CommonUtil.CloudServer)
                {
                    MainContainer.Instance.viewSwitch("cloudrender", "");

                    return;
                }

                // On this path the dialog is shown before the end notice and the cloud status are
                // sent, so both can be shown and sent together.
                Toast.ShowDialog(
                    text1: "网络错误",
                    text2: "网络连接异常，需重新进入直播间",
                    doubleButton: false,
                    yesCallback: () =>
                        { MainContainer.Instance.viewSwitch("liveDetail", ""); });
                
                int RoomLivingSta = UnityEngine.PlayerPrefs.GetInt("living");
                
                if (MainContainer.Instance.BestHttpWs.getWebSocket() && RoomLivingSta == 1)
                {
                    WebsocketStruct wsstruct = new WebsocketStruct();
                    wsstruct.cmd = "studio.callbackNotice";
                    WebsocketStructData wsStructData = new WebsocketStructData();
                    wsStructData.studio_id = UnityEngine.PlayerPrefs.GetString("studio_id");
                    wsStructData.action = "end";
                    wsStructData.token = UnityEngine.PlayerPrefs.GetString("token");
                    wsStructData.status = "1";
                    wsstruct.data = wsStructData;
                    MainContainer.Instance.BestHttpWs.send(wsstruct);
                }
               
                // 云服务器模式
                if (CommonUtil.CloudServerLive && RoomLivingSta == 1)
                {
                    // cloud set living close
                    CloudSrv.livingOpenStatus(UnityEngine.PlayerPrefs.GetString("studio_id"), "15", (Proyecto26.ResponseHelper res) => {
                        CommonUtil.LogInfo("CloudServerLive.livingOpenStatus: " + res.Text, null);

                        // Unlike the other cloud live paths, this callback only logs and does not
                        // switch to the cloudserverlive view.
                        return ;
                    });
                }
            }
        }
    }
}
