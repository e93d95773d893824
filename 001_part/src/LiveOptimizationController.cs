using System.Collections.Generic;
using Proyecto26;
using UnityEngine;

/// <summary>
/// Process-wide singleton for the smart talk of a live (智能话术): lines loaded when the live starts,
/// which the presenter says one after the other, one every SCRIPT_INTERVAL seconds of live time, as
/// if the host had typed them.
/// </summary>
public class LiveOptimizationController
{
    private static LiveOptimizationController instance = null;
    private static object obj = new object();

    /// <summary>
    /// Seconds of live time between two lines.
    /// </summary>
    private const float SCRIPT_INTERVAL = 60f;

    private string[] scriptList = new string[0];
    private int scriptIndex;
    private float scriptTime;

    private LiveOptimizationController() { }

    public static LiveOptimizationController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new LiveOptimizationController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads the studio's lines at the start of a live; the first one is said SCRIPT_INTERVAL
    /// seconds later.
    /// </summary>
    public void getRandomScript()
    {
        scriptList = new string[0];
        scriptIndex = 0;
        scriptTime = 0;

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/optimizationScript?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("optimizationScript: " + response.Text);
            ResultData<string[]> result = JsonUtility.FromJson<ResultData<string[]>>(response.Text);
            if (result.code == 0)
            {
                scriptList = result.data;
            }
            else
            {
                CommonUtil.LogError("optimizationScript error: " + result.message);
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("optimizationScript err: " + err.Message);
        });
    }

    /// <summary>
    /// Ticked every frame of the live. When a line is due it is sent on the studio's websocket as
    /// the host's insert (interact.direct), and the lines start over after the last one. With no
    /// websocket the line is skipped.
    /// </summary>
    public void Update()
    {
        if (scriptList.Length == 0)
        {
            return;
        }
        scriptTime += Time.deltaTime;
        if (scriptTime < SCRIPT_INTERVAL)
        {
            return;
        }
        scriptTime = 0;
        string content = scriptList[scriptIndex];
        scriptIndex = (scriptIndex + 1) % scriptList.Length;

        if (MainContainer.Instance.BestHttpWs.getWebSocket())
        {
            WebsocketStruct websocketData = new WebsocketStruct();
            websocketData.cmd = "interact.direct";
            websocketData.data = new WebsocketStructData();
            websocketData.data.studio_id = PlayerPrefs.GetString("studio_id");
            websocketData.data.type = "20";
            websocketData.data.interact_id = "";
            websocketData.data.content = content;
            websocketData.data.token = PlayerPrefs.GetString("token");
            websocketData.ext = new WebsocketStructExt();
            websocketData.ext.title = UILocalization.GetLocalText("插播");
            MainContainer.Instance.BestHttpWs.send(websocketData);
        }
    }
}
