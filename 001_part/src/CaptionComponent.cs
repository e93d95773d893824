using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The caption element (字幕, Prefab/CaptionText): it shows the subtitle of the time the room's
/// clock has reached. It follows the "UIEventTrigger" channel: PreviewStart starts the captions,
/// Subtitle_Update (seconds) moves them on while playing, Subtitle_Stop, PreviewStop and
/// VideoExportEnd stop them. Stopped, it shows the subtitle of time 0, so the element can be seen
/// and placed while editing.
/// </summary>
public class CaptionComponent : UIControllBase
{
    /// <summary>
    /// True while a preview or an export plays the captions.
    /// </summary>
    public static bool IsPlaying { get; set; }

    private float currentTime;
    private Text captionText;

    protected override void Awake()
    {
        base.Awake();
        Singleton<EventManager>.Instance.Register("UIEventTrigger", SubtitleEvent, null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<EventManager>.Instance.UnRegister("UIEventTrigger", SubtitleEvent);
    }

    protected override void InitLoadData(UnitData modeule)
    {
        base.InitLoadData(modeule);
        captionText = GetComponentInChildren<Text>();
    }

    /// <summary>
    /// Shows the subtitle of the current time, broken into lines of the element's width.
    /// </summary>
    public void UpdateSubtitles()
    {
        string content = "";
        float timeMs = currentTime * 1000;
        foreach (VoiceData row in SubtitleController.Instance.SubtitleList)
        {
            if (timeMs >= row.start_time && timeMs < row.end_time)
            {
                content = row.content;
                break;
            }
        }
        UITools.AutoBreakLine(captionText, content, currentTrans.GetComponent<RectTransform>().sizeDelta.x);
    }

    private void SubtitleEvent(object[] param)
    {
        switch ((UIEventType)param[0])
        {
            case UIEventType.PreviewStart:
                IsPlaying = true;
                currentTime = 0;
                UpdateSubtitles();
                break;
            case UIEventType.Subtitle_Update:
                if (IsPlaying)
                {
                    currentTime = (float)param[1];
                    UpdateSubtitles();
                }
                break;
            case UIEventType.Subtitle_Stop:
            case UIEventType.PreviewStop:
            case UIEventType.VideoExportEnd:
                IsPlaying = false;
                currentTime = 0;
                UpdateSubtitles();
                break;
        }
    }
}
