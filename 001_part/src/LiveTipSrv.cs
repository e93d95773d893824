using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;

/// <summary>
/// The tips shown before a live is created.
/// </summary>
public static class LiveTipSrv
{
    /// <summary>
    /// The creation tips of the current studio for a tip type, handed on as text. A failed request
    /// or a non-zero code is only logged, and no tips are shown.
    /// </summary>
    public static void createTips(string type, Action<string> cb)
    {
        RequestHelper req = StudioSrv.get("/internal/studio/createTips", new Dictionary<string, string>
        {
            { "studio_id", PlayerPrefs.GetString("studio_id") },
            { "type", type }
        });
        RestClient.Request(req).Then(response =>
        {
            ResultData<LiveTipData> result = JsonUtility.FromJson<ResultData<LiveTipData>>(response.Text);
            if (result.code == 0)
            {
                cb(result.data.tips);
            }
            else
            {
                CommonUtil.LogError("LiveTipSrv.createTips: " + response.Text);
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("LiveTipSrv.createTips: " + err.Message);
        });
    }
}
