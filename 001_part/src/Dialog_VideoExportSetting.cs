using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Export settings: the resolution ("1080P", "720P" or "480P") and the folder the video is saved
/// in. Confirm stores both in PlayerPrefs, where the export reads them, then runs the caller's
/// export callback.
/// </summary>
public class Dialog_VideoExportSetting : Dialog_Base
{
    public const string VIEW = "UI/Uxml2/Widgets/Room/VideoExportSetting";

    private EventCallback<ClickEvent> exportCallback;
    private string resolution;

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        // Each child of the option row carries its resolution in the tooltip.
        foreach (VisualElement option in SelfView.Q<VisualElement>("VideoExportResolution").Children())
        {
            option.RegisterCallback<ClickEvent>(resolutionClick);
        }
        //取消
        SelfView.Q<Label>("VideoExportCancel").RegisterCallback<ClickEvent>(cancelClick);
        //导出
        SelfView.Q<Label>("VideoExportConfirm").RegisterCallback<ClickEvent>(confirmClick);
        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        exportCallback = (EventCallback<ClickEvent>)param;
        // A preview stores "480P", so the last stored value is offered; with none, 1080P.
        resolution = PlayerPrefs.GetString("video_export_resolution");
        if (resolution == "")
        {
            resolution = "1080P";
        }
        resolutionSelect();
        SelfView.Q<TextField>("VideoExportSavePath").value = PlayerPrefs.GetString("video_save_path");
    }

    private void resolutionSelect()
    {
        foreach (VisualElement option in SelfView.Q<VisualElement>("VideoExportResolution").Children())
        {
            option.EnableInClassList("active", option.tooltip == resolution);
        }
    }

    private void resolutionClick(ClickEvent evt)
    {
        evt.StopPropagation();
        resolution = (evt.currentTarget as VisualElement).tooltip;
        resolutionSelect();
    }

    private void cancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    /// <summary>
    /// An empty path is stored as it is: the export then writes to its Captures folder.
    /// </summary>
    private void confirmClick(ClickEvent evt)
    {
        evt.StopPropagation();
        PlayerPrefs.SetString("video_export_resolution", resolution);
        PlayerPrefs.SetString("video_save_path", SelfView.Q<TextField>("VideoExportSavePath").value);
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
        exportCallback(evt);
    }
}
