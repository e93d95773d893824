/*
 * Runs the loading screen for a cloud render machine identified by the system_uuid preference.
 * Load replaces the downloader, checks the machine with the server, then fetches and queues the
 * machine's material list. Update deletes any paths placed in ClearFileList and ClearDirList and
 * advances the downloads. Once they finish, it polls processRenderData every 5 seconds until a
 * studio is assigned, then stores its id and opens liveDetail. Load must come before Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

using Proyecto26;
using RSG;
using System.IO;

public class CloudRenderController : IDisposable
{
    private static CloudRenderController instance = null;
    private static readonly object obj = new object();

    private MainContainer mainControl;
    private VisualElement rootView;

    private float intervalTime = 0;
    private DownloaderWidget downloaderWidget = null;

    /// <summary>
    /// Paths listed here are deleted on every Update call while they exist; nothing in this class
    /// empties the lists.
    /// </summary>
    public List<string> ClearFileList = new List<string>();
    public List<string> ClearDirList = new List<string>(); 

    private CloudRenderController()
    {

    }

    public static CloudRenderController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new CloudRenderController();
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
        Debug.Log("CloudRenderController Load");
        mainControl = mainView;
        mainControl.RootView.Query<VisualElement>("ResourceLoadingWrap").First().style.display = DisplayStyle.Flex;

        // A repeated Load, such as after a failed download, disposes the old widget before making
        // a new one.
        if (downloaderWidget != null)
        {
            downloaderWidget.Dispose();
        }
        downloaderWidget = new DownloaderWidget();

        string machineUuid = PlayerPrefs.GetString("system_uuid");

        try
        {
            CloudSrv.validMachine(machineUuid, (ResponseHelper res) =>
            {
                Debug.Log("CloudRenderController validMachine:" + machineUuid + ",res:" + res.Text);
                ResultData<CloudMachine> content = JsonUtility.FromJson<ResultData<CloudMachine>>(res.Text);
                // A machine that fails the check only gets an error dialog; the material list is
                // fetched either way.
                if (content.code != 0 || content.data.valid == 0)
                {
                    Toast.ShowDialog("错误", "机器不在白名单中");
                }
                resourceLoadHandle();
            });
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    public void resourceLoadHandle()
    {
        string machineUuid = PlayerPrefs.GetString("system_uuid");
        // This request sends no token; it identifies the machine by its uuid in the query.
        IPromise req = RestClient.Get(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/cloud/materialList?version=2&machine_uuid="+machineUuid,
        }).Then(response =>
        {
            Debug.Log("asset2 resposne:" + response.Text);
            ResultData<AssetLoaderData> content = JsonUtility.FromJson<ResultData<AssetLoaderData>>(response.Text);
            if (content.code == 0)
            {
                string savePath = "";

                downloaderWidget.Init();

                foreach (AssetLoaderItem item in content.data.list)
                {
                    if (item.url == "")
                    {
                        continue;
                    }
                    if (item.type == 1 || item.type == 2)
                    {
                        string baseDir = Application.persistentDataPath + "/aihuman/";
                        savePath = baseDir + item.name;
                        if (!IsInsideFolder(baseDir, savePath))
                        {
                            Debug.LogError("invalid material name:" + item.name);
                            continue;
                        }
                        downloaderWidget.SetDownload("", item.url, savePath, item.size);
                    }
                    else if (item.type == 3)
                    {
                        // Type 3 items go under materialcache/0 in this flow, not directly under
                        // materialcache.
                        string baseDir = Application.persistentDataPath + "/materialcache/0/";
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
        // later failure.
        req.Catch(err =>
        {
            Debug.LogError("unity error:" + err);
            // The loading waits on the list, so it is asked for again after a pause.
            MBSingleton<UICustomUpdater>.Instance.SetTimer(5f, resourceLoadHandle);
        });
    }

    private static bool IsInsideFolder(string baseDir, string path)
    {
        // Same containment test as the cloud live flow: the normalised base ends in one separator
        // and the full path must be strictly longer than it.
        string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
    }

    private void updateLoading()
    {
        VisualElement root = mainControl.RootView;
        root.Query<Label>("ResourceLWPTT2").First().text = downloaderWidget.Progress.ToString() + "%";
        root.Query<VisualElement>("ResourceLWPPTop").First().style.width = new Length(downloaderWidget.Progress, LengthUnit.Percent);
    }

    public void Update()
    {
        // The deletes run before the download check, so they happen even while downloads are in
        // progress.
        foreach(string str in ClearFileList)
        {
            if (File.Exists(str))
                File.Delete(str);
        }
        foreach (string str in ClearDirList)
        {
            if (Directory.Exists(str))
                Directory.Delete(str, true);
        }

        if (!downloaderWidget.Started || !downloaderWidget.Finised)
        {
            downloaderWidget.Update();
            updateLoading();
            return;
        }

        // A failed download restarts the whole Load, including the machine check and a new widget.
        if (downloaderWidget.Failed)
        {
            Instance.Load(mainControl);
            return;
        }

        string machineUuid = PlayerPrefs.GetString("system_uuid");
        intervalTime += Time.deltaTime;
        // intervalTime adds up the frame deltas. At 5 seconds it resets and sends one poll, so at
        // 60 frames per second about 300 frames pass between polls.
        if (intervalTime >= 5f)
        {
            intervalTime = 0;
            CloudSrv.processRenderData(machineUuid, "start", "", "", "", (ResponseHelper res) =>
            {
                Debug.Log("CloudSrv processRenderData:" + res.Text + ",machineUUID:" + machineUuid);
                ResultData<CloudMachine> content = JsonUtility.FromJson<ResultData<CloudMachine>>(res.Text);
                // A studio id of 0 means none is assigned yet, so polling goes on.
                if (content.code == 0 && content.data.studio_id != 0)
                {
                    PlayerPrefs.SetString("studio_id", content.data.studio_id.ToString());
                    mainControl.viewSwitch("liveDetail");
                }
            });
        }
    }

    public void Dispose()
    {
        // Clearing the static field lets the next Instance build a fresh controller, which needs
        // Load again.
        downloaderWidget.Dispose();
        instance = null;
    }
}
