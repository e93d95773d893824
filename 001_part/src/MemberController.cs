using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;

/// <summary>
/// Process-wide singleton for the user's membership: the synthesis duration (minutes) that is
/// left, and what happens when a voice cannot be made because it is used up.
/// </summary>
public class MemberController
{
    private static MemberController instance = null;
    private static object obj = new object();

    /// <summary>
    /// Minutes left, as the server gives them; empty until loaded.
    /// </summary>
    private string duration = "";

    private MemberController() { }

    public static MemberController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new MemberController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads the duration left when the room opens.
    /// </summary>
    public void durationProcInit()
    {
        durationLoad(null);
    }

    /// <summary>
    /// The server refused a voice for the duration limit (createVoice code 301 / 302): the duration
    /// is loaded again and the user is told how much is left.
    /// </summary>
    public void durationProc()
    {
        durationLoad(() =>
        {
            Toast.ShowDialog("提示", string.Format(UILocalization.GetLocalText("合成时长不足(剩余{0}分钟)，请续费后再试"), duration));
        });
    }

    private void durationLoad(Action loaded)
    {
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/user/memberDuration",
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("memberDuration: " + response.Text);
            ResultData<string> result = JsonUtility.FromJson<ResultData<string>>(response.Text);
            if (result.code == 0)
            {
                duration = result.data;
            }
            else if (result.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
                return;
            }
            if (loaded != null)
            {
                loaded();
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("memberDuration err: " + err.Message);
        });
    }
}
