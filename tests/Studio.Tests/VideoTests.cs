using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// A video studio's jobs in its room (page liveDetail), joined as the host joins them: the video
/// generated after the content audit and the confirm, the studio copied, the video exported through
/// the movie capture, and the cloud render machine that renders, uploads and reports a job.
/// </summary>
public class VideoTests : PlayerTest
{
    /// <summary>The white-listed render machine of seed.json.</summary>
    private const string RENDER_MACHINE = "cloud-render-401";

    public override void Dispose()
    {
        CommonUtil.CloudServer = false;
        PlayerPrefs.DeleteKey("video_save_path");
        PlayerPrefs.DeleteKey("video_export_resolution");
        base.Dispose();
    }

    /// <summary>The text of the room's right status bar.</summary>
    private static Label StatusText()
    {
        return Room.Root.Q<VisualElement>("MaskRight").Q<Label>("LabelText");
    }

    /// <summary>A button of the status bar, by its IconButton name.</summary>
    private static VisualElement StatusButton(string name)
    {
        return Room.Root.Q<VisualElement>("MaskRight").Q<VisualElement>(name);
    }

    private static string StatusOf(string studioId)
    {
        return Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studioId, cb)).data.status;
    }

    private static bool Shown(string dialogLabel)
    {
        return Player.Displayed(Room.Dialog(dialogLabel));
    }

    /// <summary>
    /// The studio's voices made, as the room's generation makes them first, and its generation
    /// asked as a job of the cloud render machines.
    /// </summary>
    private static void CloudJob(string studioId)
    {
        Assert.Equal(0, Room.Answer<VoiceData>(Room.Post("/internal/voice/createVoice", new Dictionary<string, string>
        {
            { "studio_id", studioId }, { "page_id", "" }, { "stream", "0" }
        })).code);
        Assert.Equal(0, Room.Answer<string>(Room.Post("/internal/studio/updateStudioStatus", new Dictionary<string, string>
        {
            { "studio_id", studioId }, { "status", "1" }, { "cloud_render", "1" }
        })).code);
    }

    /// <summary>The render machine takes the waiting job and reports its end, as CloudRenderController
    /// and the export report it.</summary>
    private static void Rendered(string studioId, string state)
    {
        Assert.Equal(int.Parse(studioId), Room.Answer<CloudMachine>(cb => CloudSrv.processRenderData(RENDER_MACHINE, "start", "", "", "", cb)).data.studio_id);
        string objectName = state == "success" ? "rensaviopc/cloud_video/" + studioId + ".mp4" : "";
        Assert.Equal(0, Room.Answer<string>(cb => CloudSrv.processRenderData(RENDER_MACHINE, state, studioId, objectName, state == "fail" ? "上传存储失败" : "", cb)).code);
    }

    /// <summary>The app started and the room open on a video studio whose video is generated, its
    /// materials and scenes loaded.</summary>
    private static RoomData OpenGenerated()
    {
        Player.StartApp();
        RoomData studio = Room.CreateStudio("1", "1");
        CloudJob(studio.id);
        Rendered(studio.id, "success");
        Room.Open(studio.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("videoGenerated", RoomController.Instance.PageStatus);
        return studio;
    }

    [Fact]
    public void TheVideoIsGeneratedAfterTheAuditAndTheConfirm()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("1", "1");

        // The clean audit asks to confirm; cancelling asks nothing.
        StandInPlayer.Input("click generate");
        Assert.True(Player.FramesUntil(() => Shown("WMTitle")));
        Assert.Equal("确认导出", Room.Dialog("WMTitle").text);
        Assert.False(Shown("LoadingText"));
        StandInPlayer.Input("click WMCancel");
        StandInPlayer.Frame();
        Assert.Null(Room.Dialog("WMTitle"));
        Assert.Equal("0", StatusOf(studio.id));
        StandInPlayer.Input("click generate");
        Assert.True(Player.FramesUntil(() => Shown("WMOK")));
        StandInPlayer.Input("click WMOK");

        // The voices are made and downloaded, the generation asked; the status bar counts its progress.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoGenerating", 20));
        Assert.Equal("1", StatusOf(studio.id));
        Assert.StartsWith("视频生成中", StatusText().text);
        Label progress = Room.Root.Q<Label>("StatusPLTitle");
        Assert.True(Player.FramesUntil(() => Player.Displayed(progress) && int.TryParse(progress.text, out int percent) && percent >= 3));
        Assert.Equal("%", Room.Root.Q<Label>("StatusPLSymbol").text);

        // The status polled every 5 s turns generated.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoGenerated", 30));
        Assert.Equal("2", StatusOf(studio.id));
        Assert.Equal("数字人视频已生成", StatusText().text);
        Assert.True(Player.Displayed(StatusButton("copy")));
        Assert.True(Player.Displayed(StatusButton("ok")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("StatusProgressLoadingWrap")));
    }

    [Fact]
    public void AScriptWithAListedWordShowsTheSensitiveWordsBeforeTheGeneration()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("1", "1");
        Assert.Equal(0, Room.Answer<VoiceData>(Room.Post("/internal/studio/saveSenceScript", new Dictionary<string, string>
        {
            { "studio_id", studio.id }, { "page_id", PlayerPrefs.GetString("page_id") }, { "content", "这是最好的智能音箱。" }, { "text_type", "1" }
        })).code);

        StandInPlayer.Input("click generate");
        Assert.True(Player.FramesUntil(() => Shown("SensitiveWordText")));
        Assert.Equal("最好", Room.Dialog("SensitiveWordText").text);
        Assert.False(Shown("LoadingText"));
        Assert.Equal("0", StatusOf(studio.id));

        // Confirming goes on with the generation.
        StandInPlayer.Input("click SensitiveWordConfirm");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoGenerating", 20));
        Assert.Null(Room.Dialog("SensitiveWordText"));
        Assert.Equal("1", StatusOf(studio.id));
    }

    [Fact]
    public void AGeneratedVideoIsCopiedAndTheCopyOpensForEditing()
    {
        using var backend = new Backend();
        RoomData studio = OpenGenerated();
        Assert.Equal("数字人视频已生成", StatusText().text);

        StandInPlayer.Input("click copy");
        Assert.True(Player.FramesUntil(() => Shown("WMOK")));
        Assert.Equal("复制并编辑", Room.Dialog("WMTitle").text);
        StandInPlayer.Input("click WMOK");

        Assert.True(Player.FramesUntil(() => PlayerPrefs.GetString("studio_id") != studio.id));
        string copyId = PlayerPrefs.GetString("studio_id");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.Equal("我的演播室(副本)", Room.Root.Q<Label>("RoomTopBarTitle").text);
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("RoomMaskContainer")));
        Assert.Null(Room.Dialog("WMOK"));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("generate")));
        Assert.Equal("0", StatusOf(copyId));
        Assert.Equal(Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data.Select(page => page.content),
            Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(copyId, cb)).data.Select(page => page.content));
    }

    [Fact]
    public void ACopyAskedByAUserNoLongerAMemberGoesToTheNoMemberPage()
    {
        using var backend = new Backend();
        RoomData studio = OpenGenerated();
        StandInPlayer.Input("click copy");
        Assert.True(Player.FramesUntil(() => Shown("WMOK")));

        // The user signed in now is not a member: createStudio answers 403.
        PlayerPrefs.SetString("token", backend.Server.SignIn("other"));
        StandInPlayer.Input("click WMOK");

        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("noMember"))));
        Assert.Equal(studio.id, PlayerPrefs.GetString("studio_id"));
    }

    [Fact]
    public void TheExportCapturesTheVideoIntoTheChosenFolder()
    {
        using var backend = new Backend();
        RoomData studio = OpenGenerated();
        string folder = Directory.CreateTempSubdirectory().FullName;

        StandInPlayer.Input("click ok");
        Assert.True(Player.FramesUntil(() => Shown("VideoExportConfirm")));
        StandInPlayer.Input("type VideoExportSavePath " + folder);
        StandInPlayer.Input("click VideoExportConfirm");

        // The studio's lip-sync video is downloaded and played by the presenter while the capture
        // records; its end ends the export.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoExporting", 20));
        Assert.Equal("导出中", StatusText().text);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoExportSuccess", 20));
        Assert.True(File.Exists(Application.persistentDataPath + "/lipvideocache/" + studio.id + ".mp4"));
        string[] captures = Directory.GetFiles(folder, "MovieCapture_*.mp4");
        Assert.Single(captures);
        Assert.Equal("导出成功", StatusText().text);
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("SuccessOpenFolder")));

        // The folder opens in the system's file browser, at the click.
        Assert.True(Player.ConsoleShows("OpenURL " + folder, 0, "click SuccessOpenFolder"));

        StandInPlayer.Input("click ok");
        StandInPlayer.Frame();
        Assert.Equal("videoGenerated", RoomController.Instance.PageStatus);
        Assert.Equal("数字人视频已生成", StatusText().text);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AFailedExportRequestAsksToEnterTheRoomAgain()
    {
        using var backend = new Backend();
        OpenGenerated();
        StandInPlayer.Input("click ok");
        Assert.True(Player.FramesUntil(() => Shown("VideoExportConfirm")));
        backend.Server.Dispose();

        StandInPlayer.Input("click VideoExportConfirm");

        Assert.True(Player.FramesUntil(() => Shown("WMContent")));
        Assert.Equal("网络错误", Room.Dialog("WMTitle").text);
        Assert.Equal("网络连接异常，需重新进入直播间", Room.Dialog("WMContent").text);
        Assert.Equal("videoGenerated", RoomController.Instance.PageStatus);
    }

    [Fact]
    public void AFailedRenderShowsTheFailedVideoWhichIsCopiedAnew()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData studio = Room.CreateStudio("1", "1");
        CloudJob(studio.id);
        Room.Open(studio.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoGenerating"));

        // The render machine reports the job failed; the next poll of the room leaves for the templates.
        Rendered(studio.id, "fail");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("videoTpl")), 10));
        Assert.Equal("3", StatusOf(studio.id));

        // Opened again, the room shows the failure and offers a copy.
        Room.Open(studio.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("视频生成失败", StatusText().text);
        Assert.Equal("复制并编辑", StatusButton("ok").Q<Label>("IconButtonText").text);
        Assert.Equal("返回“我的视频”页", Room.Root.Q<Label>("BottomBtn").text);
        StandInPlayer.Input("click ok");
        Assert.True(Player.FramesUntil(() => PlayerPrefs.GetString("studio_id") != studio.id));
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("0", StatusOf(PlayerPrefs.GetString("studio_id")));
        Assert.Equal("3", StatusOf(studio.id));
    }

    [Fact]
    public void TheCloudRenderMachineRendersAJobUploadsItAndReportsIt()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData studio = Room.CreateStudio("1", "1");
        CloudJob(studio.id);
        string uploaded = Application.persistentDataPath + "/oss/studio-video/rensaviopc/cloud_video/" + DateTime.Now.ToString("yyyy-MM") + "/" + studio.id + ".mp4";
        if (File.Exists(uploaded))
        {
            File.Delete(uploaded);
        }

        // This app is the render machine: it validates itself, loads the materials, then takes the job.
        PlayerPrefs.SetString("system_uuid", RENDER_MACHINE);
        CommonUtil.CloudServer = true;
        MainContainer.Instance.viewSwitch("cloudrender");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("liveDetail")), 20));
        Assert.Equal(studio.id, PlayerPrefs.GetString("studio_id"));

        // The room exports the video, the trimmed capture goes to the storage and the job is reported done.
        Assert.True(Player.FramesUntil(() => File.Exists(uploaded), 30));
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("cloudrender"))));
        Assert.True(Player.FramesUntil(() => StatusOf(studio.id) == "2"));
        // The captures and the studio's caches are cleaned away.
        Assert.Empty(Directory.GetFiles(PlayerPrefs.GetString("video_save_path"), "*MovieCapture_*"));
        Assert.True(Player.FramesUntil(() => !File.Exists(Application.persistentDataPath + "/lipvideocache/" + studio.id + ".mp4")));
        File.Delete(uploaded);
    }
}
