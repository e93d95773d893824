/*
 * modifySpeaker does all its work in the GET callback. On code 0 it compares the studio_spkid
 * saved in PlayerPrefs with the ids in the list. Only when the list is non-empty and lacks that id
 * does it rewrite, in this order, the PlayerPrefs keys, the LiveASWMText label and the server
 * record.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the speakers (voices) of the studio's language.
/// </summary>
public class SpeakerListController
{
    private static SpeakerListController instance = null;
    private static object obj = new object();

    /// <summary>
    /// The constructor is private, so Instance is the only way to get an instance.
    /// </summary>
    private SpeakerListController() { }

    public static SpeakerListController Instance
    {
        get
        {
            lock (obj)
            {
                // The check runs inside the lock, so two threads cannot each create an instance.
                if (instance == null)
                {
                    instance = new SpeakerListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// The studio's language has changed: loads that language's speakers. A studio speaker that
    /// does not speak the language is replaced by the language's first speaker, which is shown and
    /// saved to the studio.
    /// </summary>
    public void modifySpeaker(string lang)
    {
        // lang goes into the query string as given, without escaping.
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/voice/speakerList?lang=" + lang,
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("speakerList: " + response.Text);
            ResultData<SpeakerData[]> result = JsonUtility.FromJson<ResultData<SpeakerData[]>>(response.Text);
            // A non-zero code shows the server's message and changes nothing.
            if (result.code != 0)
            {
                Toast.ShowDialog("提示", result.message);
                return;
            }
            List<SpeakerData> speakerList = new List<SpeakerData>(result.data);
            string spkId = PlayerPrefs.GetString("studio_spkid");
            // For example, a saved id "a" with list ids "b" and "c" picks "b". If "a" were in the
            // list, nothing would change.
            if (speakerList.Count == 0 || speakerList.Exists(x => x.id == spkId))
            {
                return;
            }

            SpeakerData speaker = speakerList[0];
            // Both id keys and both name keys take the new speaker.
            PlayerPrefs.SetString("studio_spkid", speaker.id);
            PlayerPrefs.SetString("studio_presave_spkid", speaker.id);
            PlayerPrefs.SetString("studio_spkname", speaker.name);
            PlayerPrefs.SetString("studio_spkname_tmp", speaker.name);
            // 发音人/主播
            UIName.GetRootView().Query<Label>("LiveASWMText").First().text = speaker.name;

            RoomData data = new RoomData();
            data.id = PlayerPrefs.GetString("studio_id");
            data.spk_id = speaker.id;
            data.spk_name = speaker.name;
            try
            {
                StudioSrv.updateStudio(data, delegate (ResponseHelper res)
                {
                    // A failed update only shows a dialog. PlayerPrefs and the label keep the new
                    // speaker.
                    ResultData resultData = JsonUtility.FromJson<ResultData>(res.Text);
                    if (resultData.code != 0)
                    {
                        Toast.ShowDialog("操作失败", "更改发音人失败", false);
                    }
                });
            }
            catch (Exception)
            {
                Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false);
            }
        }).Catch(err =>
        {
            // A failed list request is only logged, and no dialog is shown.
            CommonUtil.LogError("speakerList err: " + err.Message);
        });
    }
}
