using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the live comments of the room: the comments that arrive on the
/// studio's websocket and their list, the channel the comment crawler reads (live url, proxy,
/// channel type), the presenter's replies waiting to be spoken in text-drive mode, and the
/// interaction types the studio has enabled.
/// </summary>
public class CommentListController
{
    private static CommentListController instance = null;
    private static object obj = new object();

    private const string CHANNEL_DROPDOWN = "CommentSetChannelDropdown";

    /// <summary>
    /// Comments received but not drawn yet; commentContentRefresh draws them.
    /// </summary>
    private Queue<InteractionData> newCommentList = new Queue<InteractionData>();
    /// <summary>
    /// Replies in arrival order, taken one at a time by the realtime text drive.
    /// </summary>
    private Queue<CommentCacheItem> textDriveCommentList = new Queue<CommentCacheItem>();
    private List<LiveChannelData> channelList = new List<LiveChannelData>();
    private List<DropdownData> channelDropdownList = new List<DropdownData>();
    private string channelId = "";

    /// <summary>
    /// The live room whose comments the crawler reads.
    /// </summary>
    public string LiveUrl = "";
    public string ProxyUrl = "";
    /// <summary>
    /// None until the studio's channel is known.
    /// </summary>
    public CommentChannelType commentChannelType = CommentChannelType.None;
    /// <summary>
    /// "1" when the live takes comments and interacts with them.
    /// </summary>
    public string isInteract = "0";
    public IEnumerable<string> interactType = new string[0];

    private CommentListController() { }

    public static CommentListController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new CommentListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Replies waiting to be spoken.
    /// </summary>
    public int TotalComment_TextDrive
    {
        get { return textDriveCommentList.Count; }
    }

    /// <summary>
    /// Takes the live url from the studio and loads its comment settings. Until the settings
    /// arrive, interaction is off and no interaction type is enabled.
    /// </summary>
    public void InitStudioParam(RoomData data)
    {
        LiveUrl = data.live_url;
        ProxyUrl = "";
        isInteract = "0";
        interactType = new string[0];

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/commentSetting?studio_id=" + data.id,
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("commentSetting: " + response.Text);
            ResultData<CommentSettingData> result = JsonUtility.FromJson<ResultData<CommentSettingData>>(response.Text);
            if (result.code == 0)
            {
                isInteract = result.data.is_interact;
                ProxyUrl = result.data.proxy_url;
                interactType = result.data.interact_type;
            }
            else
            {
                CommonUtil.LogError("commentSetting error: " + result.message);
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("commentSetting err: " + err.Message);
        });
    }

    /// <summary>
    /// Keeps the studio's live channel and loads the channel list, which gives the channel its
    /// comment type and fills the channel dropdown of the room.
    /// </summary>
    public void SetChannelId(string channel)
    {
        channelId = channel;
        commentChannelType = CommentChannelType.None;

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/liveChannelList",
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("liveChannelList: " + response.Text);
            ResultData<LiveChannelData[]> result = JsonUtility.FromJson<ResultData<LiveChannelData[]>>(response.Text);
            if (result.code != 0)
            {
                CommonUtil.LogError("liveChannelList error: " + result.message);
                return;
            }
            channelList = new List<LiveChannelData>(result.data);
            channelDropdownList.Clear();
            foreach (LiveChannelData item in channelList)
            {
                channelDropdownList.Add(new DropdownData() { title = item.name, tooltip = item.id });
            }
            channelTypeUpdate();
        }).Catch(err =>
        {
            CommonUtil.LogError("liveChannelList err: " + err.Message);
        });
    }

    /// <summary>
    /// The channel dropdown of the comment settings popup shows the studio's channel.
    /// </summary>
    public void channelDropdownShow()
    {
        LiveChannelData channel = channelList.Find(x => x.id == channelId);
        DropdownController.Instance.dropdownChange(CHANNEL_DROPDOWN, channelId, channel != null ? channel.name : "");
    }

    /// <summary>
    /// Opens the channel list under the popup's dropdown; a pick comes back to changeLiveChannel.
    /// </summary>
    public void channelDropdownClick(ClickEvent evt)
    {
        evt.StopPropagation();
        DropdownController.Instance.dataInit(channelDropdownList, "liveChannel", false);
        DropdownController.Instance.dropdownInit(evt.target as VisualElement, "DropDownWidgetContainer", 0, 0, 0);
    }

    /// <summary>
    /// A channel picked in the dropdown: it takes effect here at once and is saved to the studio.
    /// </summary>
    public void changeLiveChannel(string value, string text)
    {
        channelId = value;
        channelTypeUpdate();
        DropdownController.Instance.dropdownChange(CHANNEL_DROPDOWN, value, text);

        RoomData data = new RoomData();
        data.id = PlayerPrefs.GetString("studio_id");
        data.live_channel = value;
        try
        {
            StudioSrv.updateStudio(data, delegate (ResponseHelper response)
            {
                ResultData resultData = JsonUtility.FromJson<ResultData>(response.Text);
                if (resultData.code != 0)
                {
                    Toast.ShowDialog("操作失败", resultData.message, false);
                }
            });
        }
        catch (Exception)
        {
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false);
        }
    }

    /// <summary>
    /// A channel missing from the list reads no comments.
    /// </summary>
    private void channelTypeUpdate()
    {
        LiveChannelData channel = channelList.Find(x => x.id == channelId);
        commentChannelType = channel != null ? (CommentChannelType)channel.comment_type : CommentChannelType.None;
    }

    /// <summary>
    /// A comment from the studio's websocket. It is drawn on the next refresh; in text-drive mode a
    /// comment that carries the presenter's reply also queues that reply to be spoken.
    /// </summary>
    public void AddComment(InteractionData data)
    {
        newCommentList.Enqueue(data);
        if (RealtimeController.Instance.TextDrive && !string.IsNullOrEmpty(data.reply))
        {
            textDriveCommentList.Enqueue(new CommentCacheItem { cacheId = data.id, content = data.reply });
            iPlayEleLoadingSR("add", data.id);
        }
    }

    /// <summary>
    /// The oldest reply waiting to be spoken. The caller checks TotalComment_TextDrive first.
    /// </summary>
    public CommentCacheItem PopComment_TextDrive()
    {
        return textDriveCommentList.Dequeue();
    }

    /// <summary>
    /// Draws the comments received since the last refresh at the end of the list; a viewer who came
    /// in is welcomed on the welcome bar instead.
    /// </summary>
    public void commentContentRefresh()
    {
        ScrollView commentList = UIName.GetRootView().Query<ScrollView>("LivingCommentList").First();
        while (newCommentList.Count > 0)
        {
            InteractionData data = newCommentList.Dequeue();
            if (data.type == "member")
            {
                welcomeShow(data);
                continue;
            }
            commentList.Add(commentRow(data));
        }
    }

    /// <summary>
    /// 欢迎语: the welcome bar greets the viewer who came in last.
    /// </summary>
    private void welcomeShow(InteractionData data)
    {
        VisualElement welcomeWrap = UIName.GetRootView().Query<VisualElement>("LivingWelcomeWrap").First();
        welcomeWrap.Q<Label>("LivingWelcomeText").text = UILocalization.GetLocalText("欢迎") + data.nickname + UILocalization.GetLocalText("进入直播间");
        welcomeWrap.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// One row: nickname, text, the reply button and the mark shown while its reply waits to be
    /// spoken. The row's tooltip is the comment id.
    /// </summary>
    private VisualElement commentRow(InteractionData data)
    {
        VisualElement row = new VisualElement();
        row.name = "LivingCommentItem";
        row.tooltip = data.id;

        Label nickname = new Label(data.nickname);
        nickname.name = "LivingCommentName";
        row.Add(nickname);

        Label content = new Label(data.content);
        content.name = "LivingCommentText";
        row.Add(content);

        Label replyBtn = new Label(UILocalization.GetLocalText("回复"));
        replyBtn.name = "LivingCommentReply";
        replyBtn.AddToClassList("cursor-click");
        replyBtn.RegisterCallback<ClickEvent, InteractionData>(commentReplyClickHandle, data);
        row.Add(replyBtn);

        VisualElement loading = new VisualElement();
        loading.name = "LivingCommentLoading";
        bool waiting = false;
        foreach (CommentCacheItem item in textDriveCommentList.ToArray())
        {
            if (item.cacheId == data.id)
            {
                waiting = true;
            }
        }
        loading.style.display = waiting ? DisplayStyle.Flex : DisplayStyle.None;
        row.Add(loading);
        return row;
    }

    /// <summary>
    /// Picks the comment as the reply target: the next text sent from the comment input goes out
    /// as the answer to it. The input gets the "nickname:" prefix, which the send handler strips.
    /// </summary>
    private void commentReplyClickHandle(ClickEvent evt, InteractionData data)
    {
        evt.StopPropagation();
        RoomController.Instance.commentIPlayReplayId = data.id;
        TextField commentInput = UIName.GetRootView().Query<TextField>("LivingVCIpt").First();
        commentInput.value = data.nickname + ":";
    }

    /// <summary>
    /// Shows ("add") or hides ("del") the waiting mark of the comment rows with that id.
    /// </summary>
    public void iPlayEleLoadingSR(string op, string id)
    {
        ScrollView commentList = UIName.GetRootView().Query<ScrollView>("LivingCommentList").First();
        foreach (VisualElement row in commentList.Children())
        {
            if (row.tooltip == id)
            {
                row.Query<VisualElement>("LivingCommentLoading").First().style.display = op == "add" ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }
    }

    /// <summary>
    /// 弹幕自动滚动到底部
    /// </summary>
    public void livingCommentScrollBottom()
    {
        ScrollView commentList = UIName.GetRootView().Query<ScrollView>("LivingCommentList").First();
        if (commentList.childCount > 0)
        {
            commentList.ScrollTo(commentList[commentList.childCount - 1]);
        }
    }

    /// <summary>
    /// Drops every comment, drawn or waiting, every reply waiting to be spoken, and the reply
    /// target.
    /// </summary>
    public void clearComment()
    {
        newCommentList.Clear();
        textDriveCommentList.Clear();
        UIName.GetRootView().Query<ScrollView>("LivingCommentList").First().Clear();
        RoomController.Instance.commentIPlayReplayId = "";
    }
}
