using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Proyecto26;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

/// <summary>
/// The app shell on the main view: it switches between the pages of MainPages, one shown at a time.
/// It also holds the main websocket and its keep-alive count, the web page popups, the scene
/// thumbnail and the file uploads.
/// </summary>
public class MainContainer : MonoBehaviour
{
    public static MainContainer Instance { get; private set; }

    /// <summary>
    /// The page shown before the current one.
    /// </summary>
    public string backPage = "";

    private string currentPage = "";

    public VisualElement RootView { get; private set; }

    /// <summary>
    /// The app's main websocket, made at start.
    /// </summary>
    public BestHttpWebSocket BestHttpWs { get; set; }

    /// <summary>
    /// True while a popup covers the room, so no scene thumbnail is taken.
    /// </summary>
    public bool PopupShowing;

    /// <summary>
    /// Keep-alive pings sent on the main websocket since the server last answered one. The room
    /// reports the socket as failed once this reaches KeepLiveErrTryCnt.
    /// </summary>
    public int KeepLiveErrCnt = 0;
    public int KeepLiveErrTryCnt = 3;

    /// <summary>
    /// Seconds between two keep-alive pings.
    /// </summary>
    private const float KEEP_LIVE_INTERVAL = 5f;
    private float keepLiveTime = 0;

    /// <summary>
    /// Seconds a live-creation tip stays shown.
    /// </summary>
    private const float LIVE_CREATE_TIP_TIME = 3f;

    /// <summary>
    /// Pixels a ScrollView moves for one unit of wheel delta.
    /// </summary>
    private const float WHEEL_SCROLL_STEP = 50f;

    /// <summary>
    /// Gif animations playing on the shell, by the name they were registered under.
    /// </summary>
    private readonly Dictionary<string, Coroutine> gifList = new Dictionary<string, Coroutine>();

    private void Awake()
    {
        Instance = this;
        RootView = UIName.GetRootView();
    }

    /// <summary>
    /// Starts what lives as long as the app: the main websocket, the dropdowns, the random script
    /// rules, the channel, the comment groups and the navigation (the user's lives, the video
    /// templates); then the first page: the cloud render or cloud live server page on those
    /// machines, the user's lives otherwise.
    /// </summary>
    private void Start()
    {
        BestHttpWs = new BestHttpWebSocket();
        BestHttpWs.initPre(this);
        BestHttpWs.init(CommonUtil.API_WEBSOCKET_HOST + "?unionid=" + PlayerPrefs.GetString("unionid"), true);
        DropdownController.Instance.Init(RootView);
        RandomScriptController.Instance.Init(this);
        ChannelController.Instance.Init(this);
        CommentGroupController.Instance.Init(RootView);
        CommentGroupController.Instance.commentGroupListInit();
        RootView.Q<Label>("NavMyLive").RegisterCallback<ClickEvent>(evt => viewSwitch("myLive"));
        RootView.Q<Label>("NavVideoTpl").RegisterCallback<ClickEvent>(evt => viewSwitch("videoTpl"));
        if (CommonUtil.CloudServer)
        {
            viewSwitch("cloudrender");
        }
        else if (CommonUtil.CloudServerLive)
        {
            viewSwitch("cloudserverlive");
        }
        else
        {
            viewSwitch("myLive");
        }
    }

    /// <summary>
    /// Pings the server every KEEP_LIVE_INTERVAL seconds while the main websocket is there. Each
    /// ping counts as a keep-alive error until the server's answer resets the count.
    /// </summary>
    private void Update()
    {
        BestHttpWs.Update();
        pageUpdate();
        if (!BestHttpWs.getWebSocket())
        {
            return;
        }
        keepLiveTime += Time.deltaTime;
        if (keepLiveTime < KEEP_LIVE_INTERVAL)
        {
            return;
        }
        keepLiveTime = 0;
        KeepLiveErrCnt += 1;
        WebsocketStruct ping = new WebsocketStruct();
        ping.cmd = "user.ping";
        ping.data = new WebsocketStructData();
        ping.data.studio_id = PlayerPrefs.GetString("studio_id");
        ping.data.token = PlayerPrefs.GetString("token");
        BestHttpWs.send(ping);
    }

    /// <summary>
    /// Shows the page of that name and hides the others. The page left ends its controller, the
    /// page shown starts its own (again, when it is the same page).
    /// </summary>
    public void viewSwitch(string page, string arg = "")
    {
        CommonUtil.LogInfo("MainContainer viewSwitch " + currentPage + " -> " + page);
        VisualElement pageView = RootView.Q<VisualElement>(page);
        if (pageView == null)
        {
            CommonUtil.LogError("MainContainer no page " + page);
            return;
        }
        pageLeave(currentPage, page);
        foreach (VisualElement item in RootView.Q<VisualElement>("MainPages").Children())
        {
            item.style.display = item.name == page ? DisplayStyle.Flex : DisplayStyle.None;
        }
        backPage = currentPage;
        currentPage = page;
        pageEnter(page, pageView);
    }

    /// <summary>
    /// The cloud page whose controller is loaded. It keeps running while its resources load on
    /// the resourceLoading page.
    /// </summary>
    private string cloudPage = "";

    private void pageEnter(string page, VisualElement pageView)
    {
        switch (page)
        {
            case "myLive":
                MyLiveContainer.Instance.Init(pageView);
                break;
            case "videoTpl":
                VideoTplContainer.Instance.Init(pageView);
                break;
            case "liveDetail":
                RoomController.Instance.Init(pageView);
                break;
            case "videoTplDetail":
                VideoTplDetailContainer.Instance.Init(pageView);
                break;
            case "cloudrender":
                cloudPage = page;
                CloudRenderController.Instance.Load(this);
                break;
            case "cloudlive":
                cloudPage = page;
                CloudLiveController.Instance.Load(this);
                break;
            case "cloudserverlive":
                cloudPage = page;
                CloudServerLiveController.Instance.Load(this);
                break;
        }
    }

    private void pageLeave(string page, string next)
    {
        switch (page)
        {
            case "liveDetail":
                RoomController.Instance.Dispose();
                RoomController.Instance.Unload();
                break;
            case "videoTplDetail":
                VideoTplDetailContainer.Instance.videoTplDetailUguiHide();
                break;
        }
        if (cloudPage != "" && next != "resourceLoading" && next != cloudPage)
        {
            switch (cloudPage)
            {
                case "cloudrender":
                    CloudRenderController.Instance.Dispose();
                    break;
                case "cloudlive":
                    CloudLiveController.Instance.Dispose();
                    break;
                case "cloudserverlive":
                    CloudServerLiveController.Instance.Dispose();
                    break;
            }
            cloudPage = "";
        }
    }

    /// <summary>
    /// Runs a frame of the controller of the page shown.
    /// </summary>
    private void pageUpdate()
    {
        switch (currentPage)
        {
            case "liveDetail":
                RoomController.Instance.Update();
                return;
            case "videoTplDetail":
                VideoTplDetailContainer.Instance.Update();
                return;
        }
        if (currentPage != cloudPage && currentPage != "resourceLoading")
        {
            return;
        }
        switch (cloudPage)
        {
            case "cloudrender":
                CloudRenderController.Instance.Update();
                break;
            case "cloudlive":
                CloudLiveController.Instance.Update();
                break;
            case "cloudserverlive":
                CloudServerLiveController.Instance.Update();
                break;
        }
    }

    /// <summary>
    /// Shows or hides the app's navigation. Preview and live hide it, so the room cannot be left
    /// while they run.
    /// </summary>
    public bool navSwitch
    {
        set
        {
            RootView.Q<VisualElement>("MainNav").style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    /// <summary>
    /// Fetches the presenter static resources: the presenter files among the user's materials
    /// (types 1 and 2) that are not yet under aihuman/ are downloaded there.
    /// </summary>
    public void auth()
    {
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/user/userMaterial?version=2",
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            ResultData<AssetLoaderData> content = JsonUtility.FromJson<ResultData<AssetLoaderData>>(response.Text);
            if (content.code == 0)
            {
                StartCoroutine(aihumanDownload(content.data.list));
            }
            else if (content.code == 403)
            {
                viewSwitch("noMember");
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("MainContainer auth: " + err);
        });
    }

    /// <summary>
    /// Downloads the missing presenter files one after another. A failed file is removed, so the
    /// next auth fetches it again.
    /// </summary>
    private IEnumerator aihumanDownload(AssetLoaderItem[] list)
    {
        string baseDir = Application.persistentDataPath + "/aihuman/";
        string root = Path.GetFullPath(baseDir);
        foreach (AssetLoaderItem item in list)
        {
            if ((item.type != 1 && item.type != 2) || item.url == "")
            {
                continue;
            }
            string savePath = baseDir + item.name;
            // A name that leads out of the aihuman folder is refused.
            if (!Path.GetFullPath(savePath).StartsWith(root, StringComparison.Ordinal))
            {
                CommonUtil.LogError("invalid material name:" + item.name);
                continue;
            }
            if (File.Exists(savePath))
            {
                continue;
            }
            using (UnityWebRequest www = new UnityWebRequest(item.url, "GET", new DownloadHandlerFile(savePath), null))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    CommonUtil.LogError("MainContainer aihuman download " + item.url + ": " + www.error);
                    File.Delete(savePath);
                }
            }
        }
    }

    /// <summary>
    /// Opens the web page of that key (a WebPageName, e.g. "interactionSet") as a popup.
    /// </summary>
    public void webViewPopup2Handle(ClickEvent evt, string page)
    {
        evt.StopPropagation();
        WebPageName pageName = (WebPageName)Enum.Parse(typeof(WebPageName), page, true);
        BrowserControl.Instance.Show(pageName, PageSizeType.PopWindow);
    }

    /// <summary>
    /// Scrolls the ScrollView of that name by the wheel's delta.
    /// </summary>
    public void scrollViewWheelEvent(WheelEvent evt, string scrollViewName)
    {
        evt.StopPropagation();
        ScrollView scrollView = RootView.Q<ScrollView>(scrollViewName);
        scrollView.scrollOffset = new Vector2(scrollView.scrollOffset.x, scrollView.scrollOffset.y + evt.delta.y * WHEEL_SCROLL_STEP);
    }

    /// <summary>
    /// Shows or hides the live-creation tip with its text; the type (e.g. "liveCreateSuccess") is
    /// set as the tip's class. A shown tip hides itself after LIVE_CREATE_TIP_TIME seconds.
    /// </summary>
    public void liveCreateTipToggle(bool show, string text, string type)
    {
        VisualElement tip = RootView.Q<VisualElement>("LiveCreateTip");
        tip.Q<Label>("LiveCreateTipText").text = UILocalization.GetLocalText(text);
        tip.EnableInClassList(type, show);
        tip.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
        if (show)
        {
            MBSingleton<UICustomUpdater>.Instance.SetTimer(LIVE_CREATE_TIP_TIME, () =>
            {
                liveCreateTipToggle(false, text, type);
            });
        }
    }

    /// <summary>
    /// The thumbnail of the current page: renders the scene camera at the screen's size, encodes it
    /// as PNG and uploads it for the page_id; the page's rows then show it.
    /// </summary>
    public IEnumerator ScreenCapture()
    {
        string studioId = PlayerPrefs.GetString("studio_id");
        string pageId = PlayerPrefs.GetString("page_id");

        Camera mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        RenderTexture lastTarget = mainCamera.targetTexture;
        RenderTexture renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24);
        mainCamera.targetTexture = renderTexture;
        mainCamera.Render();
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        mainCamera.targetTexture = lastTarget;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        WWWForm form = new WWWForm();
        form.AddField("studio_id", studioId);
        form.AddField("page_id", pageId);
        form.AddBinaryData("file", texture.EncodeToPNG(), pageId + ".png", "image/png");
        yield return upload("/internal/studio/uploadPageImage", form, www =>
        {
            if (www.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("MainContainer ScreenCapture upload: " + www.error);
                return;
            }
            ResultData result = JsonUtility.FromJson<ResultData>(www.downloadHandler.text);
            if (result.code != 0)
            {
                CommonUtil.LogError("MainContainer ScreenCapture upload: " + result.code + " " + result.message);
                return;
            }
            // The scene's rows show the new thumbnail as their poster.
            SceneData scene = SceneListController.Instance.GetScene(pageId);
            if (scene != null)
            {
                scene.texture = texture;
            }
            RootView.Query<VisualElement>("LiveMLLRow").ForEach(row =>
            {
                if (row.tooltip == pageId)
                {
                    row.Q<VisualElement>("LiveMLLRMImg").style.backgroundImage = new StyleBackground(texture);
                }
            });
        });
    }

    /// <summary>
    /// Main websocket news that BestHttpWebSocket.Update hands on: "opened" and "keepliveNormal"
    /// both show the socket alive, so the keep-alive count starts again.
    /// </summary>
    public void bestHttpWebsocketUpdate(string type)
    {
        switch (type)
        {
            case "opened":
                CommonUtil.LogInfo("MainContainer websocket opened");
                KeepLiveErrCnt = 0;
                keepLiveTime = 0;
                break;
            case "keepliveNormal":
                KeepLiveErrCnt = 0;
                break;
        }
    }

    /// <summary>
    /// Stops the gif animation registered under that name; a name with none playing is let be.
    /// </summary>
    public void UnRegisterGif(string name)
    {
        if (gifList.TryGetValue(name, out Coroutine gif))
        {
            StopCoroutine(gif);
            gifList.Remove(name);
        }
    }

    /// <summary>
    /// Uploads a voice file for the script of the page; the callback gets the finished request.
    /// </summary>
    public void startUploadScriptVoice(string studioId, string pageId, string localPath, Action<UnityWebRequest> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("studio_id", studioId);
        form.AddField("page_id", pageId);
        form.AddBinaryData("file", File.ReadAllBytes(localPath), Path.GetFileName(localPath));
        StartCoroutine(upload("/internal/voice/uploadScriptVoice", form, callback));
    }

    /// <summary>
    /// Uploads a material file for a unit of the page (unitId is empty for a unit not made yet);
    /// the callback gets the finished request.
    /// </summary>
    public void startUploadMaterial(string studioId, string pageId, string unitType, string unitId, string filePath, Action<UnityWebRequest> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("studio_id", studioId);
        form.AddField("page_id", pageId);
        form.AddField("unit_type", unitType);
        form.AddField("unit_id", unitId);
        form.AddBinaryData("file", File.ReadAllBytes(filePath), Path.GetFileName(filePath));
        StartCoroutine(upload("/internal/studio/uploadMaterial", form, callback));
    }

    /// <summary>
    /// Posts the multipart form to the API path with the token and hands the finished request on.
    /// </summary>
    private IEnumerator upload(string path, WWWForm form, Action<UnityWebRequest> callback)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(CommonUtil.API_HOST + path, form))
        {
            www.SetRequestHeader("Token", PlayerPrefs.GetString("token"));
            yield return www.SendWebRequest();
            callback(www);
        }
    }
}
