using System.Net.WebSockets;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// On-demand scenes and the offline video, driven as the host drives them: an on-demand scene made
/// and edited in its dialog (name, keyword, duration, online time, AI switch), a viewer's comment
/// naming its keyword inserting it into the running live, and a local video picked in the video
/// dialog, checked (size, codec by the ffprobe stand-in), uploaded and added as a unit.
/// </summary>
public class OnDemandTests : PlayerTest
{
    public override void Dispose()
    {
        StopLive();
        base.Dispose();
    }

    private static ScrollView List(string name)
    {
        return Room.Root.Q<ScrollView>(name);
    }

    private static OnDemandData Config(string studioId, string pageId)
    {
        return Room.Answer<OnDemandData>(cb => StudioSrv.getOnDemandSceneConfig(studioId, pageId, cb)).data;
    }

    private static UnitData[] Videos(string studioId)
    {
        return Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studioId, cb)).data
            .SelectMany(page => page.unit_list).Where(unit => unit.unit_type == "6").ToArray();
    }

    /// <summary>The message dialog once it shows (title and content), closed with 确定.</summary>
    private static (string, string) Message()
    {
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Dialog("WMContent"))));
        var message = (Room.Dialog("WMTitle").text, Room.Dialog("WMContent").text);
        Player.Input("click WMOK");
        return message;
    }

    /// <summary>A WebM file whose video track names the codec id (V_VP8, V_VP9).</summary>
    private static string WebM(string dir, string name, string codecId)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, new byte[] { 0x1A, 0x45, 0xDF, 0xA3 }.Concat(Encoding.ASCII.GetBytes("webm" + codecId)).ToArray());
        return path;
    }

    [Fact]
    public void AnOnDemandSceneIsCreatedAndEditedWithItsKeywordTimingAndAiSwitch()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        // Made with AI auto-play on: the server keeps its settings and its row shows the AI marker.
        Player.Input("click LiveMLTTab 2", "click LiveMLOnLAdd", "type OnDemandWMTIpt 秒杀专场", "click OnDemandWMOIcon",
            "type OnDemandWMRTIpt 00:05", "type OnDemandWMRTNIpt 20:30", "type OnDemandWMKIpt 秒杀", "click OnDemandWMOOk");
        Assert.True(Player.FramesUntil(() => List("LiveMLOnList").childCount == 3 && !Player.Displayed(Room.Dialog("LoadingText"))));
        VisualElement row = List("LiveMLOnList")[1];
        string pageId = row.Q<VisualElement>("LiveMLLRow").tooltip;
        OnDemandData made = Config(studio.id, pageId);
        Assert.Equal(("秒杀专场", "秒杀", "00:05", "20:30", "1"), (made.title, made.keyword, made.oncmd_minute, made.oncmd_time, made.oncmd));
        Assert.Equal("秒杀专场", row.Q<Label>("LiveMLLRODNText").text);
        Assert.True(Player.Displayed(row.Q<VisualElement>("LiveMLLRAi")));

        // Edited: the dialog opens with the saved settings; renamed, AI off, another keyword and
        // duration.
        Player.Input("click LiveMLLRMain 2", "enter LiveMLLRow 2", "click LiveMLLRConfig");
        Assert.True(Player.FramesUntil(() => Room.Dialog("OnDemandWMText")?.text == "编辑点播场景" && !Player.Displayed(Room.Dialog("LoadingText"))));
        Assert.Equal(("00:05", "20:30"), (Room.Root.Q<TextField>("OnDemandWMRTIpt").value, Room.Root.Q<TextField>("OnDemandWMRTNIpt").value));
        Assert.True(Room.Root.Q<VisualElement>("OnDemandWMOIcon").ClassListContains("active"));
        Player.Input("type OnDemandWMTIpt 秒杀返场", "click OnDemandWMOIcon", "type OnDemandWMRTIpt 00:10", "type OnDemandWMKIpt 返场", "click OnDemandWMOOk");
        Assert.True(Player.FramesUntil(() => row.Q<Label>("LiveMLLRODNText").text == "秒杀返场" && !Player.Displayed(Room.Dialog("LoadingText"))));
        OnDemandData edited = Config(studio.id, pageId);
        Assert.Equal(("秒杀返场", "返场", "00:10", "20:30", "0"), (edited.title, edited.keyword, edited.oncmd_minute, edited.oncmd_time, edited.oncmd));
        Assert.False(Player.Displayed(row.Q<VisualElement>("LiveMLLRAi")));

        // The row's name is the scene's title: selected again, its script is headed with it.
        Player.Input("click LiveMLLRMain 1", "click LiveMLLRMain 2");
        Assert.Equal("秒杀返场脚本", Room.Root.Q<Label>("BroadcastDWMRSTitle").text);
        Assert.Equal("秒杀返场", SceneListController.Instance.GetScene(pageId).title);
    }

    [Fact]
    public void AnOnDemandSceneWithoutANameOrGoneFromTheServerIsNotSaved()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        SceneData scene = SceneListController.Instance.DemandSceneList[0];

        Player.Input("click LiveMLTTab 2", "click LiveMLOnLAdd", "click OnDemandWMOOk");
        Assert.Equal(("提示", "请输入场景名称"), Message());
        Player.Input("click OnDemandWMOCancel");
        Assert.Equal(2, List("LiveMLOnList").childCount);

        // The scene deleted elsewhere meanwhile: the server's answer is shown and the row keeps its name.
        Player.Input("click LiveMLLRMain 1", "enter LiveMLLRow 1", "click LiveMLLRConfig");
        Assert.True(Player.FramesUntil(() => Room.Dialog("OnDemandWMText")?.text == "编辑点播场景" && !Player.Displayed(Room.Dialog("LoadingText"))));
        backend.Post("/internal/studio/delStudioPage", new Dictionary<string, string> { { "studio_id", studio.id }, { "page_id", scene.id } });
        Player.Input("type OnDemandWMTIpt 新名字", "click OnDemandWMOOk");
        Assert.Equal(("提示", "点播场景不存在"), Message());
        Assert.Equal(scene.title, List("LiveMLOnList")[0].Q<Label>("LiveMLLRODNText").text);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        // Its settings cannot be opened again either, and the room is left usable.
        Player.Input("enter LiveMLLRow 1", "click LiveMLLRConfig");
        Assert.Equal(("提示", "场景不存在"), Message());
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
    }

    [Fact]
    public async Task AViewersKeywordCommentInsertsTheOnDemandSceneIntoTheLive()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string livePage = SceneListController.Instance.LiveSceneList[0].id;
        string onDemandPage = SceneListController.Instance.DemandSceneList[0].id;
        Assert.Equal("优惠", Config(studio.id, onDemandPage).keyword);

        // The live, started as the room starts it, with UnityWinNotify's part beside it, which the
        // live asks for the sound card's state.
        WinNotify helper = Player.Helper;
        Player.Input("click createLive");
        Assert.True(Player.FramesUntil(() => Room.Dialog("LivingSettingCreate") != null));
        Player.Input("click LivingSettingCreate");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "living", 60));
        AiHuman presenter = Singleton<ServerDataControll>.Instance._allCreatObj[SceneListController.Instance.AihumanId].newObj.GetComponent<AiHuman>();
        helper.Next("QueryVCardStatus");

        // A viewer's comment through the studio's spider names the keyword.
        using ClientWebSocket spider = await Room.Spider(backend, studio.id);
        backend.Server.WaitLine(0, l => l.EndsWith(" spider bound studio=" + studio.id + " token=" + PlayerPrefs.GetString("token")), 10);
        await Room.Comment(spider, studio.id, "chat", "ann", "我想看优惠");

        // The on-demand scene plays: its row in the live's on-demand list, its scene and its video.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.OndemandPlaying));
        Assert.True(Player.Displayed(List("LiveingLOnList")));
        Assert.False(Player.Displayed(List("LiveingLScriptList")));
        VisualElement row = List("LiveingLOnList").Q<VisualElement>("LiveMLLRow", "ondemand-" + onDemandPage);
        Assert.True(row.Q<VisualElement>("LiveMLLRMain").ClassListContains("live-scene-row-active"));
        Assert.True(Player.Displayed(row.Q<VisualElement>("LiveMLLRPause")));
        Assert.Equal(onDemandPage, RoomController.Instance.curLiveSceneId);
        Assert.EndsWith("/lipvideocache/" + studio.id + "/" + onDemandPage + ".mp4", presenter.videoUrls[0]);

        // At its end the live goes on with its own scene and video, scene after scene.
        Assert.True(Player.FramesUntil(() => !RoomController.Instance.OndemandPlaying));
        Assert.Equal("living", RoomController.Instance.PageStatus);
        Assert.True(Player.Displayed(List("LiveingLScriptList")));
        Assert.False(row.Q<VisualElement>("LiveMLLRMain").ClassListContains("live-scene-row-active"));
        Assert.Equal(livePage, RoomController.Instance.curLiveSceneId);
        Assert.EndsWith("/lipvideocache/" + studio.id + "/" + livePage + ".mp4", presenter.videoUrls[0]);
        int shown = backend.Server.Lines.Count(l => l.Contains("/internal/studio/notifyLivingScene"));
        Assert.True(Player.FramesUntil(() => backend.Server.Lines.Count(l => l.Contains("/internal/studio/notifyLivingScene")) >= shown + 2));
        Assert.False(RoomController.Instance.OndemandPlaying);
    }

    [Fact]
    public void AnOfflineVideoIsPickedCheckedUploadedAndAdded()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string pageId = PlayerPrefs.GetString("page_id");
        string clip = WebM(Directory.CreateTempSubdirectory().FullName, "clip.webm", "V_VP8");

        // Uploaded and kept in the material cache, then added as a unit of the page.
        Room.PickFile(clip);
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.True(Player.FramesUntil(() => Videos(studio.id).Length == 1));
        string videoId = Videos(studio.id)[0].id;
        Assert.True(Player.FramesUntil(() => Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(videoId) && UnitSrv.UnitAttrChangeList.Count == 0));
        UnitData video = Videos(studio.id)[0];
        Assert.Equal((pageId, "视频", "0.5"), (video.studio_page_id, video.name, video.attr.width));
        Assert.EndsWith(".webm", video.attr.mat_url);
        Assert.Equal(File.ReadAllBytes(clip), File.ReadAllBytes(Application.persistentDataPath + "/materialcache/" + studio.id + "/" + video.attr.mat_id + ".webm"));
        Assert.True(GameObject.Find(video.id).activeInHierarchy);

        // The add is undone as a command of the canvas.
        Player.Input("click CmdPanelUndo");
        Assert.True(Player.FramesUntil(() => Videos(studio.id).Length == 0));

        // The local upload checks the codec too and adds a video of mat_type "3".
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMLocal");
        Assert.True(Player.FramesUntil(() => Videos(studio.id).Length == 1));
        Assert.Equal("3", Videos(studio.id)[0].attr.mat_type);

        // Its volume and mute.
        Player.Input("click VideoVolumnUp", "click VideoVolumnUp", "click LiveVideoMute");
        Assert.True(Player.FramesUntil(() => Videos(studio.id)[0].attr.silence == "1"));
        Assert.Equal("2", Videos(studio.id)[0].attr.volume);
    }

    [Fact]
    public void AnOfflineVideoTooLargeOfAnotherCodecCancelledOrNotUploadedIsNotAdded()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string dir = Directory.CreateTempSubdirectory().FullName;
        string big = Path.Combine(dir, "big.mp4");
        using (FileStream file = File.Create(big))
        {
            file.SetLength(LocalDialog.MAX_UPLOAD_SIZE + 1);
        }

        Room.PickFile(big);
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.Equal(("操作失败", "仅支持小于150M的文件上传"), Message());

        Room.PickFile(WebM(dir, "vp9.webm", "V_VP9"));
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.Equal(("视频编码错误", "只支持VP8编码的Webm视频,请检查视频编码是否正确"), Message());
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMLocal");
        Assert.Equal(("视频编码错误", "只支持VP8编码的Webm视频,请检查视频编码是否正确"), Message());

        Room.PickFile(null);
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.Null(Room.Dialog("WMContent"));
        Assert.Null(Room.Root.Q<VisualElement>("OfflineVideoPopupWrap"));

        // The server refuses the upload (a sign-in it no longer knows), or cannot be reached.
        Room.PickFile(WebM(dir, "clip.webm", "V_VP8"));
        string token = PlayerPrefs.GetString("token");
        PlayerPrefs.SetString("token", "expired");
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.Equal(("提示", "登录已失效，请重新登录"), Message());
        PlayerPrefs.SetString("token", token);
        string host = CommonUtil.API_HOST;
        CommonUtil.API_HOST = "http://127.0.0.1:" + StudioServerProcess.FreePort();
        Player.Input("click BroadcastDWMRWLVideo", "click OfflineVideoPWMMCloud");
        Assert.Equal(("上传失败", "网络链接失败，请检查网络"), Message());
        CommonUtil.API_HOST = host;

        Assert.Empty(Videos(studio.id));
    }
}
