using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the realtime live session of the room: it asks the server for the
/// realtime presenter stream, waits until the stream is up, recreates it when the realtime link is
/// lost and closes it when the live ends.
/// </summary>
public class LiveController
{
    private static LiveController instance = null;
    private static object obj = new object();

    /// <summary>
    /// The stream status is asked for at most once per this many seconds while it is awaited.
    /// </summary>
    private const float STATUS_CHECK_INTERVAL = 3f;
    /// <summary>
    /// A failed recreation is tried again after this many seconds.
    /// </summary>
    private const float RECREATE_RETRY_TIME = 5f;
    private float statusCheckTime;

    /// <summary>
    /// Set while a created stream is not up yet; RoomController then calls Update every frame.
    /// </summary>
    public bool RealtimeStatusCheck;

    /// <summary>
    /// True while the room has a realtime stream; voices created meanwhile are made for the stream.
    /// </summary>
    public bool SupportRealtime { get; set; }

    private LiveController() { }

    public static LiveController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new LiveController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// A newly opened room waits for no stream.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        RealtimeStatusCheck = false;
        statusCheckTime = 0;
    }

    /// <summary>
    /// 创建直播功能初始化: a new room has no realtime stream until realtimeCreate makes one.
    /// </summary>
    public void createLiveInit()
    {
        SupportRealtime = false;
    }

    /// <summary>
    /// Asks the server for the realtime stream once the voices are ready. The room leaves the voice
    /// download and waits (status "init"); the loading screen stays up until the stream is up
    /// (Update) or the creation fails.
    /// </summary>
    public void realtimeCreate()
    {
        RoomController.Instance.ViewSwitch("init");
        string studioId = PlayerPrefs.GetString("studio_id");
        RestClient.Request(realtimeCreateRequest(studioId)).Then(response =>
        {
            CommonUtil.LogInfo("realtimeCreate: " + response.Text);
            ResultData result = JsonUtility.FromJson<ResultData>(response.Text);
            if (result.code == 0)
            {
                SupportRealtime = true;
                statusCheckTime = 0;
                RealtimeStatusCheck = true;
            }
            else if (result.code == 403)
            {
                Loading.Close();
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Loading.Close();
                Toast.ShowDialog("提示", result.message);
                RoomController.Instance.ViewSwitch("main");
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("realtimeCreate err: " + err.Message);
            Loading.Close();
            Toast.ShowDialog("网络异常", "网络连接失败，请检查网络设置");
            RoomController.Instance.ViewSwitch("main");
        });
    }

    /// <summary>
    /// Polls the stream status while RealtimeStatusCheck is set. Status "1" means the stream is up:
    /// the room is opened again as a realtime live, which starts once its materials are loaded.
    /// Status "2" means the stream failed. A creation cancelled from the loading screen closes the
    /// stream instead.
    /// </summary>
    public void Update()
    {
        if (RoomController.Instance.RealtimeInitCancel)
        {
            closeRealtimeStream();
            return;
        }
        statusCheckTime += Time.deltaTime;
        if (statusCheckTime < STATUS_CHECK_INTERVAL)
        {
            return;
        }
        statusCheckTime = 0;
        StudioSrv.studioStreamStatus(PlayerPrefs.GetString("studio_id"), res =>
        {
            // An answer that arrives after the wait has ended changes nothing.
            if (!RealtimeStatusCheck || res.code != 0)
            {
                return;
            }
            if (res.data.status == "1")
            {
                RealtimeStatusCheck = false;
                RoomController.Instance.RealtimeLiving = true;
                MainContainer.Instance.viewSwitch("liveDetail", "");
            }
            else if (res.data.status == "2")
            {
                closeRealtimeStream();
                Loading.Close();
                Toast.ShowDialog("提示", "实时数字人创建失败，请稍后再试");
                RoomController.Instance.ViewSwitch("main");
            }
        });
    }

    /// <summary>
    /// The realtime link was lost (RealtimeController has closed it): the stream is created again,
    /// then the link and the presenter player are started on it and the reconnect request is
    /// cleared. On failure the lock is released after a while, so the next check tries again.
    /// </summary>
    public void reRealtimeCreate()
    {
        string studioId = PlayerPrefs.GetString("studio_id");
        RestClient.Request(realtimeCreateRequest(studioId)).Then(response =>
        {
            CommonUtil.LogInfo("reRealtimeCreate: " + response.Text);
            ResultData result = JsonUtility.FromJson<ResultData>(response.Text);
            if (result.code == 0)
            {
                RoomController.Instance.reConnectRealtime = false;
                RoomController.Instance.reConnectRealtimeLock = false;
                RealtimeController.Instance.wssInit();
                UICanvasManagerInit.Instance.UpdateHumanUrl();
            }
            else
            {
                CommonUtil.LogError("reRealtimeCreate error: " + result.message);
                recreateRetry();
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("reRealtimeCreate err: " + err.Message);
            recreateRetry();
        });
    }

    private void recreateRetry()
    {
        MBSingleton<UICustomUpdater>.Instance.SetTimer(RECREATE_RETRY_TIME, () =>
        {
            RoomController.Instance.reConnectRealtimeLock = false;
        });
    }

    /// <summary>
    /// Ends the wait and tells the server to close the studio's realtime stream.
    /// </summary>
    public void closeRealtimeStream()
    {
        RealtimeStatusCheck = false;
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/realtimeClose",
            Method = "POST",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = new Dictionary<string, string> {
                { "studio_id", PlayerPrefs.GetString("studio_id") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("realtimeClose: " + response.Text);
        }).Catch(err =>
        {
            CommonUtil.LogError("realtimeClose err: " + err.Message);
        });
    }

    private RequestHelper realtimeCreateRequest(string studioId)
    {
        return new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/realtimeCreate",
            Method = "POST",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = new Dictionary<string, string> {
                { "studio_id", studioId }
            }
        };
    }
}
