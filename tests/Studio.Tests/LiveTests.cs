using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// A live studio's live in its room (page liveDetail), joined as the host joins them: the live made
/// from the living-setting popup (voices and lip-sync videos made and downloaded), its timer and the
/// script panel that follows the presenter, pause and resume, the stop and the start again with a
/// loop mode, and the OBS push of a takeover in both screen orientations.
/// </summary>
public class LiveTests : PlayerTest
{
    public LiveTests()
    {
        // The stores of the tests number their studios alike, so no voice or video of another
        // test's studio is kept.
        foreach (string cache in new[] { "/voicecache", "/lipvideocache" })
        {
            if (Directory.Exists(Application.persistentDataPath + cache))
            {
                Directory.Delete(Application.persistentDataPath + cache, true);
            }
        }
    }

    public override void Dispose()
    {
        StopLive();
        foreach (string key in new[] { "api_takeover", "takeover_streamaddr", "living" })
        {
            PlayerPrefs.DeleteKey(key);
        }
        base.Dispose();
    }

    [Fact]
    public void CreatingALiveMakesItsVoicesAndLipSyncVideosAndGoesLive()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        StandInPlayer.Input("click createLive");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Dialog("LivingSettingTips"))));
        Assert.Equal("创建直播", Room.Dialog("LivingSettingTitle").text);
        Assert.Equal("即将为「我的演播室」创建直播：1个直播场景，1个点播场景。创建时会生成全部场景的语音与数字人视频，请确认脚本无误。",
            Room.Dialog("LivingSettingTips").text);
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LiveCpLDropdownWrap")));
        StandInPlayer.Input("click LivingSettingCreate");
        var loadingTexts = new List<string>();
        Assert.True(Player.FramesUntil(() =>
        {
            loadingTexts.Add(Room.Dialog("LoadingText")?.text);
            return RoomController.Instance.PageStatus == "living";
        }, 30));
        Assert.Contains("直播创建中...", loadingTexts);
        Assert.Contains("音频资源下载:100.0%", loadingTexts);
        Assert.Contains("视频资源下载:0%", loadingTexts);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));

        // Each scene's voices are made on the server and its lip-sync video is in the cache.
        VoiceData[] voices = Room.Answer<VoiceData[]>(cb => StudioSrv.studioVoiceList(studio.id, "", cb)).data;
        Assert.Equal(2, voices.Length);
        foreach (VoiceData voice in voices)
        {
            Assert.Equal("2", voice.voice_status);
            Assert.True(File.Exists(Application.persistentDataPath + "/voicecache/" + studio.id + "/" + voice.page_id + "/" + Path.GetFileName(voice.voice)));
            Assert.True(File.Exists(Application.persistentDataPath + "/lipvideocache/" + studio.id + "/" + voice.page_id + ".mp4"));
        }
        // The playlists of the live scenes and of the on-demand scenes hold the voices' files.
        Assert.Equal(voices.Select(voice => Application.persistentDataPath + "/voicecache/" + studio.id + "/" + voice.page_id + "/" + Path.GetFileName(voice.voice)),
            RoomController.Instance.StudioVoicePathList.Values.Concat(RoomController.Instance.StudioOnDemandVoiceList.Values.SelectMany(list => list))
                .Select(entry => entry.voicePath));

        // The live is on: the presenter plays the live scene's lip-sync video, the top bar offers
        // stop and pause, and the server keeps the studio live from its start.
        Assert.Equal("file:///" + Application.persistentDataPath + "/lipvideocache/" + studio.id + "/" + voices[0].page_id + ".mp4",
            Assert.Single(Presenter().videoUrls));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("RoomTopBarStop")));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("RoomTopBarPause")));
        Assert.False(Player.Displayed(Room.Root.Q<Label>("RoomTopBarBack")));
        backend.Server.WaitLine(0, line => line.EndsWith($" studio callbackNotice studio={studio.id} action=start id="), 10);
        JsonObject row = null;
        Assert.True(Player.FramesUntil(() => (row = backend.StudioRow(studio.id))?["live_start"] != null));
        Assert.Equal("1", row["living"].ToString());
    }

    [Fact]
    public void AnOldPresentersLiveIsCreatedWithItsVoicesOnly()
    {
        using var backend = new Backend(rows: Template("930", "欢迎来到直播间，喜欢的朋友点点关注。", "0"));
        RoomData studio = Room.OpenNew("930", "2");
        // The room warns of the old presenter and offers only the old creation.
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMContent")?.text == "旧版本数字人已不再支持，如继续运行将会出现问题，请选择新的数字人进行替换后运行"));
        StandInPlayer.Input("click WMOK");
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("createLive")));

        StandInPlayer.Input("click createLiveOld");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Dialog("LivingSettingTips"))));
        StandInPlayer.Input("click LivingSettingCreate");

        // The created state: the tip tells of the live made, and the room is back to editing.
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("LiveCreateTip")), 20));
        Assert.Equal("直播创建成功", Room.Root.Q<Label>("LiveCreateTipText").text);
        Assert.True(Room.Root.Q<VisualElement>("LiveCreateTip").ClassListContains("liveCreateSuccess"));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        VoiceData voice = Assert.Single(Room.Answer<VoiceData[]>(cb => StudioSrv.studioVoiceList(studio.id, "", cb)).data);
        Assert.Equal("2", voice.voice_status);
        Assert.False(Directory.Exists(Application.persistentDataPath + "/lipvideocache/" + studio.id));
        // The tip hides itself after a while.
        Assert.True(Player.FramesUntil(() => !Player.Displayed(Room.Root.Q<VisualElement>("LiveCreateTip"))));
    }

    [Fact]
    public void TheLiveTimerRunsAndTheScriptFollowsThePresentersVoice()
    {
        using var backend = new Backend(rows: SecondLiveScene());
        RoomData studio = Room.OpenNew("2", "2");
        List<string> scenes = SceneListController.Instance.LiveSceneList.Select(scene => scene.id).ToList();
        Assert.Equal(2, scenes.Count);

        CreateLive();
        float start = Time.time;

        // The script panel lists each live scene under its title, and the row of the voice that
        // the presenter speaks is the active one; the scene shown and the server's scene on air
        // go with it, and the timer counts the seconds of the live.
        Assert.Equal(new[] { "商品讲解", "限时福利" }, Room.Root.Query<Label>("LiveingLSLRTitle").ToList().Select(label => label.text));
        var rows = new List<int>();
        var shown = new List<string>();
        Assert.True(Player.FramesUntil(() =>
        {
            int row = ActiveScriptRow();
            if (row >= 0 && (rows.Count == 0 || rows[rows.Count - 1] != row))
            {
                rows.Add(row);
            }
            if (shown.Count == 0 || shown[shown.Count - 1] != RoomController.Instance.curLiveSceneId)
            {
                shown.Add(RoomController.Instance.curLiveSceneId);
            }
            return rows.Count == 4;
        }));
        Assert.Equal(new[] { 0, 1, 0, 1 }, rows);
        Assert.Equal(new[] { scenes[0], scenes[1], scenes[0], scenes[1] }, shown);
        Assert.True(Player.FramesUntil(() => backend.StudioRow(studio.id)?["living_page_id"]?.ToString() == scenes[1]));
        Label timer = Room.Root.Q<Label>("LiveingWTTime");
        Assert.True(Player.Displayed(timer));
        Assert.True(Player.FramesUntil(() => timer.text == "00:05"));
        Assert.InRange(Time.time - start, 4f, 6f);

        // A click on the tab bar beside its tabs changes no tab.
        Assert.False(Player.ConsoleShows("NullReferenceException", 1, "click LiveingLTop"));
        Assert.True(Player.Displayed(Room.Root.Q<ScrollView>("LiveingLScriptList")));
    }

    [Fact]
    public void APauseHoldsThePresenterAndTheResumeGoesOnWhereItStopped()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");
        CreateLive();
        List<string> lipSync = new List<string>(Presenter().videoUrls);
        Assert.True(Player.FramesUntil(() => Presenter().GetCurrentTime() > 0.3));
        double pausedAt = Presenter().GetCurrentTime();

        StandInPlayer.Input("click RoomTopBarPause");
        StandInPlayer.Frame();

        // Paused: the mask covers the live, the presenter idles on its figure, and only resume is
        // offered.
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LivingPauseMaskWrap")));
        Assert.False(Player.Displayed(Room.Root.Q<Label>("RoomTopBarPause")));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("RoomTopBarResume")));
        Assert.Equal("file:///" + Application.persistentDataPath + "/aihuman/figure_101.mp4", Assert.Single(Presenter().videoUrls));
        Assert.True(RoomController.Instance.LivingPause);

        StandInPlayer.Input("click RoomTopBarResume");
        StandInPlayer.Frame();

        // Resumed: the lip-sync video plays on from the time it was paused at.
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LivingPauseMaskWrap")));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("RoomTopBarPause")));
        Assert.False(Player.Displayed(Room.Root.Q<Label>("RoomTopBarResume")));
        Assert.False(RoomController.Instance.LivingPause);
        Assert.Equal(lipSync, Presenter().videoUrls);
        Assert.True(Player.FramesUntil(() => Presenter().GetCurrentTime() >= pausedAt));
        Assert.InRange(Presenter().GetCurrentTime(), pausedAt, pausedAt + 0.2);
        Assert.Equal("living", RoomController.Instance.PageStatus);
    }

    [Fact]
    public void StopEndsTheLiveOnTheServerAndOffersToStartItAgain()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        CreateLive();
        Assert.True(Player.FramesUntil(() => backend.StudioRow(studio.id)?["live_start"] != null));
        WinNotify helper = Player.Helper;

        StandInPlayer.Input("click RoomTopBarStop");
        StandInPlayer.Frame();

        // The helper closes the spider of the live's comments and the camera.
        Assert.True(Player.FramesUntil(() => helper.Actions.Contains("CloseCamera")));
        Assert.Contains("CloseSpider", helper.Actions);

        // The server records the end, and the studio is no longer live.
        backend.Server.WaitLine(0, line => line.EndsWith($" studio callbackNotice studio={studio.id} action=end id="), 10);
        JsonObject row = null;
        Assert.True(Player.FramesUntil(() => (row = backend.StudioRow(studio.id))?["live_end"] != null));
        Assert.Equal("0", row["living"].ToString());
        Assert.True((long)row["live_end"] >= (long)row["live_start"]);

        // The room shows the created live with its start, the presenter idles on its figure and
        // the live's panels and recorders are off.
        Assert.Equal("livingGenerated", RoomController.Instance.PageStatus);
        Assert.Equal("直播已创建成功", Room.Root.Q<VisualElement>("MaskRight").Q<Label>("LabelText").text);
        Assert.Equal("开始直播", Room.Root.Q<VisualElement>("MaskRight").Q<VisualElement>("ok").Q<Label>("IconButtonText").text);
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("RoomTopBarLiving")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LiveingLeft")));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("RoomTopBarBack")));
        Assert.False(GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("file:///" + Application.persistentDataPath + "/aihuman/figure_101.mp4", Assert.Single(Presenter().videoUrls));
    }

    [Fact]
    public void TheLoopModeChosenAtTheStartIsSavedAndPlayed()
    {
        using var backend = new Backend(rows: SecondLiveScene());
        RoomData studio = Room.OpenNew("2", "2");
        List<string> scenes = SceneListController.Instance.LiveSceneList.Select(scene => scene.id).ToList();
        CreateLive();
        StandInPlayer.Input("click RoomTopBarStop");
        StandInPlayer.Frame();

        // The start offers the studio's loop mode; the first scene is chosen to play only once.
        StandInPlayer.Input("click ok");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("LiveCpLDropdownWrap"))));
        Assert.Equal("开始直播", Room.Dialog("LivingSettingTitle").text);
        Assert.Equal("顺序循环", Room.Root.Q<VisualElement>("LiveCpLDropdownWrap").Q<Label>("DropdownWidgetTitle").text);
        StandInPlayer.Input("click DropdownWidgetMask 3");
        StandInPlayer.Frame();
        Assert.Equal(new[] { "首场景只播一次", "顺序循环", "随机循环" },
            Room.Root.Q<ScrollView>("DropDownWidgetContainer").Query<Label>("DropdownOptionText").ToList().Select(label => label.text));
        StandInPlayer.Input("click DropdownOptionText 1");
        StandInPlayer.Frame();
        Assert.Equal("首场景只播一次", Room.Root.Q<VisualElement>("LiveCpLDropdownWrap").Q<Label>("DropdownWidgetTitle").text);
        StandInPlayer.Input("click LivingSettingCreate");

        // The studio keeps the mode, and the live plays both scenes once, then the second only.
        var shown = new List<string>();
        float since = -1;
        Assert.True(Player.FramesUntil(() =>
        {
            if (RoomController.Instance.PageStatus == "living" && (shown.Count == 0 || shown[shown.Count - 1] != RoomController.Instance.curLiveSceneId))
            {
                shown.Add(RoomController.Instance.curLiveSceneId);
            }
            if (shown.Count == 2 && since < 0)
            {
                since = Time.time;
            }
            return since >= 0 && Time.time - since > 3;
        }, 40));
        Assert.Equal(new[] { scenes[0], scenes[1] }, shown);
        Assert.Equal(scenes[1], RoomController.Instance.curLiveSceneId);
        Assert.True(Player.FramesUntil(() => PlayerPrefs.GetString("studio_live_randomtype") == "1"));
        Assert.Equal("1", Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).data.random_type);
    }

    [Fact]
    public void TheOBSPushOfATakeoverStreamsInTheStudiosOrientation()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData portrait = Room.CreateStudio("2", "2");
        RoomData landscape = Room.CreateStudio("2", "2", "横屏直播间");
        Assert.Equal(0, Room.Answer<string>(Room.Post("/internal/studio/updateStudio", new Dictionary<string, string>
        {
            { "id", landscape.id }, { "screen", "1" }
        })).code);

        // A portrait studio streams through the vertical OBS to the takeover's rtmp address.
        OpenAndCreateLive(portrait.id, "rtmp://127.0.0.1:1935/live/key-" + portrait.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.obsVertical.GetStreamStatus().IsActive));
        Assert.True(RoomController.Instance.obsVertical.IsConnected);
        Assert.False(RoomController.Instance.obsHorizon.GetStreamStatus().IsActive);
        OBSWebsocketDotNet.Types.StreamingServiceSettings settings = RoomController.Instance.obsVertical.GetStreamServiceSettings().Settings;
        Assert.Equal("rtmp://127.0.0.1:1935/live/", settings.Server);
        Assert.Equal("key-" + portrait.id, settings.Key);
        StandInPlayer.Input("click RoomTopBarStop");
        StandInPlayer.Frame();
        Assert.False(RoomController.Instance.obsVertical.GetStreamStatus().IsActive);

        // A landscape studio streams through the horizontal OBS; a webrtc address is the key.
        OpenAndCreateLive(landscape.id, "webrtc://127.0.0.1/live/key-" + landscape.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.obsHorizon.GetStreamStatus().IsActive));
        Assert.False(RoomController.Instance.obsVertical.GetStreamStatus().IsActive);
        Assert.Equal("webrtc://127.0.0.1/live/key-" + landscape.id, RoomController.Instance.obsHorizon.GetStreamServiceSettings().Settings.Key);
        StandInPlayer.Input("click RoomTopBarStop");
        StandInPlayer.Frame();
        Assert.False(RoomController.Instance.obsHorizon.GetStreamStatus().IsActive);
    }

    [Fact]
    public void ALiveThatCannotBeMadeIsToldWhy()
    {
        // A template whose scene has no script yet, and a tester whose minutes of speech are used up.
        string seedFile = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/seed.json");
        double memberSeconds = (double)JsonNode.Parse(File.ReadAllText(seedFile))["member_minutes"] * 60;
        JsonObject rows = Template("940", "", "1");
        rows["users"] = new JsonArray(new JsonObject
        {
            ["id"] = "949", ["name"] = "tester", ["token"] = Guid.NewGuid().ToString("N"), ["unionid"] = Guid.NewGuid().ToString("N"),
            ["system_uuid"] = Guid.NewGuid().ToString(), ["voice_seconds"] = memberSeconds
        });
        using var backend = new Backend(rows: rows);

        // A code other than 0, 301 and 302 shows the server's message.
        Room.OpenNew("940", "2");
        CreateLive(false);
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMContent")?.text == "没有可生成语音的脚本"));
        Assert.Equal("提示", Room.Dialog("WMTitle").text);
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        StandInPlayer.Input("click WMOK");
        StandInPlayer.Frame();

        // 301: the minutes are used up, and the dialog tells how many are left.
        RoomData studio = Room.CreateStudio("2", "2");
        Room.Open(studio.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        CreateLive(false);
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMContent")?.text == "合成时长不足(剩余0分钟)，请续费后再试"));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        Assert.False(Directory.Exists(Application.persistentDataPath + "/lipvideocache/" + studio.id));
    }

    [Fact]
    public void AFailedLipSyncRequestEndsTheLiveAndEntersTheRoomAgain()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        CreateLive(false);
        // The server is out of reach once the voices are made.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "voiceCheck" || RoomController.Instance.PageStatus == "voiceDownload", 20));
        CommonUtil.API_HOST = $"http://127.0.0.1:{StudioServerProcess.FreePort()}";

        Assert.True(Player.FramesUntil(() => Room.Dialog("WMTitle")?.text == "网络错误", 20));
        Assert.Equal("网络连接异常，需重新进入直播间", Room.Dialog("WMContent").text);
        Assert.NotEqual("living", RoomController.Instance.PageStatus);
        CommonUtil.API_HOST = backend.Host;
        StandInPlayer.Input("click WMOK");
        StandInPlayer.Frame();

        // The live's end is told to the server, and the room loads again.
        backend.Server.WaitLine(0, line => line.EndsWith($" studio callbackNotice studio={studio.id} action=end id="), 10);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("createLive")));
    }

    /// <summary>The top bar's 创建直播 (or, with an old presenter, its old button), then 创建 in the
    /// living-setting popup; with wait, until the live is on.</summary>
    private static void CreateLive(bool wait = true)
    {
        string button = Player.Displayed(Room.Root.Q<VisualElement>("createLive")) ? "createLive" : "createLiveOld";
        StandInPlayer.Input("click " + button);
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Dialog("LivingSettingCreate"))));
        StandInPlayer.Input("click LivingSettingCreate");
        if (wait)
        {
            Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "living", 30));
        }
    }

    /// <summary>The room opened on the studio with the takeover's push address kept, as a cloud
    /// live's takeover keeps it, and its live created.</summary>
    private static void OpenAndCreateLive(string studioId, string pushAddress)
    {
        // A room that opens in takeover starts the cloud live itself, so the address comes after.
        PlayerPrefs.DeleteKey("api_takeover");
        Room.Open(studioId);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        PlayerPrefs.SetInt("api_takeover", 1);
        PlayerPrefs.SetString("takeover_streamaddr", pushAddress);
        CreateLive();
    }

    /// <summary>The player of the studio's presenter.</summary>
    private static AiHuman Presenter()
    {
        return Singleton<ServerDataControll>.Instance._allCreatObj[SceneListController.Instance.AihumanId].newObj.GetComponent<AiHuman>();
    }

    /// <summary>The index of the script panel's active row, or -1.</summary>
    private static int ActiveScriptRow()
    {
        return Room.Root.Query<Label>("LiveingLSLRContent").ToList().FindIndex(label => label.ClassListContains("liveing-lslr-content-active"));
    }

    /// <summary>Template 2 with a second live scene, with its presenter, after its on-demand scene.</summary>
    private static JsonObject SecondLiveScene()
    {
        return new JsonObject
        {
            ["pages"] = new JsonArray(Page("921", "2", "限时福利", "下单立减二十元，库存有限。")),
            ["units"] = new JsonArray(PresenterUnit("922", "2", "921", "1"))
        };
    }

    /// <summary>A live template of one scene with that script and a presenter of that mat_type ("0":
    /// the old presenters, who speak without lip-sync videos).</summary>
    private static JsonObject Template(string id, string script, string matType)
    {
        return new JsonObject
        {
            ["studios"] = new JsonArray(new JsonObject
            {
                ["id"] = id, ["name"] = "直播模板", ["studio_type"] = 2, ["status"] = "0", ["interact_group_id"] = "1",
                ["screen"] = "2", ["lang"] = "zh", ["spk_id"] = "", ["spk_name"] = "", ["voice_volume"] = "5", ["voice_speed"] = "5",
                ["live_url"] = "", ["random_type"] = "2", ["live_channel"] = "", ["copy_user_id"] = 0, ["copy_figure_id"] = "",
                ["figure_id"] = "101", ["copy_nickname"] = "", ["index"] = 0, ["user_id"] = "", ["template"] = true, ["video"] = ""
            }),
            ["pages"] = new JsonArray(Page((int.Parse(id) + 1).ToString(), id, "开场", script)),
            ["units"] = new JsonArray(PresenterUnit((int.Parse(id) + 2).ToString(), id, (int.Parse(id) + 1).ToString(), matType))
        };
    }

    private static JsonObject Page(string id, string studioId, string title, string script)
    {
        return new JsonObject
        {
            ["id"] = id, ["title"] = title, ["image"] = "", ["page_type"] = "0", ["sort_index"] = 1, ["content"] = script,
            ["page_duration"] = "00:05", ["voice_type"] = "1", ["text_type"] = "1", ["figure_action_id"] = "0",
            ["figure_hide"] = "1", ["voice_duration"] = "0", ["studio_id"] = studioId
        };
    }

    private static JsonObject PresenterUnit(string id, string studioId, string pageId, string matType)
    {
        return new JsonObject
        {
            ["id"] = id, ["name"] = "数字人", ["unit_type"] = "9", ["studio_id"] = studioId, ["studio_page_id"] = pageId,
            ["relate_unit_id"] = "",
            ["attr"] = new JsonObject
            {
                ["hierarchy"] = "1", ["mat_id"] = "101", ["mat_url"] = "", ["mat_type"] = matType, ["figure_type"] = 0,
                ["transparency"] = "1", ["activity_id"] = "", ["rank_name"] = "", ["x"] = "0.5", ["y"] = "0.55", ["width"] = "0.9",
                ["height"] = "0.7", ["size"] = "", ["rotate"] = "0", ["silence"] = "0", ["volume"] = "5", ["duration"] = "0",
                ["pause"] = "0", ["animation_start"] = "0", ["content"] = "", ["color"] = "", ["bg_color"] = "", ["font"] = "",
                ["font_size"] = "", ["font_style"] = "", ["align"] = ""
            }
        };
    }
}
