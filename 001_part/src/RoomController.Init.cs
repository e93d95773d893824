/*
 * Sets up the studio screen by resetting per-session fields, creating two OBS websocket clients,
 * preparing the top bar and downloader, and registering UI Toolkit callbacks on named elements of
 * the given root view. Most of the work runs in the asynchronous studioInfo callback, which parses
 * the response into RoomData, writes studio settings to PlayerPrefs, picks the video or live
 * layout from studio_type, initializes other singleton controllers, and switches the view based on
 * status. Registrations placed after the request call run at once, without waiting for that
 * response.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using OBSWebsocketDotNet;

/**
 * 演播室
 */
public partial class RoomController : IDisposable
{
  /// <summary>
  /// Every element is looked up by name with Query().First(), which returns null when nothing
  /// matches, so mainView must contain each named element or the following member access throws
  /// NullReferenceException.
  /// </summary>
  public void Init(VisualElement mainView)
  {
    CommonUtil.LogInfo("RoomController Init");
    // Vertical and horizontal OBS clients are separate instances, each with its own Connected
    // handler; this method only creates and subscribes them and starts no connection.
    obsVertical = new OBSWebsocket();
    obsVertical.Connected += onObsConnectVertical;
    obsHorizon = new OBSWebsocket();
    obsHorizon.Connected += onObsConnectHorizon;

    // These fields are reset on every Init so state from a previously opened studio is not carried
    // over; roomInfo stays null until the studioInfo response arrives.
    pageStatus = "main";
    rootView = mainView;

    sceneListInit = false;

    isInit = false;
    cloudFailReported = false;

    // PlayerPrefs.GetInt returns 0 for a missing key, so the override applies only when
    // takeover_studio is positive and api_takeover is exactly 1; for example 37 and 1 make
    // studio_id "37", while 37 and 0 keep the stored id.
    int takeoverStudio = PlayerPrefs.GetInt("takeover_studio");
    int apiTakeover = PlayerPrefs.GetInt("api_takeover");
    if (takeoverStudio > 0 && apiTakeover == 1)
    {
      PlayerPrefs.SetString("studio_id", takeoverStudio.ToString());
    }
    string studio_id = PlayerPrefs.GetString("studio_id");
    // The resolved id is mirrored to studio_id2 before the request, so both keys hold the same
    // value from here on.
    PlayerPrefs.SetString("studio_id2", studio_id);

    roomInfo = null;

    sceneType = 1;

    livingPause = false;

    // The top bar is built once and reused across Init calls; its title, screen mode and buttons
    // are set again inside the response callback.
    if (topBar == null)
    {
      topBar = new RoomTopBarWidget(true, "", true, 1);  //「自动跳转至数字人生成」直播 - 4  视频 - 1
    }

    // Any previous downloader is disposed before a new one replaces it; the new one is only
    // initialized inside the Loading callback when _openRoom is true.
    if (downloaderWidget != null)
    {
      downloaderWidget.Dispose();
    }
    downloaderWidget = new DownloaderWidget();

    MainContainer.Instance.auth();//获取虚拟人静态资源

    // 处理脚本输入框的下拉切换按钮 start
    VisualElement dropdownMaskEle = rootView.Query<VisualElement>("LiveScriptDropdownWrapMask").First();
    // The dropdown and the video styling classes start disabled as a neutral default; the response
    // callback turns on the ones that match the studio type.
    dropdownMaskEle.style.display = DisplayStyle.None;
    VisualElement dropdownEle = rootView.Query<VisualElement>("LiveScriptDropdownWrap").First();
    dropdownEle.style.display = DisplayStyle.None;

    TextField scriptContentEle = rootView.Query<TextField>("BroadcastDWMRSContent").First();
    scriptContentEle.EnableInClassList("script-content-video", false);
    VisualElement scriptContentMaskEle = rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First();
    scriptContentMaskEle.EnableInClassList("script-content-video-mask", false);
    
    // 处理脚本输入框的下拉切换按钮 end

    // 读取演播室本地配置(动态写入)
    PlayerPrefs.SetString("studio_interact_group_id", "1");
    // Both group keys start at "1" and are overwritten with the server's interact_group_id once
    // the response arrives.
    PlayerPrefs.SetString("studio_interact_group_id_tmp", "1");
    dialogueSwitch = false;

    // The canvas is cleared before the top bar's root is attached to BroadcastDWTop.
    UICanvasManagerInit.Instance.ClearAll();
    rootView.Query<VisualElement>("BroadcastDWTop").First().contentContainer.Add(topBar.RootView);

    // 获取演播室信息
    StudioSrv.studioInfo(studio_id, resposne =>
    {
      Debug.Log("RoomInfo:" + resposne.Text);
      ResultData<RoomData> resultdata = JsonUtility.FromJson<ResultData<RoomData>>(resposne.Text);
      roomInfo = resultdata.data;

      // 在本地会话中记录演播室标题
      string studioName = resultdata.data.name;

      //根据演播室类型不同，设置topbar按钮
      int studioType = resultdata.data.studio_type;
      string studioStatus = resultdata.data.status;
      PlayerPrefs.SetString("studio_status", studioStatus);
      PlayerPrefs.SetInt("studio_type", studioType);         
      PlayerPrefs.SetString("studio_interact_group_id", resultdata.data.interact_group_id);
      PlayerPrefs.SetString("studio_interact_group_id_tmp", resultdata.data.interact_group_id);

      //页面项展示初始化
      //主虚拟人展示
      AihumanListController.Instance.Init(mainView);
      // The shared status dictionary is updated in place when the id already exists, because
      // calling Add with a duplicate key would throw on a repeated Init of the same studio.
      if (StudioSrv.studioStatus.ContainsKey(studio_id))
      {
        StudioSrv.studioStatus[studio_id] = resultdata.data.status;
      }
      else
      {
        StudioSrv.studioStatus.Add(studio_id, resultdata.data.status);
      }

      try
      {
        // A non-numeric or null screen value makes int.Parse throw, and the catch falls back to
        // mode 2; for example "1" gives 1 and "" gives 2.
        UICanvasManagerInit.Instance.ScreenMode = int.Parse(resultdata.data.screen);
      }
      catch (System.Exception)
      {
        UICanvasManagerInit.Instance.ScreenMode = 2;
      }

      topBar.setTitle(true, studioName);
      topBar.setScreenMode(true, UICanvasManagerInit.Instance.ScreenMode);
      topBar.SwitchLiving(false);
      PlayerPrefs.SetInt("screenMode", UICanvasManagerInit.Instance.ScreenMode);//视频方向参数调整--游戏显示区域调整
      // Type 1 gets the video layout with two buttons; any other type gets the live layout with
      // three, where only indices 0 and 1 are hidden here and the third button is left as
      // setBtnList made it.
      if (studioType == 1)
      {
        //视频布局
        IconButton btn1 = new IconButton
        {
          name = "preview",
          text = "场景预览",
          iconUri = "UI/Icons/livebroadcast/ic-create-live@3x",
          clickAction = WidgetClickPreview,
          style = "iconbtn-main-icon"
        };
        IconButton btn2 = new IconButton
        {
          name = "generate",
          text = "生成视频",
          iconUri = "UI/Icons/livebroadcast/ic-create-live@3x",
          clickAction = WidgetClickVideoGenerate,
          style = "iconbtn-main-icon"
        };
        IconButton[] btnList = { btn1, btn2 };
        topBar.setBtnList(true, btnList);
        AihumanListController.Instance.showAiHuman("video");
        topBar.ShowBtn(0, false);
        topBar.ShowBtn(1, false);

        //展示脚本标题
        VisualElement scriptTitles = rootView.Query<VisualElement>("BroadcastDWMRWLCaption").First();
        scriptTitles.style.display = DisplayStyle.Flex;
        //处理脚本输入框的下拉切换按钮 start
        scriptContentEle.EnableInClassList("script-content-video", true);
        scriptContentMaskEle.EnableInClassList("script-content-video-mask", true);

        //隐藏排行数据
        VisualElement rankingWrap = rootView.Query<VisualElement>("RankingWrap").First();
        rankingWrap.style.display = DisplayStyle.None;
        VisualElement followersRankingWrap = rootView.Query<VisualElement>("BroadcastDWMRWLQAPK").First();
        followersRankingWrap.style.display = DisplayStyle.None;

      }
      else
      {
        //直播布局
        IconButton btn1 = new IconButton
        {
          name = "preview",
          text = "场景预览",
          iconUri = "UI/Icons/livebroadcast/ic-create-live@3x",
          clickAction = WidgetClickPreview,
          style = "iconbtn-main-icon"
        };
        IconButton btn2 = new IconButton
        {
          name = "createLive",
          text = "创建直播",
          iconUri = "UI/Icons/livebroadcast/ic-create-live@3x",
          clickAction = WidgetClickLivingGenerate,
          style = "iconbtn-main-icon"
        };
        IconButton btn3 = new IconButton
        {
          name = "createLiveOld",
          text = "创建直播",
          iconUri = "UI/Icons/livebroadcast/ic-create-live@3x",
          clickAction = widgetClickTopCreateLive,
          style = "iconbtn-main-icon"
        };
        IconButton[] btnList = { btn1, btn2, btn3 };
        topBar.setBtnList(true, btnList);
        AihumanListController.Instance.showAiHuman("live");
        topBar.ShowBtn(0, false);//预览
        topBar.ShowBtn(1, false);//创建直播

        //隐藏脚本标题
        VisualElement scriptTitles = rootView.Query<VisualElement>("BroadcastDWMRWLCaption").First();
        scriptTitles.style.display = DisplayStyle.None;
        //展示脚本带时间下拉
        dropdownMaskEle.style.display = DisplayStyle.Flex;
        dropdownEle.style.display = DisplayStyle.Flex;

        //展示排行数据
        VisualElement rankingWrap = rootView.Query<VisualElement>("RankingWrap").First();
        rankingWrap.style.display = DisplayStyle.Flex;
        VisualElement followersRankingWrap = rootView.Query<VisualElement>("BroadcastDWMRWLQAPK").First();
        followersRankingWrap.style.display = DisplayStyle.Flex;
      }
      // ReInit runs after ScreenMode and the layout classes are set, so it picks up the new
      // orientation.
      UICanvasManagerInit.Instance.ReInit();
      
      // 写入数据至本地会话中
		PlayerPrefs.SetString("studio_name", studioName);
      PlayerPrefs.SetString("studio_lang", resultdata.data.lang);
      PlayerPrefs.SetString("studio_spkid", resultdata.data.spk_id);
      PlayerPrefs.SetString("studio_presave_spkid", resultdata.data.spk_id);
      string spkName = resultdata.data.spk_name;
      PlayerPrefs.SetString("studio_spkname", spkName);
      PlayerPrefs.SetString("studio_spkname_tmp", spkName);

      // 记录当前音量参数
      string voice_volume = resultdata.data.voice_volume;
      // Zero or negative values are replaced with "5", so "0" becomes "5" while "8" stays "8"; the
      // same rule is applied to voice_speed below.
      voice_volume = int.Parse(voice_volume) > 0 ? voice_volume : "5";
      PlayerPrefs.SetString("studio_voicevolume", voice_volume);
      PlayerPrefs.SetString("studio_presave_voicevolume", voice_volume);
      string voice_speed = resultdata.data.voice_speed;
      voice_speed = int.Parse(voice_speed) > 0 ? voice_speed : "5";
      PlayerPrefs.SetString("studio_voicespeed", voice_speed);
      PlayerPrefs.SetString("studio_presave_voicespeed", voice_speed);
      // 发音人/主播
      Label presenterTopLabel = rootView.Query<Label>("LiveASWMText").First();
      presenterTopLabel.text = resultdata.data.spk_name;

      // The current values start from the normalized volume and speed, while the create values are
      // set to "0".
      PlayerPrefs.SetString("studio_cur_voicevolume", voice_volume);
      PlayerPrefs.SetString("studio_create_voicevolume", "0");
      PlayerPrefs.SetString("studio_cur_voicespeed", voice_speed);
      PlayerPrefs.SetString("studio_create_voicespeed", "0");

      //初始化发音人语言类型选择
      vManLangSelect();

      // Comment parameters are initialized only for studio type 2, the same type that gets the
      // websocket subscription further down.
      if(studioType == 2){
        CommentListController.Instance.InitStudioParam(resultdata.data);
      }

      // 读取切换后直播地址
      PlayerPrefs.SetString("studio_live_url", resultdata.data.live_url);

      // 读取直播循环类型
      liveLoopType = resultdata.data.random_type;
      // The loop type is kept both in the liveLoopType field and in PlayerPrefs.
      PlayerPrefs.SetString("studio_live_randomtype", liveLoopType);

      // 直播见识
      CommentListController.Instance.SetChannelId(resultdata.data.live_channel);

      // 背景
      ImgBgListController.Instance.Init(rootView);

      UnitController.Instance.widgetTextPreInit();//文字组件

      // PK结局看板
      GUIAnimationContainer.Instance.Init(rootView);

      //直播工具
      ActivityController.Instance.Init();
      
      // 开始实时互动功能
      RealtimeController.Instance.Init(rootView);

      // 开始直播功能
      LiveController.Instance.Init(rootView);

      // 创建直播功能初始化
      LiveController.Instance.createLiveInit();
      //区分视频和直播的下拉定制
      scriptFormatDropdown();
      //是否为分身演播室
      if(roomInfo.copy_user_id > 0 && apiTakeover != 1 && !ShareTipHasShow)
      {
        // The flag is set before the dialog is shown, so the copy notice appears only once while
        // ShareTipHasShow stays true; the text differs when copy_figure_id is not figure_id,
        // meaning parts of the original were replaced.
        ShareTipHasShow = true;
        if(roomInfo.copy_figure_id != roomInfo.figure_id) {
          Toast.ShowDialog("提示", 
            string.Format(UILocalization.GetLocalText("该演播室为用户{0}向您发送,由于原演播室中包括此账号中未拥有的定制虚拟人或发音人，已用默认虚拟人或发音人替换，确定继续编辑"),
            roomInfo.copy_nickname));
        } else {
          Toast.ShowDialog("提示", 
            string.Format(UILocalization.GetLocalText("该演播室为用户{0}向您发送,确定继续编辑"),
          roomInfo.copy_nickname));
        }
      }

      // Status "1" without a cloud server and status "2" both return early, which skips
      // sceneTabToggle, onDemandInit, the click handler and the websocket registration; status "1"
      // on a cloud server falls through, and status "3" shows the failure view and then carries on
      // to the final ViewSwitch("main").
      if (studioStatus == "1")
      { //视频生成中
        if (!CommonUtil.CloudServer)
        {
          ViewSwitch("videoGenerating");
          return;
        }
      }
      else if (studioStatus == "2")
      { //视频生成成功
        // A studio that finished generating goes to videoGenerated for type 1 and to
        // livingGenerated for every other type.
        if (roomInfo.studio_type == 1)
        {
          ViewSwitch("videoGenerated");
        }
        else
        {
          ViewSwitch("livingGenerated");
        }
        return;
      }
      else if (studioStatus == "3")
      { //视频生成失败
        ViewSwitch("videoGenerateFaile");
      }
      sceneTabToggle();

      onDemandInit();

      // 180 合成状态文本点击
      rootView.Query<VisualElement>("ScriptComposeWrap").First().RegisterCallback<ClickEvent>(evt =>
      {
        Toast.ShowDialog("数字人合成状态", "若数字人已合成，当场景内的“数字人、脚本和发音人”都不变时，重新创建不会重复消耗合成时长。");
      });

      // 开始websocket订阅
      if (studioType == 2)
      {
        // Only live studios (type 2) open the websocket subscription, just before the view is
        // switched to main.
        bestHttpWebsocketRegister();
      }
      ViewSwitch("main");
    });

	// 注册脚本编写区域的操作功能
	rootView.Query<VisualElement>("BroadcastDWMRBTabs").First().ElementAt(0).EnableInClassList("color-FFF", true);
	// These registrations run synchronously during Init, before the studio response has arrived.
	rootView.Query<Label>("BroadcastDWMRSBBtn").First().RegisterCallback<ClickEvent>(scriptGenerateClickHandle);
	rootView.Query<VisualElement>("BroadcastDWMRSMaskContent").First().RegisterCallback<ClickEvent>(scriptEditClick);
	rootView.Query<TextField>("BroadcastDWMRSContent").First().RegisterCallback<KeyUpEvent>(scriptContentKeyUpHandle);

    Debug.Log("------ Living liveLoadingToggle start ------");
    if (_openRoom)
    {
      // After the loading step, Unload is called, the new downloader is initialized and navigation
      // returns to the previous page, except that a backPage of liveDetail is sent to myLive
      // instead.
      Loading.Show("素材初始化", () =>
      {

        Instance.Unload();

        downloaderWidget.Init();

        if (MainContainer.Instance.backPage == "liveDetail")
        {
          MainContainer.Instance.viewSwitch("myLive", "");
        }
        else
        {
          MainContainer.Instance.viewSwitch(MainContainer.Instance.backPage, "");
        }



      });

    }

    // 场景列表
    SceneListController.Instance.Init(rootView);

    // Materials are loaded for studio_id after any takeover override has been applied, so they
    // match the id sent to studioInfo.
    initStudioMaterial(studio_id);

    // 角色层级
    // 一级分组
    VisualElement secondItemEle = rootView.Query<VisualElement>("BroadcastDWMRWLOption").First().ElementAt(1);
    // The second entry (index 1) of both the layout and distance option groups is marked active as
    // the default selection.
    secondItemEle.EnableInClassList("broadcast-dwmrwl-item-active", true);

    VisualElement flowItemInfoEle = rootView.Query<VisualElement>("BroadcastDWMRWDOption").First();
    flowItemInfoEle.ElementAt(1).EnableInClassList("broadcast-dwmrwd-item-active", true);


    //一级分组
    rootView.Query<VisualElement>("BroadcastDWMRWLOption").First().RegisterCallback<ClickEvent>(layoutClickHandle);
    rootView.Query<VisualElement>("BroadcastDWMRWDistance").First().RegisterCallback<ClickEvent>(distanceClickHandle);

    // 互动消息/主持人指引  Comment
    rootView.Query<Label>("LivingVCTip").First().RegisterCallback<ClickEvent>(LivingCommentHolderClickHandle);
    TextField commentInput = rootView.Query<TextField>("LivingVCIpt").First();
    commentInput.RegisterCallback<FocusInEvent>(LivingCommentHolderFocusHandle);
    commentInput.RegisterCallback<FocusOutEvent>(LivingCommentIptFocusOutHandle);
    commentInput.RegisterCallback<KeyUpEvent>(LivingCommentIptKeyUpHandle);
    rootView.Query<Label>("LivingVCBtn").First().RegisterCallback<ClickEvent>(LivingCommentSendClickHandle);

    // 脚本相关
    // 如何停顿点击
    rootView.Query<VisualElement>("LiveScriptTipWrap").First().RegisterCallback<ClickEvent>(delegate (ClickEvent evt)
    { //显示 如何停顿 问号提示文案
      // Tips are requested on every click, and the dialog appears only when the response code is
      // 0; any other code shows nothing.
      StudioSrv.studioTips(resposne =>
      {
        Debug.Log("====== Tips: " + resposne.Text + " ======");
        ResultData<TipsData> resultdata = JsonUtility.FromJson<ResultData<TipsData>>(resposne.Text);
        if (resultdata.code == 0)
        {
          Toast.ShowDialog2("如何停顿?",
              resultdata.data.pause_tips,
              "知道了", null);
        }
      });
    });

    rootView.Query<VisualElement>("LiveScriptTip2Wrap").First().RegisterCallback<ClickEvent>(delegate (ClickEvent evt)
    {
      // The help text is static and shows the timed-script format, one mm:ss or hh:mm:ss stamp per
      // line followed by the script text.
      Toast.ShowDialog2("什么是带时间格式的脚本?",
                "该格式脚本用于场景内固定配音时间，格式如下：" +
                "\n00:00 脚本文本1" +
                "\n00:03 脚本文本2" +
                "\n..." +
                "\n01:59:30 脚本文本3",
                "知道了", null);
    });

    // websocket处理： 测试用
    rootView.Query<Label>("WebSocketBtn1").First().RegisterCallback<ClickEvent>(delegate (ClickEvent evt) { 
      // These three test buttons only log an error and perform no websocket action.
      Debug.LogError("webSocketInit not support!");
    });
    rootView.Query<Label>("WebSocketBtn2").First().RegisterCallback<ClickEvent>(delegate (ClickEvent evt)
    {
      Debug.LogError("closeWebsocket not support!");
      });
    rootView.Query<Label>("WebSocketBtn3").First().RegisterCallback<ClickEvent>(delegate (ClickEvent evt) { 
      Debug.LogError("websocketReConnect not support!");
    });

    // 知识库功能
    KnowledgeController.Instance.baseInit();

    // 点击后查看知识库数据
    VisualElement knowledgeEle = rootView.Query<VisualElement>("LivingRCKnowledge").First();
    // The handler is unregistered before it is registered again, so repeated Init calls with the
    // same delegate and argument type do not stack duplicate handlers; both this element and
    // InteractionSetIcon pass "interactionSet".
    knowledgeEle.UnregisterCallback<ClickEvent, string>(MainContainer.Instance.webViewPopup2Handle);
    knowledgeEle.RegisterCallback<ClickEvent, string>(MainContainer.Instance.webViewPopup2Handle, "interactionSet");//直接加载跳转明确的地址


    // 成员（助手）管理
    MemberController.Instance.durationProcInit();

    // 中间内容滚动区控制
    scrollViewWheelInit();

    // 交互设置 点击后加载链接 
    VisualElement interactionSetEle = rootView.Query<VisualElement>("InteractionSetIcon").First();
    interactionSetEle.UnregisterCallback<ClickEvent, string>(MainContainer.Instance.webViewPopup2Handle);
    interactionSetEle.RegisterCallback<ClickEvent, string>(MainContainer.Instance.webViewPopup2Handle, "interactionSet");

    //提前数据请求 留言互动
    exePopupProc();

    //获取连续对话交互信息
    getDialogueInfo();

    // 直播设置参数弹窗
    rootView.Query<Label>("LiveingROpenPopup").First().RegisterCallback<ClickEvent>(livingSetClickHandle);
    rootView.Query<VisualElement>("LiveCommentStatusIcons").First().RegisterCallback<ClickEvent>(livingSetClickHandle);
    rootView.Query<Label>("LiveCommentSLBtn").First().RegisterCallback<ClickEvent>(livingSetClickHandle);
  }

  //直播设置参数弹窗
  private void livingSetClickHandle(ClickEvent evt)
  {
    // StopPropagation keeps the click from bubbling to parent elements' handlers, since three
    // different elements share this handler and all open the same CommentSetPopup in Root_Dialogs.
    evt.StopPropagation();
    MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml/CommentSetPopup", UIName.GetAttchView("Root_Dialogs"), null);
  }
}
