global using UIEventType = VO.UIEventType;

namespace VO
{
    /// <summary>
    /// Events sent on the "UIEventTrigger" channel; the global name UIEventType stands for it too.
    /// </summary>
    public enum UIEventType
    {
        VideoExportEnd,
        Subtitle_Stop,
        Subtitle_Update,
        PreviewStart,
        PreviewStop,
        VideoExportStart,
        LiveStatusPause,
        LiveStatusResume,
        ChangePos,
        OnDemandStart,
        OnDemandStop,
    }
}
