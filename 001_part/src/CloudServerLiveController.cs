/*
 * Waits for the server to give this machine a live studio, then starts the cloud live session.
 * Load clears the stored token, turns on api_takeover and takeover_stream, and checks the machine
 * with the server. Update deletes any queued paths and asks getLivingData every 2 seconds. Once a
 * studio id arrives, it stores the token, studio, push address and server, opens a registering
 * BestHttpWebSocket on MainContainer and switches to the cloudlive view. Update never checks the
 * downloader, so polling starts with the first Update call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

using System.IO;

using Proyecto26;
using RSG;

public class CloudServerLiveController : IDisposable
{
    private static CloudServerLiveController instance = null;
    private static readonly object obj = new object();

    private MainContainer mainControl;
    private VisualElement rootView;

    private float intervalTime = 0;

    private DownloaderWidget downloaderWidget = null;

    public List<string> ClearFileList = new List<string>();
    public List<string> ClearDirList = new List<string>(); 

    private CloudServerLiveController()
    {

    }

    public static CloudServerLiveController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new CloudServerLiveController();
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
        CommonUtil.LogInfo("CloudServerLiveController Load");
        mainControl = mainView;
        mainControl.RootView.Query<VisualElement>("ResourceLoadingWrap").First().style.display = DisplayStyle.Flex;

        if (downloaderWidget != null)
        {
            downloaderWidget.Dispose();
        }
        downloaderWidget = new DownloaderWidget();

        string machineUuid = PlayerPrefs.GetString("system_uuid");
        // The token is cleared so that only the one received from getLivingData reaches the socket
        // registration.
        PlayerPrefs.SetString("token", "");
        // With api_takeover at 1, BestHttpWebSocket treats studioStart and studioEnd frames as
        // takeover start and end.
        PlayerPrefs.SetInt("api_takeover", 1);
        PlayerPrefs.SetInt("takeover_stream", 1);
        try
        {
            CloudSrv.validMachine(machineUuid, (ResponseHelper res) =>
            {
                CommonUtil.LogInfo("CloudServerLiveController validMachine:" + machineUuid + ",res:" + res.Text);
                ResultData<CloudMachine> content = JsonUtility.FromJson<ResultData<CloudMachine>>(res.Text);
                // A machine that fails the check only gets an error dialog; the flow carries on
                // either way.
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
    }

    private void updateLoading()
    {
        VisualElement root = mainControl.RootView;
        root.Query<Label>("ResourceLWPTT2").First().text = downloaderWidget.Progress.ToString() + "%";
        root.Query<VisualElement>("ResourceLWPPTop").First().style.width = new Length(downloaderWidget.Progress, LengthUnit.Percent);
    }

    public void Update()
    {
        // Listed paths are deleted on every call while they exist; the lists are not emptied here.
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

        
        intervalTime += Time.deltaTime;
        // Polls every 2 seconds of summed frame time. Each poll that finds a studio repeats the
        // whole setup below.
        if (intervalTime >= 2f)
        {
            intervalTime = 0;
            CloudSrv.getLivingData((ResponseHelper res) =>
            {
                CommonUtil.LogInfo("CloudServerLive.getLivingData");
                ResultData<CloudLiveStudio> content = JsonUtility.FromJson<ResultData<CloudLiveStudio>>(res.Text);
                if (content.code == 0 && content.data.studio_id != 0)
                {
                    CommonUtil.LogDebug("CloudServerLive studio_id:" + content.data.studio_id.ToString());
                    // These preferences are what the rest of the session reads: OnOpen sends this
                    // token, and CloudLiveController.Update waits for takeover_studio to be above
                    // 0.
                    PlayerPrefs.SetString("token", content.data.token);
                    PlayerPrefs.SetInt("takeover_studio", content.data.studio_id);
                    PlayerPrefs.SetString("takeover_streamaddr", content.data.push_url);
                    PlayerPrefs.SetString("takeover_stream_server", content.data.server);
                    PlayerPrefs.SetString("video_export_resolution", "720P");

                    // The socket wrapper is created and bound to the container once; later polls
                    // reuse it.
                    if (mainControl.BestHttpWs == null)
                    {
                        mainControl.BestHttpWs = new BestHttpWebSocket();
                        mainControl.BestHttpWs.initPre(mainControl);
                    }
                    string unionid = PlayerPrefs.GetString("unionid");
                    string wssAddress = CommonUtil.API_WEBSOCKET_HOST + "?unionid=" + unionid;
                    // register true makes OnOpen send the user.mainRelation frame. If the previous
                    // socket is not yet closed, init logs and keeps that socket.
                    mainControl.BestHttpWs.init(wssAddress, true);
                    CommonUtil.LogDebug("CloudServerLive init");
                    // Marks this session as started by the server-driven flow before leaving for
                    // the cloudlive view.
                    PlayerPrefs.SetInt("cloudserver_takeover", 1);
                    mainControl.viewSwitch("cloudlive", "");

                }
            });
        }
    }

    public void Dispose()
    {
        // Clearing the static field lets the next Instance build a fresh controller.
        downloaderWidget.Dispose();
        instance = null;
    }
}
