/*
 * Builds the right-hand status panel shown over the room and mounts it into the "MaskRight" host.
 * The constructor sets the status text, picks a gif spinner, progress area or static icon, fills
 * the icon buttons and the optional bottom button, then shows the room mask and calls the top
 * bar's setScreenMode(false, 0) and ShowAllBtn(false). SetText, SetBtnList and UpdateQueueStatus
 * later change the text and progress area in place, and UpdateQueueStatus records in IsInQueue
 * whether a video job is waiting. Dispose hides the mask and unregisters the panel's gif.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// 直播间右侧状态栏控件
/// </summary>
public class RoomRightStatusBarWidget : IWidget
{
    private VisualElement rootView;
    private bool showLoading;

    public RoomRightStatusBarWidget(bool showLoading = false, string iconUri = "", string statusText = "", IconButton[] btnList = null, string bottomBtnText = "", EventCallback<ClickEvent> clickAction = null)
    {
        this.showLoading = showLoading;
        var tree = Resources.Load<VisualTreeAsset>("UI/Uxml2/Widgets/Room/RoomRightStatusBar");
        rootView = tree.Instantiate();
        UIName.GetRootView().Q<VisualElement>("MaskRight").contentContainer.Clear();
        UIName.GetRootView().Q<VisualElement>("MaskRight").contentContainer.Add(rootView);
        Debug.Log("RoomRightStatus:" + rootView?.ToString());

        var successOpenFolder = rootView.Query<VisualElement>("SuccessOpenFolder").First();

        // The open-folder element appears only when the raw status text equals the
        // export-succeeded string, compared before localization.
        if (statusText == "导出成功")
        {
            successOpenFolder.style.display = DisplayStyle.Flex;
        }
        else
        {
            successOpenFolder.style.display = DisplayStyle.None;
        }

        SetText(statusText);

        // The exporting status string selects the gif spinner and any other text the progress
        // area; the icon stays hidden while loading.
        if (showLoading)
        {
            if (statusText == "导出中")
            {
                loadingRegister("gif");
            } else {
                loadingRegister("progress");
            }
            rootView.Query<VisualElement>("StatusIcon").First().style.display = DisplayStyle.None;
        }
        else
        {
            // Without loading, the matching loading element is switched off and an icon is shown
            // only for a non-empty iconUri, loaded from Resources.
            if (statusText == "导出中")
            {
                loadingUnRegister("gif");
            } else {
                loadingUnRegister("progress");
            }
            if(iconUri != null && iconUri != ""){
                rootView.Query<VisualElement>("StatusIcon").First().style.display = DisplayStyle.Flex;
                var texture = Resources.Load<Texture2D>(iconUri);
                rootView.Q<VisualElement>("StatusIcon").style.backgroundImage = new StyleBackground(texture);
            }else{
                rootView.Query<VisualElement>("StatusIcon").First().style.display = DisplayStyle.None;
            }

        }

        SetBtnList(btnList);

        // An empty bottomBtnText hides the bottom button; otherwise its text is localized and
        // clickAction is registered as its click handler.
        if (bottomBtnText != "")
        {
            rootView.Query<Label>("BottomBtn").First().style.display = DisplayStyle.Flex;
            rootView.Query<Label>("BottomBtn").First().text = UILocalization.GetLocalText(bottomBtnText);
            rootView.Query<Label>("BottomBtn").First().RegisterCallback<ClickEvent>(clickAction);
        }
        else
        {
            rootView.Query<Label>("BottomBtn").First().style.display = DisplayStyle.None;
        }

        UIName.GetRootView().Q<VisualElement>("RoomMaskContainer").style.display = DisplayStyle.Flex;
        RoomController.Instance.topBar.setScreenMode(false, 0);
        RoomController.Instance.topBar.ShowAllBtn(false);

        UILocalization.RefreshText(rootView, null);
    }

    public void Update()
    { }

    // 设置状态文案
    public void SetText(string statusText)
    {
        rootView.Query<Label>("LabelText").First().text = UILocalization.GetLocalText(statusText);
    }

    // 设置图标下面按钮列表
    public void SetBtnList(IconButton[] btnList)
    {
        // The list is rebuilt on each call and left visible even when btnList is null, which
        // leaves it empty.
        rootView.Q<VisualElement>("BtnList").contentContainer.Clear();
        rootView.Query<VisualElement>("BtnList").First().style.visibility = Visibility.Visible;
        if (btnList != null)
        {
            foreach (IconButton btnInfo in btnList)
            {
                var iconBtnWidget = new IconButtonWidget(btnInfo);
                rootView.Q<VisualElement>("BtnList").contentContainer.Add(iconBtnWidget.RootView);
            }
        }
    }

    // loading 注册
    private void loadingRegister(string type, string func = "video")
    {
        if (type == "gif")
        {
            rootView.Q<VisualElement>("StatusLoading").style.display = DisplayStyle.Flex;
            // The active class is set through a timer of one Time.deltaTime rather than at once,
            // so it lands after the element has been switched to Flex.
            MBSingleton<UICustomUpdater>.Instance.SetTimer(Time.deltaTime, () =>
            {
                rootView.Q<VisualElement>("StatusLoading").EnableInClassList("active", true);
            });
        }
        else if (type == "progress")
        {
            // The progress wrapper is shown but not active, with its bar and text hidden, before
            // RoomController.genProgressLoading is called.
            var loadingContainer = rootView.Query<VisualElement>("StatusProgressLoadingWrap").First();
            loadingContainer.style.display = DisplayStyle.Flex;
            loadingContainer.EnableInClassList("active", false);
            rootView.Query<VisualElement>("StatusProgressLoading").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("StatusProgressLWText").First().style.display = DisplayStyle.None;
            RoomController.Instance.genProgressLoading();
        }
    }
    // loading 注销
    private void loadingUnRegister(string type)
    {
        if (type == "gif")
        {
            // Uses the same "RoomRightStatusBar" key that Dispose passes to UnRegisterGif.
            MainContainer.Instance.UnRegisterGif("RoomRightStatusBar");
            rootView.Q<VisualElement>("StatusLoading").EnableInClassList("active", false);
            rootView.Q<VisualElement>("StatusLoading").style.display = DisplayStyle.None;
        }
        else if (type == "progress")
        {
            var loadingContainer = rootView.Query<VisualElement>("StatusProgressLoadingWrap").First();
            loadingContainer.EnableInClassList("active", false);
            loadingContainer.style.display = DisplayStyle.None;
        }
    }

    public void Dispose()
    {
        UIName.GetRootView().Q<VisualElement>("RoomMaskContainer").style.display = DisplayStyle.None;
        MainContainer.Instance.UnRegisterGif("RoomRightStatusBar");
        rootView = null;
    }

    public void UpdateQueueStatus(int index, int type)
    {
        CommonUtil.LogInfo($"UpdateQueueStatus video index:{index},type:{type}", null);
        // Type -1 clears the text and hides the progress area, leaving IsInQueue as it was.
        if (type == -1)
        {
            SetText("");
            rootView.Q<VisualElement>("StatusProgressLoadingWrap").style.display = DisplayStyle.None;
            return;
        }

        var statusText = "";
        // A positive index is the number of jobs ahead: index 3 fills the ahead-count text with 3
        // and hides the progress area. Index 0 or below means the job is running, so the progress
        // area is shown, with type 2 picking the live-creation text and any other type the
        // video-generation text.
        if (index > 0)
        {
            IsInQueue = true;
            statusText = UILocalization.GetLocalText("视频生成排队中") + "\n\n" + string.Format(UILocalization.GetLocalText("前方还剩{0}人"), index) + "\n\n" + UILocalization.GetLocalText("关闭本窗口不影响视频生成");
            SetText(statusText);
            rootView.Q<VisualElement>("StatusProgressLoadingWrap").style.display = DisplayStyle.None;
        }
        else
        {
            IsInQueue = false;
            if (type == 2)
            {
                statusText = UILocalization.GetLocalText("直播创建中...请稍后") + "\n\n" + UILocalization.GetLocalText("关闭本窗口不影响直播创建");
            }
            else
            {
                statusText = UILocalization.GetLocalText("视频生成中") + "\n\n" + UILocalization.GetLocalText("关闭本窗口不影响视频生成");
            }
            SetText(statusText);
            rootView.Q<VisualElement>("StatusProgressLoadingWrap").style.display = DisplayStyle.Flex;
        }
    }

    /// <summary>
    /// True after the last UpdateQueueStatus call that had a positive index and a type other than
    /// -1.
    /// </summary>
    public bool IsInQueue { get; private set; }
}
