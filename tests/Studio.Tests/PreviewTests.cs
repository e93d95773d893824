using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The room's preview (场景预览) on the engine stand-in: the voices made and downloaded, the playback
/// on the preview clock that switches the scenes, the subtitles and entrance animations in time,
/// and the stop, driven with the device's input lines.
/// </summary>
public class PreviewTests : PlayerTest
{
    [Fact]
    public void PreviewOfOneScenePlaysItsVoiceWithSubtitlesAndAnimationsInTime()
    {
        using var backend = new Backend(rows: CaptionsAndAnimation());
        RoomData studio = Room.OpenNew("1", "1");
        string pageId = PlayerPrefs.GetString("page_id");

        StandInPlayer.Input("click preview");
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMCancel") != null));
        Assert.Equal("当前场景预览", Room.Dialog("WMCancel").text);
        StandInPlayer.Input("click WMCancel");
        var loadingTexts = new List<string>();
        Assert.True(Player.FramesUntil(() =>
        {
            loadingTexts.Add(Room.Dialog("LoadingText")?.text);
            return RoomController.Instance.PageStatus == "preview";
        }));
        Assert.Contains("音频生成中...", loadingTexts);
        Assert.Contains("音频资源下载:100.0%", loadingTexts);

        // The scene's voice is made on the server and kept in the voice cache.
        VoiceData voice = Assert.Single(Room.Answer<VoiceData[]>(cb => StudioSrv.studioVoiceList(studio.id, pageId, cb)).data);
        Assert.Equal("2", voice.voice_status);
        Assert.True(File.Exists(Application.persistentDataPath + "/voicecache/" + studio.id + "/" + pageId + "/" + Path.GetFileName(voice.voice)));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("MaskRight").Q<VisualElement>("close")));
        Assert.False(Player.Displayed(Player.Find("MainNav")));

        // The animations' clock starts with the voice: the text is hidden until its 2 s. The
        // subtitle of the voice shows while it plays.
        Assert.True(Player.FramesUntil(() => Animated().alpha == 0));
        float start = Time.time;
        Assert.True(AudioSpeaker.Instance.isPlaying);
        Assert.Equal(voice.content, Caption());
        Assert.True(Player.FramesUntil(() => Animated().alpha == 1));
        Assert.InRange(Time.time - start, 1.5f, 3.5f);

        // The preview ends with the voice and the room is back in its edit state.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus != "preview"));
        Assert.InRange(Time.time - start, voice.end_time / 1000f - 0.5f, voice.end_time / 1000f + 2f);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(CaptionComponent.IsPlaying);
        Assert.True(Player.Displayed(Player.Find("MainNav")));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("preview")));
    }

    [Fact]
    public void PreviewOfAllScenesSwitchesTheScenesInOrder()
    {
        using var backend = new Backend(rows: CaptionsAndAnimation());
        RoomData studio = Room.OpenNew("1", "1");
        List<string> scenes = SceneListController.Instance.LiveSceneList.Select(scene => scene.id).ToList();

        StandInPlayer.Input("click preview");
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMOK") != null));
        Assert.Equal("全部预览", Room.Dialog("WMOK").text);
        StandInPlayer.Input("click WMOK");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "preview"));
        float start = Time.time;

        // The voices of all scenes play on one clock; each scene shows from its first voice on.
        VoiceData[] voices = Room.Answer<VoiceData[]>(cb => StudioSrv.studioVoiceList(studio.id, "", cb)).data;
        var shown = new List<string>();
        var switchedAt = new List<float>();
        var subtitles = new List<string>();
        Assert.True(Player.FramesUntil(() =>
        {
            if (RoomController.Instance.PageStatus != "preview")
            {
                return true;
            }
            if (shown.Count == 0 || shown[shown.Count - 1] != RoomController.Instance.curLiveSceneId)
            {
                shown.Add(RoomController.Instance.curLiveSceneId);
                switchedAt.Add(Time.time - start);
            }
            if (CaptionComponent.IsPlaying && (subtitles.Count == 0 || subtitles[subtitles.Count - 1] != Caption()))
            {
                subtitles.Add(Caption());
            }
            return false;
        }, 20));
        float end = Time.time - start;

        Assert.Equal(scenes, shown);
        Assert.Equal(scenes, voices.Select(voice => voice.page_id));
        Assert.InRange(switchedAt[1], voices[1].start_time / 1000f - 0.5f, voices[1].start_time / 1000f + 2f);
        Assert.InRange(end, voices[1].end_time / 1000f - 0.5f, voices[1].end_time / 1000f + 3f);
        // Past the last voice's end the subtitle is empty until the preview stops.
        Assert.Equal(voices.Select(voice => voice.content), subtitles.Take(2));
    }

    [Fact]
    public void StopEndsThePreviewInTheMiddle()
    {
        using var backend = new Backend();
        Room.OpenNew("1", "1");
        string firstScene = SceneListController.Instance.LiveSceneList[0].id;
        StandInPlayer.Input("click preview");
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMOK") != null));
        StandInPlayer.Input("click WMOK");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "preview"));
        float start = Time.time;
        Assert.True(Player.FramesUntil(() => Time.time - start >= 2));
        Assert.True(AudioSpeaker.Instance.isPlaying);
        Assert.True(GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.activeSelf);

        StandInPlayer.Input("click close");
        StandInPlayer.Frame();

        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(AudioSpeaker.Instance.isPlaying);
        Assert.False(CaptionComponent.IsPlaying);
        Assert.False(GameObject.Find("LiveRecorderBox").transform.GetChild(0).gameObject.activeSelf);
        Assert.False(GameObject.Find("RecorderCanvasBox").transform.GetChild(0).gameObject.activeSelf);
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("MaskRight").Q<VisualElement>("close")));
        Assert.True(Player.Displayed(Player.Find("MainNav")));
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        Assert.Equal(firstScene, RoomController.Instance.curLiveSceneId);
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("RoomTopBarBack")));
    }

    [Fact]
    public void AFailedVoiceDownloadIsToldAndThePreviewPlaysOn()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("1", "1");
        string pageId = PlayerPrefs.GetString("page_id");
        // The scene's voices are made, then their files are lost on the server.
        Assert.Equal(0, Room.Answer<VoiceData>(Room.Post("/internal/voice/createVoice", new Dictionary<string, string>
        {
            { "page_id", pageId }, { "studio_id", studio.id }, { "stream", "0" }, { "preview", "1" }
        })).code);
        Directory.Delete(Path.Combine(backend.Dir, "files", "voices"), true);
        PreviewCurrentScene();

        Assert.True(Player.FramesUntil(() => Room.Dialog("WMTitle")?.text == "下载失败"));
        string url = Room.Dialog("WMContent").text.Split('\n')[1];
        Assert.StartsWith(backend.Host + "/files/voices/" + studio.id + "/" + pageId + "/", url);
        Assert.False(File.Exists(Application.persistentDataPath + "/voicecache/" + studio.id + "/" + pageId + "/" + Path.GetFileName(url)));
        Assert.Equal("preview", RoomController.Instance.PageStatus);
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("MaskRight").Q<VisualElement>("close")));

        // The clock runs on without the voice, and the preview ends with it.
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus != "preview"));
        Assert.False(CaptionComponent.IsPlaying);
    }

    /// <summary>The top bar's preview, then 当前场景预览 in its dialog.</summary>
    private static void PreviewCurrentScene()
    {
        StandInPlayer.Input("click preview");
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMCancel")?.text == "当前场景预览"));
        StandInPlayer.Input("click WMCancel");
    }

    /// <summary>Template 1 with a caption on each scene and, on the first, a text that enters at 2 s.</summary>
    private static JsonObject CaptionsAndAnimation()
    {
        return new JsonObject
        {
            ["units"] = new JsonArray(Unit("911", "10", "11", "0"), Unit("912", "10", "12", "0"), Unit("913", "4", "11", "2"))
        };
    }

    private static JsonObject Unit(string id, string unitType, string pageId, string animationStart)
    {
        return new JsonObject
        {
            ["id"] = id, ["name"] = unitType == "10" ? "字幕" : "文字", ["unit_type"] = unitType, ["studio_id"] = "1",
            ["studio_page_id"] = pageId, ["relate_unit_id"] = "",
            ["attr"] = new JsonObject
            {
                ["hierarchy"] = "3", ["mat_id"] = "", ["mat_url"] = "", ["mat_type"] = "", ["figure_type"] = 0, ["transparency"] = "1",
                ["activity_id"] = "", ["rank_name"] = "", ["x"] = "0.5", ["y"] = "0.9", ["width"] = "0.8", ["height"] = "0.1",
                ["size"] = "", ["rotate"] = "0", ["silence"] = "0", ["volume"] = "5", ["duration"] = "0", ["pause"] = "0",
                ["animation_start"] = animationStart, ["content"] = "限时", ["color"] = "#FFFFFF", ["bg_color"] = "",
                ["font"] = "阿里汉仪黑体", ["font_size"] = "6", ["font_style"] = "", ["align"] = ""
            }
        };
    }

    /// <summary>The text of the shown scene's caption (the other scenes' captions are hidden).</summary>
    private static string Caption()
    {
        UnitDataPro caption = Singleton<ServerDataControll>.Instance._allCreatObj.Values.First(unit => unit.number == 10 && unit.newObj != null && unit.newObj.activeInHierarchy);
        return caption.newObj.GetComponentInChildren<Text>().text.Replace("\n", "");
    }

    /// <summary>The canvas group of the text with an entrance time.</summary>
    private static CanvasGroup Animated()
    {
        foreach (KeyValuePair<string, UnitDataPro> created in Singleton<ServerDataControll>.Instance._allCreatObj)
        {
            UnitData unit = UnitSrv.getUnit(created.Key);
            if (unit != null && unit.attr.animation_start == "2" && created.Value.newObj != null)
            {
                return created.Value.newObj.GetComponent<CanvasGroup>();
            }
        }
        return null;
    }
}
