/*
 * Drives the resource-loading screen for the cloud live view. Load archives the player log, prunes
 * old archives and calls resourceLoadHandle to fetch the material list and queue downloads. Update
 * polls the download state held by the DownloaderWidget each frame: it refreshes the progress bar
 * while downloads run, asks for the list again after a failure and sends the user to liveDetail
 * once a takeover studio is stored. Load must run before Update, since Update uses the widget and
 * mainControl. Dispose releases the widget and clears the singleton so the next Instance builds a
 * new controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

using System.IO;

using Proyecto26;
using RSG;

public class CloudLiveController : IDisposable
{
    private static CloudLiveController instance = null;
    /// <summary>
    /// Lock used by Instance so that two threads cannot each create a controller.
    /// </summary>
    private static readonly object obj = new object();

    private MainContainer mainControl;
    private VisualElement rootView;

    private float intervalTime = 0;

    private DownloaderWidget downloaderWidget = null;

    private CloudLiveController()
    {

    }

    public static CloudLiveController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new CloudLiveController();
                }
                return instance;
            }
        }
    }

    private bool isInit = false;

    public bool IsInit
    {
        get
        {
            return isInit;
        }
    }

    public void Load(MainContainer mainView)
    {
        CommonUtil.LogInfo("CloudLiveController Load");
        mainControl = mainView;
        mainControl.RootView.Query<VisualElement>("ResourceLoadingWrap").First().style.display = DisplayStyle.Flex;

        downloaderWidget = new DownloaderWidget();

        // 每次进入要删除日志
        DateTime startTime = DateTime.Now;
        startTime = startTime.ToUniversalTime();
        // Subtracting the ticks at the Unix epoch and dividing by 10,000,000 ticks per second
        // gives Unix time in seconds, which names the archived log.
        long timeStamp = (startTime.Ticks - 621355968000000000) / 10000000;
        if (System.IO.File.Exists(Application.persistentDataPath + "/Player.log"))
        {
            // The current Player.log is copied to Player-<seconds>.log and then reopened with
            // Truncate, which leaves it at zero length.
            System.IO.File.Copy(Application.persistentDataPath + "/Player.log", Application.persistentDataPath + "/Player-" + timeStamp.ToString() + ".log");
            FileStream fs = File.Open(Application.persistentDataPath + "/Player.log", FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite);
            fs.Close();
        }
        //  删除3天前的日志
        DirectoryInfo folder = new DirectoryInfo(Application.persistentDataPath);
        // Any other Player*.log name must have digits between its first hyphen and its first dot:
        // Player-1000.log yields 1000. A name without such digits makes long.Parse throw out of
        // Load, because this loop runs before the try below.
        foreach (FileInfo file in folder.GetFiles("Player*.log"))
        {
            string fileName = file.Name;
            if (fileName == "Player.log" || fileName == "Player-prev.log" || fileName == "Player-browser.log")
            {
                continue;
            }
            long fileTimestamp = long.Parse(fileName.Split(".")[0].Split("-")[1]);
            // Three days is 259200 seconds, so an archive whose stamp is more than that below the
            // current time is deleted.
            if (fileTimestamp < (timeStamp - 3 * 24 * 60 * 60))
            {
                System.IO.File.Delete(Application.persistentDataPath + "/" + fileName);
            }
        }

        try
        {
            // With api_takeover on, the loading view is not switched to, but the material list is
            // still fetched.
            if (PlayerPrefs.GetInt("api_takeover") != 1)
            {
                mainControl.viewSwitch("resourceLoading");
            }
            resourceLoadHandle();
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    public void resourceLoadHandle()
    {
        // Asks the server for the user's material list using the stored token; the handler runs
        // once the response arrives.
        IPromise req = RestClient.Get(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/user/userMaterial?version=2",
            Headers = new Dictionary<string, string>
            {
                { "Token", PlayerPrefs.GetString("token") }
            },
        }).Then(response =>
        {
            Debug.Log("CloundLive response:" + response.Text);
            ResultData<AssetLoaderData> content = JsonUtility.FromJson<ResultData<AssetLoaderData>>(response.Text);
            // Code 0 queues downloads and 403 shows the no-member view; any other code does
            // nothing more, and Update keeps polling the unstarted widget.
            if (content.code == 0)
            {
                string savePath = "";

                downloaderWidget.Init();

                foreach (AssetLoaderItem item in content.data.list)
                {
                    // Items without a url are skipped. Types 1 and 2 go under aihuman, type 3 goes
                    // under materialcache, and other types are ignored.
                    if (item.url == "")
                    {
                        continue;
                    }
                    if (item.type == 1 || item.type == 2)
                    {
                        string baseDir = Application.persistentDataPath + "/aihuman/";
                        savePath = baseDir + item.name;
                        // A name that would resolve outside the target folder is logged and
                        // skipped.
                        if (!IsInsideFolder(baseDir, savePath))
                        {
                            Debug.LogError("invalid material name:" + item.name);
                            continue;
                        }
                        downloaderWidget.SetDownload("", item.url, savePath, item.size);
                    }
                    else if (item.type == 3)
                    {
                        string baseDir = Application.persistentDataPath + "/materialcache/";
                        savePath = baseDir + item.name;
                        if (!IsInsideFolder(baseDir, savePath))
                        {
                            Debug.LogError("invalid material name:" + item.name);
                            continue;
                        }
                        downloaderWidget.SetDownload("", item.url, savePath, item.size);
                    }
                }

                downloaderWidget.StartDownload();
            }
            else if (content.code == 403)
            {
                mainControl.viewSwitch("noMember");
            }
        });

        // A failed request is retried after 5 seconds through the UI timer, and again on every
        // later failure, with no limit.
        req.Catch(err =>
        {
            Debug.LogError("unity error:" + err);
            // The loading waits on the list, so it is asked for again after a pause.
            MBSingleton<UICustomUpdater>.Instance.SetTimer(5f, resourceLoadHandle);
        });
    }

    private static bool IsInsideFolder(string baseDir, string path)
    {
        // The base is normalised to end with exactly one separator so that a sibling such as
        // aihuman2 fails the prefix test. The path must also be strictly longer, which rejects a
        // name that resolves to the folder itself. For example, ../x resolves above the base and
        // returns false.
        string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
    }

    private void updateLoading()
    {
        VisualElement root = mainControl.RootView;
        // Progress is read as a percentage and written both as the label text and as the bar
        // width.
        root.Query<Label>("ResourceLWPTT2").First().text = downloaderWidget.Progress.ToString() + "%";
        root.Query<VisualElement>("ResourceLWPPTop").First().style.width = new Length(downloaderWidget.Progress, LengthUnit.Percent);
    }

    public void Update()
    {
        // Until the widget has both started and finished, each frame advances it and redraws the
        // bar, and nothing below runs.
        if (!downloaderWidget.Started || !downloaderWidget.Finised)
        {
            downloaderWidget.Update();
            updateLoading();
            return;
        }

        // A failed download asks for the materials again, before any takeover studio is entered.
        // Load is not run again, as it would archive the log once more.
        if (downloaderWidget.Failed)
        {
            downloaderWidget.Init();
            resourceLoadHandle();
            return;
        }

        intervalTime += Time.deltaTime;

        int takeover = PlayerPrefs.GetInt("api_takeover");
        int studioId = PlayerPrefs.GetInt("takeover_studio");
        // Checked on every frame after downloads finish. takeover_studio is stored when
        // BestHttpWebSocket handles studioStart and removed on studioEnd.
        if (takeover == 1 && studioId > 0)
        {
            mainControl.viewSwitch("liveDetail");
        }
    }

    public void Dispose()
    {
        // Clearing the static field means the next Instance builds a new controller, which needs
        // Load again.
        downloaderWidget.Dispose();
        instance = null;
    }
}
