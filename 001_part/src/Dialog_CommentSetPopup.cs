using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Comment settings of the live room: the channel the comments come in through (its dropdown is
/// CommentListController's, which saves a pick at once), the live url the crawler opens and, for the
/// proxy channel, the proxy url. Saving stores the url on the server and lays the room out again
/// through RoomController.OnLivingSetingSave.
/// </summary>
public class Dialog_CommentSetPopup : Dialog_Base
{
    public const string VIEW = "UI/Uxml/CommentSetPopup";

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //关闭
        SelfView.Q<VisualElement>("CommentSetClose").RegisterCallback<ClickEvent>(closeClick);
        //评论渠道
        SelfView.Q<VisualElement>("CommentSetChannelDropdown").Q<VisualElement>("DropdownWidgetMask").RegisterCallback<ClickEvent>(CommentListController.Instance.channelDropdownClick);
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
        CommentListController.Instance.channelDropdownShow();
        SelfView.Q<TextField>("CommentSetUrlIpt").value = CommentListController.Instance.LiveUrl ?? "";
        SelfView.Q<TextField>("CommentSetProxyIpt").value = CommentListController.Instance.ProxyUrl ?? "";
    }

    private void closeClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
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
            // With interaction on and a channel that has comments, the popup stays open while the
            // crawler starts; the room closes it once the crawler is up
            // (RoomController.websocketExeSetupSuccess).
            if (CommentListController.Instance.isInteract != "1" || channelType == CommentChannelType.None)
            {
                MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
            }
            RoomController.Instance.OnLivingSetingSave();
        });
    }
}
