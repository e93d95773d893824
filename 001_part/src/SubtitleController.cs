using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Process-wide singleton with the subtitles of the studio for preview and export: the voice rows
/// of one page or of all pages, each with its text and its start and end on the playback clock
/// (start_time, end_time, in milliseconds). Captions (unit type 10) read them from SubtitleList and
/// are told to refresh when a new list is in.
/// </summary>
public class SubtitleController
{
    private static SubtitleController instance = null;
    private static object obj = new object();

    private List<VoiceData> subtitleList = new List<VoiceData>();

    private SubtitleController() { }

    public static SubtitleController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new SubtitleController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// The subtitles of the last list loaded, in playback order.
    /// </summary>
    public List<VoiceData> SubtitleList
    {
        get { return subtitleList; }
    }

    /// <summary>
    /// Loads the subtitles of a page, or of every page when pageId is empty, then has every caption
    /// on the canvas refresh from them. A failed load keeps the previous list.
    /// </summary>
    public void getSubtitleList(string pageId = "")
    {
        string studioId = PlayerPrefs.GetString("studio_id");
        StudioSrv.studioVoiceList(studioId, pageId, response =>
        {
            CommonUtil.LogInfo("getSubtitleList: " + response.Text);
            ResultData<VoiceData[]> result = JsonUtility.FromJson<ResultData<VoiceData[]>>(response.Text);
            if (result.code != 0)
            {
                CommonUtil.LogError("getSubtitleList error: " + result.message);
                return;
            }
            subtitleList = new List<VoiceData>(result.data);
            subtitleList.Sort((a, b) => a.start_time.CompareTo(b.start_time));

            foreach (UnitDataPro item in Singleton<ServerDataControll>.Instance._allCreatObj.Values)
            {
                // 字幕
                if (item.number == 10 && item.newObj != null)
                {
                    item.newObj.GetComponent<CaptionComponent>().UpdateSubtitles();
                }
            }
        });
    }
}
