using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The realtime live of a studio taken over by a cloud live machine, joined as the host joins them:
/// the presenter socket (/realtime) with its voices, their end on pause and a lost link found
/// again; the dialogue's wake word and online record, and the camera, noise and sound card popups,
/// through the tests' listener standing for UnityWinNotify (Player.Helper); the cloud live
/// (studioStart / studioEnd of the main socket) and the cloud server live machine.
/// </summary>
public class RealtimeTests : PlayerTest
{
    /// <summary>The white-listed cloud live machine of seed.json.</summary>
    private const string LIVE_MACHINE = "cloud-live-402";

    private readonly TextWriter console = Console.Out;
    /// <summary>What the studio prints meanwhile.</summary>
    private readonly StringWriter output = new StringWriter();

    public RealtimeTests()
    {
        Console.SetOut(TextWriter.Synchronized(output));
    }

    public override void Dispose()
    {
        Console.SetOut(console);
        CommonUtil.CloudServerLive = false;
        // A live the test left running is not taken up by the next room.
        RoomController.Instance.RealtimeLiving = false;
        LiveController.Instance.RealtimeStatusCheck = false;
        foreach (string key in new[] { "api_takeover", "takeover_studio", "takeover_stream", "takeover_streamaddr", "takeover_stream_server",
            "cloudserver_takeover", "video_export_resolution", "living", "video_preview", "dialogue_arousal_word" })
        {
            PlayerPrefs.DeleteKey(key);
        }
        base.Dispose();
    }

    /// <summary>A studio of template 2 (its presenter is 小美, 101, who can live in realtime, unless
    /// another is named) that waits for a cloud live machine.</summary>
    private static string CloudLiveStudio(Backend backend, string figureId = "")
    {
        string studioId = backend.Post("/internal/studio/createStudio", new Dictionary<string, string>
        {
            { "template_id", "2" }, { "studio_type", "2" }, { "studio_name", "云直播间" }, { "figure_id", figureId }, { "version", "2" }
        })["data"]["id"].ToString();
        Assert.Equal(0, (int)backend.Post("/internal/studio/updateStudio", new Dictionary<string, string> { { "id", studioId }, { "cloud_live", "1" } })["code"]);
        return studioId;
    }

    /// <summary>The app started as the cloud live machine: in cloud server live mode with the
    /// machine's id, as its settings start it.</summary>
    private static void StartMachine(string machineUuid)
    {
        PlayerPrefs.SetString("system_uuid", machineUuid);
        CommonUtil.CloudServerLive = true;
        MainContainer.Instance.viewSwitch("cloudserverlive");
    }

    /// <summary>A studio waiting for a cloud live, taken over by the app started as the machine: runs
    /// frames until its realtime live is up and linked.</summary>
    private static string RealtimeLive(Backend backend)
    {
        string studioId = CloudLiveStudio(backend);
        StartMachine(LIVE_MACHINE);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "realtimeLiving", 40));
        Assert.True(Logged(backend.Server, 0, " realtime connected studio=" + studioId, 20));
        return studioId;
    }

    /// <summary>Whether the studio's row in the server's store file comes to hold the value.</summary>
    private static bool Stored(Backend backend, string studioId, string field, string value)
    {
        return Player.FramesUntil(() => backend.StudioRow(studioId)?[field]?.ToString() == value);
    }

    private static bool Shown(string name)
    {
        return Player.Displayed(Player.Find(name));
    }

    /// <summary>Runs frames until the server prints, from that line on, a line that ends so.</summary>
    private static bool Logged(StudioServerProcess server, int from, string end, double seconds = 10)
    {
        return Player.FramesUntil(() => server.Lines.Skip(from).Any(l => l.EndsWith(end)), seconds);
    }

    [Fact]
    public async Task ARealtimeLiveSpeaksItsVoicesEndsThemOnPauseAndFindsALostLinkAgain()
    {
        using var backend = new Backend();
        Player.StartApp();
        string studioId = RealtimeLive(backend);

        // The scene's voice goes to the presenter socket in PCM frames.
        Assert.True(Player.FramesUntil(() => output.ToString().Contains("RealtimeController SendVoicePCM:6828,"), 15));

        // Paused, the voice is ended (a final frame) until the live goes on.
        StandInPlayer.Input("click RoomTopBarPause");
        Assert.True(Shown("LivingPauseMaskWrap"));
        int paused = backend.Server.Lines.Count;
        Assert.True(Player.FramesUntil(() => backend.Server.Lines.Skip(paused).Any(l => l.Contains(" realtime audio end studio=" + studioId + " ")), 5));
        StandInPlayer.Input("click RoomTopBarResume");
        Assert.False(Shown("LivingPauseMaskWrap"));

        // The stream stops and the server goes away before it can be made again: the studio tries
        // again until the server is back, then links to the new stream. The studio's main socket
        // has the stop (studioStreamStop), as a socket of the test's own for the studio sees, before
        // the server goes.
        using ClientWebSocket watcher = await Room.MainSocket(backend, studioId);
        await Room.Receive(watcher, "mainRelation");
        backend.Post("/internal/studio/realtimeClose", new Dictionary<string, string> { { "studio_id", studioId } });
        await Room.Receive(watcher, "studioStreamStop");
        backend.Server.Dispose();
        Assert.True(Player.FramesUntil(() => output.ToString().Contains("reRealtimeCreate err:")));
        using var again = new StudioServerProcess(new Uri(backend.Host).Port, Path.Combine(backend.Dir, "store.json"));
        Assert.True(Logged(again, 0, " POST /internal/studio/realtimeCreate code=0", 15));
        Assert.True(Logged(again, 0, " realtime connected studio=" + studioId, 15));
        Assert.Equal("realtimeLiving", RoomController.Instance.PageStatus);
        int sent = output.ToString().Length;
        Assert.True(Player.FramesUntil(() => output.ToString().Substring(sent).Contains("RealtimeController SendVoicePCM:6828,"), 5));
    }

    [Fact]
    public void TheWakeWordIsSavedAndTheOnlineRecordStartsAndStopsThroughTheHelper()
    {
        using var backend = new Backend();
        Player.StartApp();
        WinNotify helper = Player.Helper;
        string studioId = RealtimeLive(backend);
        Assert.True(Player.FramesUntil(() => Shown("DialogueWrap"), 15));
        Assert.Equal("唤醒词:无", ((Label)Player.Find("DialogueWRWTitle")).text);

        // Without a word, the online record starts with none.
        Assert.True(Logged(backend.Server, 0, " GET /internal/studio/dialogueArousalWord code=0"));
        Player.FramesUntil(() => PlayerPrefs.GetString("dialogue_arousal_word") != "", 2);
        StandInPlayer.Input("click DialogueWSSIcon");
        Assert.Equal("", (string)helper.Next("OpeanIatOnlineRecord")["dialogue_arousal_word"]);
        StandInPlayer.Input("click DialogueWSRMask");
        helper.Next("CloseIatOnlineRecord");

        // The wake word is edited in its dialog and kept by the server.
        StandInPlayer.Input("click DialogueWRWMask");
        Assert.True(Player.FramesUntil(() => Shown("WakeUpWordSave")));
        StandInPlayer.Input("type WakeUpWordIpt 小美你好");
        StandInPlayer.Input("click WakeUpWordSave");
        Assert.True(Player.FramesUntil(() => ((Label)Player.Find("DialogueWRWTitle")).text == "唤醒词:小美你好"));
        Assert.Null(Player.Find("WakeUpWordSave"));
        Assert.True(Stored(backend, studioId, "arousal_word", "小美你好"));

        // The dialogue starts the helper's online record with the studio, its token, the word and
        // the socket path, and stops it again.
        StandInPlayer.Input("click DialogueWSSIcon");
        JObject record = helper.Next("OpeanIatOnlineRecord");
        Assert.Equal(studioId, (string)record["studio_id"]);
        Assert.Equal(PlayerPrefs.GetString("token"), (string)record["token"]);
        Assert.Equal("小美你好", (string)record["dialogue_arousal_word"]);
        Assert.Equal("/ws?unionid=" + PlayerPrefs.GetString("unionid"), (string)record["ws_path"]);
        Assert.True(Shown("DialogueWSStart"));
        Assert.False(Shown("DialogueWRow"));
        StandInPlayer.Input("click DialogueWSRMask");
        helper.Next("CloseIatOnlineRecord");
        Assert.False(Shown("DialogueWSStart"));
        Assert.True(Shown("DialogueWRow"));
    }

    [Fact]
    public void TheCameraNoiseAndSoundCardPopupsOfTheLiveAreAnsweredByTheHelper()
    {
        using var backend = new Backend();
        Player.StartApp();
        WinNotify helper = Player.Helper;
        helper.Refuse("QueryVCardStatus");
        RealtimeLive(backend);

        // The live asks whether the sound card is on; the helper says no, so the switch offers it.
        helper.Next("QueryVCardStatus");
        Assert.True(Player.FramesUntil(() => Shown("VCardIcon1"), 5));
        Assert.False(Shown("VCardIcon2"));

        // The camera: opened with the studio's screen mode, then closed.
        Assert.True(Shown("ExePopupWClose"));
        StandInPlayer.Input("click ExePopupOMask");
        Assert.Equal("2", (string)helper.Next("OpeanCamera")["screenMode"]);
        Assert.True(Shown("ExePopupWOpen"));
        Assert.False(Shown("ExePopupWClose"));
        StandInPlayer.Input("click ExePopupCMask");
        helper.Next("CloseCamera");
        Assert.True(Shown("ExePopupWClose"));

        // The noise overlay over the scene, on and off.
        GameObject noise = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "HiddenParent").gameObject;
        StandInPlayer.Input("click NoiseWIcon1");
        Assert.True(noise.activeSelf);
        Assert.True(Shown("NoiseWIcon2"));
        StandInPlayer.Input("click NoiseWIcon2");
        Assert.False(noise.activeSelf);
        Assert.True(Shown("NoiseWIcon1"));

        // The sound card: switched on; switching it off is refused, so it stays on.
        StandInPlayer.Input("click VCardIcon1");
        Assert.Equal("True", (string)helper.Next("SwitchAudio")["on"]);
        Assert.True(Player.FramesUntil(() => RegisterVSC.isVAudioOn));
        Assert.True(Shown("VCardIcon2"));
        helper.Refuse("SwitchAudio");
        StandInPlayer.Input("click VCardIcon2");
        Assert.Equal("False", (string)helper.Next("SwitchAudio")["on"]);
        // The helper answers in order, so the refusal is handled once a later request is answered.
        bool answered = false;
        ConnectManager.Instance.send(SocketMessage.getQueryVCardStatus(), reply => answered = true);
        Assert.True(Player.FramesUntil(() => answered));
        Assert.True(RegisterVSC.isVAudioOn);
    }

    [Fact]
    public void AStudioStartTakesTheStudioOverForACloudLiveAndAStudioEndGivesItBack()
    {
        using var backend = new Backend();
        // The app keeps the takeover setting of the cloud live machines.
        PlayerPrefs.SetInt("api_takeover", 1);
        Player.StartApp();
        string studioId = CloudLiveStudio(backend);
        // The main socket is the owner's.
        Assert.True(Logged(backend.Server, 0, " user=tester"));

        // The presenter's video cannot be saved (a folder stands in its place), so its download
        // fails.
        string figure = Application.persistentDataPath + "/aihuman/figure_101.mp4";
        File.Delete(figure);
        Directory.CreateDirectory(figure);

        // A cloud live machine takes the studio: the server starts it on the owner's studio. The
        // material list is asked for again until it is answered (the first request finds no
        // server), and the materials until the presenter's video is there; then the live starts.
        using var http = new HttpClient();
        CommonUtil.API_HOST = "http://127.0.0.1:" + StudioServerProcess.FreePort();
        int asked = output.ToString().Length;
        http.GetStringAsync(backend.Host + "/internal/cloud/livingData?machine_uuid=" + LIVE_MACHINE).Wait();
        Assert.True(Player.FramesUntil(() => Shown("cloudlive") && Shown("ResourceLoadingWrap")));
        Assert.True(Player.FramesUntil(() => output.ToString().Substring(asked).Contains("unity error:")));
        CommonUtil.API_HOST = backend.Host;
        Assert.True(Player.FramesUntil(() => output.ToString().Contains("DownloaderWidget failed  " + backend.Host + "/files/aihuman/figure_101.mp4")));
        Assert.False(Player.FramesUntil(() => Shown("liveDetail"), 2));
        Directory.Delete(figure);
        Assert.True(Player.FramesUntil(() => Shown("liveDetail")));
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "realtimeLiving", 40));
        Assert.Equal(int.Parse(studioId), PlayerPrefs.GetInt("takeover_studio"));
        Assert.Equal(1, PlayerPrefs.GetInt("takeover_stream"));
        Assert.Equal("rtmp://127.0.0.1:1935/live/cloud402", PlayerPrefs.GetString("takeover_streamaddr"));
        Assert.True(File.Exists(Application.persistentDataPath + "/aihuman/figure_101.mp4"));
        Assert.True(Logged(backend.Server, 0, " realtime connected studio=" + studioId, 20));
        Assert.True(Stored(backend, studioId, "living", "1"));

        // The takeover ends (studioEnd): the live stops and the app waits for the next one.
        int ended = backend.Server.Lines.Count;
        backend.Post("/internal/cloud/livingOpenStatus", new Dictionary<string, string> { { "studio_id", studioId }, { "status", "20" } });
        Assert.True(Logged(backend.Server, ended, " studio callbackNotice studio=" + studioId + " action=end id="));
        Assert.True(Logged(backend.Server, ended, " POST /internal/studio/realtimeClose code=0"));
        Assert.True(Player.FramesUntil(() => Shown("cloudlive")));
        Assert.Equal(0, PlayerPrefs.GetInt("takeover_studio"));
        Assert.False(RoomController.Instance.RealtimeLiving);
        Assert.True(Stored(backend, studioId, "living", "0"));
    }

    [Fact]
    public void TheCloudServerLiveMachineTakesOverTheStudioTheServerGivesIt()
    {
        using var backend = new Backend();
        // The machine has no user's unionid.
        PlayerPrefs.DeleteKey("unionid");
        Player.StartApp();
        string studioId = CloudLiveStudio(backend);
        string owner = PlayerPrefs.GetString("token");
        StartMachine(LIVE_MACHINE);

        // The white-listed machine polls for a studio and takes it over with its owner's token.
        Assert.True(Player.FramesUntil(() => Shown("liveDetail"), 15));
        Assert.Equal(studioId, PlayerPrefs.GetString("studio_id"));
        Assert.Equal(owner, PlayerPrefs.GetString("token"));
        Assert.Equal("720P", PlayerPrefs.GetString("video_export_resolution"));
        Assert.True(Logged(backend.Server, 0, " cloud live takeover started studio=" + studioId));
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "realtimeLiving", 40));
        Assert.True(Logged(backend.Server, 0, " POST /internal/cloud/livingOpenStatus code=0"));
        Assert.True(Stored(backend, studioId, "living_open_status", "10"));

        // The takeover ends (status 20): studioEnd reaches the machine, whose live stops.
        int ended = backend.Server.Lines.Count;
        backend.Post("/internal/cloud/livingOpenStatus", new Dictionary<string, string> { { "studio_id", studioId }, { "status", "20" } });
        Assert.True(Logged(backend.Server, ended, " studio callbackNotice studio=" + studioId + " action=end id="));
        Assert.True(Player.FramesUntil(() => Shown("cloudserverlive")));
        Assert.False(RoomController.Instance.RealtimeLiving);
    }

    [Fact]
    public void AMachineNotWhiteListedTakesNoStudio()
    {
        using var backend = new Backend();
        Player.StartApp();
        string studioId = CloudLiveStudio(backend);
        StartMachine("cloud-render-403");

        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Dialog("WMContent"))));
        Assert.Equal("机器不在白名单中", Room.Dialog("WMContent").text);
        Assert.True(Logged(backend.Server, 0, " GET /internal/cloud/livingData code=404", 5));
        Assert.True(Player.FramesUntil(() => Shown("cloudserverlive")));
        Assert.Equal("", PlayerPrefs.GetString("token"));
        Assert.True(Stored(backend, studioId, "cloud_live", "true"));
    }

    [Fact]
    public void AStudioWhosePresenterCannotLiveInRealtimeIsHandedBack()
    {
        using var backend = new Backend();
        Player.StartApp();
        // 小刚 (102) has no realtime presenter.
        string studioId = CloudLiveStudio(backend, "102");
        StartMachine(LIVE_MACHINE);

        Assert.True(Player.FramesUntil(() => Shown("liveDetail"), 15));
        Assert.True(Logged(backend.Server, 0, " cloud live takeover ended studio=" + studioId, 20));
        Assert.True(Player.FramesUntil(() => Shown("cloudserverlive")));
        Assert.True(Stored(backend, studioId, "living_open_status", "15"));
        Assert.True(Stored(backend, studioId, "cloud_live", "false"));
        Assert.DoesNotContain(backend.Server.Lines, l => l.Contains(" realtimeCreate"));
        Assert.Equal(0, PlayerPrefs.GetInt("takeover_studio"));
    }
}
