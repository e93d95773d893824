using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Comment settings of the live room: the channel the comments come in through, the live url the
/// crawler opens and, for the proxy channel, the proxy url. Saving stores url and channel on the
/// server and lays the room out again through RoomController.OnLivingSetingSave.
/// </summary>
public class Dialog_CommentSetPopup : Dialog_Base
{
    public const string VIEW = "UI/Uxml/CommentSetPopup";

    /// <summary>
    /// The channel options; the value of each is the number of its CommentChannelType.
    /// </summary>
    private static readonly Dictionary<CommentChannelType, string> channelTitles = new Dictionary<CommentChannelType, string>()
    {
        { CommentChannelType.UrlAndProxy, "直播地址+代理" },
        { CommentChannelType.OnlyUrl, "直播地址" },
        { CommentChannelType.None, "不接入评论" },
    };

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //关闭
        SelfView.Q<VisualElement>("CommentSetClose").RegisterCallback<ClickEvent>(closeClick);
        //评论渠道
        SelfView.Q<VisualElement>("CommentSetChannelDropdown").Q<VisualElement>("DropdownWidgetMask").RegisterCallback<ClickEvent>(channelDropdownClick);
        //保存
        SelfView.Q<Label>("CommentSetSave").RegisterCallback<ClickEvent>(saveClick);
        return true;
    }

    /// <summary>
    /// Fills the fields from CommentListController, which holds the room's current settings.
    /// </summary>
    public override void Show(object param)
    {
        base.Show(param);
        CommentChannelType channelType = CommentListController.Instance.commentChannelType;
        DropdownController.Instance.dropdownChange("CommentSetChannelDropdown", ((int)channelType).ToString(), channelTitles[channelType]);
        SelfView.Q<TextField>("CommentSetUrlIpt").value = CommentListController.Instance.LiveUrl ?? "";
        SelfView.Q<TextField>("CommentSetProxyIpt").value = CommentListController.Instance.ProxyUrl ?? "";
    }

    private void closeClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    /// <summary>
    /// Opens the shared dropdown; a pick goes to CommentListController.changeLiveChannel (type
    /// "liveChannel").
    /// </summary>
    private void channelDropdownClick(ClickEvent evt)
    {
        evt.StopPropagation();
        List<DropdownData> dataList = new List<DropdownData>();
        foreach (KeyValuePair<CommentChannelType, string> item in channelTitles)
        {
            dataList.Add(new DropdownData { title = item.Value, tooltip = ((int)item.Key).ToString() });
        }
        DropdownController.Instance.dataInit(dataList, "liveChannel", false);
        DropdownController.Instance.dropdownInit(evt.target as VisualElement, "DropDownWidgetContainer", 0, 0, 0);
    }

    private void saveClick(ClickEvent evt)
    {
        evt.StopPropagation();
        string liveUrl = SelfView.Q<TextField>("CommentSetUrlIpt").value;
        string proxyUrl = SelfView.Q<TextField>("CommentSetProxyIpt").value;
        CommentChannelType channelType = CommentListController.Instance.commentChannelType;
        // The crawler opens the live url, so every channel but None needs one.
        if (channelType != CommentChannelType.None && liveUrl.Length == 0)
        {
            Toast.ShowDialog("提示", "请输入直播地址");
            return;
        }

        RoomData param = new RoomData();
        param.id = PlayerPrefs.GetString("studio_id");
        param.live_url = liveUrl;
        param.live_channel = ((int)channelType).ToString();
        StudioSrv.updateStudio(param, (response) =>
        {
            var result = JsonUtility.FromJson<ResultData>(response.Text);
            if (result.code != 0)
            {
                Toast.ShowDialog("操作失败", result.message);
                return;
            }
            CommentListController.Instance.LiveUrl = liveUrl;
            CommentListController.Instance.ProxyUrl = proxyUrl;
            PlayerPrefs.SetString("studio_live_url", liveUrl);
            // With interaction on, the popup stays open while the crawler starts; the room closes
            // it once the crawler is up (RoomController.websocketExeSetupSuccess).
            if (CommentListController.Instance.isInteract != "1")
            {
                MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
            }
            RoomController.Instance.OnLivingSetingSave();
        });
    }
}
