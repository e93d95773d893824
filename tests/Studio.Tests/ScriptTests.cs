/*
 * Drives the room's script panel through input lines and checks each result twice: on screen, and
 * against the backend's own answers. Each test opens a new room against a fresh Backend and reads
 * the selected scene's id from PlayerPrefs. It then types, clicks or preloads a file for the open
 * dialog, and pumps frames until the expected state appears. Page and Voices read the server's
 * view of a scene and its voices, while Rows and Shows read the player's view, so a passing test
 * means both agree. Files the tests write go into one temporary folder that Dispose removes.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The script panel of the room: a scene's script edited and saved in plain and timed format, and
/// its recorded voices uploaded through the file-open dialog, listed, moved up and deleted.
/// </summary>
public class ScriptTests : PlayerTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary folder and
    /// files never collide between tests.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public override void Dispose()
    {
        base.Dispose();
        // The recursive delete removes every WAV and text file the test wrote here.
        Directory.Delete(dir, true);
    }

    /// <summary>A recorded voice: a WAV of silence, 16 kHz mono 16 bit, of that many seconds.</summary>
    private string Wav(string name, int seconds)
    {
        string path = Path.Combine(dir, name);
        // 16,000 samples a second times 2 bytes a sample, so 2 seconds gives 64,000 bytes.
        int bytes = 16000 * 2 * seconds;
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("RIFF".ToCharArray());
            // The RIFF size counts everything after this field: the 36 header bytes that follow
            // plus the data, so 64,036 for two seconds.
            writer.Write(36 + bytes);
            writer.Write("WAVEfmt ".ToCharArray());
            // Format chunk: 16 bytes long, format 1 (PCM), 1 channel, 16,000 Hz, 32,000 bytes a
            // second, 2-byte blocks, 16 bits a sample. BinaryWriter writes these little-endian, as
            // WAV expects.
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(16000);
            writer.Write(16000 * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(bytes);
            // A zeroed array is silence in 16-bit PCM.
            writer.Write(new byte[bytes]);
        }
        return path;
    }

    private static SceneData Page(string studioId, string pageId)
    {
        // Room.Answer waits for the callback of the page-unit request. First throws if the scene
        // is missing from the server's list, so a deleted scene fails the test here.
        return Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studioId, cb)).data.First(page => page.id == pageId);
    }

    private static ScriptVoiceData[] Voices(string studioId, string pageId)
    {
        // The server's voice list in its stored order, so moves and deletes can be checked on the
        // backend and not only on screen.
        return Room.Answer<ScriptVoiceData[]>(cb => StudioSrv.genScriptVoiceList(studioId, pageId, cb)).data;
    }

    private static string[] Rows()
    {
        // Titles of every voice row in the order the panel lays them out, top first.
        return Room.Root.Query<Label>("ScriptVoiceWLRTitle").ToList().Select(title => title.text).ToArray();
    }

    private static bool Shows(string title, string content)
    {
        // True only while the message dialog is visible and both its title and content match, so a
        // dialog with other text does not end a wait.
        return Player.Displayed(Room.Dialog("WMTitle")) && Room.Dialog("WMTitle").text == title && Room.Dialog("WMContent").text == content;
    }

    /// <summary>One input line, applied at the start of a frame as the host applies it.</summary>
    private static void Input(string line)
    {
        StandInPlayer.Input(line);
        // Stepping one frame after each line lets the click or typing take effect before the next
        // line or assertion reads the UI.
        StandInPlayer.Frame();
    }

    /// <summary>The script field opened for typing, the script typed and 保存 clicked.</summary>
    private static void Save(string script)
    {
        // The field is read-only until its mask is clicked; typing before that click would leave
        // the script unchanged.
        Input("click BroadcastDWMRSMaskContent");
        Input("type BroadcastDWMRSContent " + script);
        Input("click BroadcastDWMRSBBtn");
    }

    [Fact]
    public void TheScriptIsSavedInPlainAndTimedFormat()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string pageId = PlayerPrefs.GetString("page_id");
        Assert.True(Room.Root.Q<TextField>("BroadcastDWMRSContent").isReadOnly);

        Save("大家好，欢迎来到直播间");
        // The save reaches the server asynchronously, so frames are pumped until the stored
        // content matches.
        Assert.True(Player.FramesUntil(() => Page(studio.id, pageId).content == "大家好，欢迎来到直播间"));
        // A save made without touching the format dropdown stores text_type 1.
        Assert.Equal("1", Page(studio.id, pageId).text_type);
        // The active row in the scene list shows the saved script as well.
        Assert.Equal("大家好，欢迎来到直播间", Room.Root.Q<VisualElement>("LiveMLLRMain", "live-scene-row-active").Q<Label>("LiveMLLRMContent").text);
        // After a successful save the field locks again.
        Assert.True(Room.Root.Q<TextField>("BroadcastDWMRSContent").isReadOnly);

        // The scene selected again, its script in the timed format.
        Input("click LiveMLLRMain");
        Input("click BroadcastDWMRSMaskContent");
        // Choosing the dropdown's second option switches to the timed format, which shows its own
        // tip.
        Input("click DropdownWidgetMask 2");
        Input("click DropdownOptionText 2");
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveScriptTip2Wrap")));
        Input("type BroadcastDWMRSContent 00:02 今天的特价好物限时抢购");
        Input("click BroadcastDWMRSBBtn");
        Assert.True(Player.FramesUntil(() => Page(studio.id, pageId).text_type == "2"));
        Assert.Equal("00:02 今天的特价好物限时抢购", Page(studio.id, pageId).content);
        // The client-side scene list is updated as well as the server.
        Assert.Equal("2", SceneListController.Instance.GetScene(pageId).text_type);
    }

    [Fact]
    public void AnEmptyScriptIsRefusedAndAFailedSaveIsShown()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("1", "1");
        string pageId = PlayerPrefs.GetString("page_id");
        string script = Page(studio.id, pageId).content;

        Save("");
        Assert.True(Player.FramesUntil(() => Shows("提示", "脚本不能为空")));
        // After a refusal the field stays editable, which is why the typing below needs no mask
        // click.
        Assert.False(Room.Root.Q<TextField>("BroadcastDWMRSContent").isReadOnly);
        Input("click WMOK");

        // The scene deleted elsewhere: the server's message is shown, the row keeps its script.
        backend.Post("/internal/studio/delStudioPage", new Dictionary<string, string> { { "studio_id", studio.id }, { "page_id", pageId } });
        // The scene was removed on the backend directly, so this save targets a page that no
        // longer exists.
        Input("type BroadcastDWMRSContent 新的脚本");
        Input("click BroadcastDWMRSBBtn");
        Assert.True(Player.FramesUntil(() => Shows("提示", "场景不存在")));
        // A failed save leaves the row showing the script read before the test, not the typed
        // text.
        Assert.Equal(script, Room.Root.Q<VisualElement>("LiveMLLRMain", "live-scene-row-active").Q<Label>("LiveMLLRMContent").text);
        Input("click WMOK");

        // With the server gone, the request fails at the network level and a different dialog
        // appears.
        backend.Server.Dispose();
        // Clicking the row re-selects the scene so Save starts from a locked field again.
        Input("click LiveMLLRMain");
        Save("新的脚本");
        Assert.True(Player.FramesUntil(() => Shows("网络错误", "请检查网络")));
        // The client's scene keeps the original script after the network failure.
        Assert.Equal(script, SceneListController.Instance.GetScene(pageId).content);
    }

    [Fact]
    public void AFailedRequestHandsTheScriptSaveNoText()
    {
        // Nothing listens on a freshly freed port, so the request fails without reaching any
        // server.
        CommonUtil.API_HOST = $"http://127.0.0.1:{StudioServerProcess.FreePort()}";
        bool answered = false;
        // Starting from an empty string lets the Null check prove that the callback itself passed
        // null.
        string text = "";
        StudioSrv.saveSenceScript("1", "11", "大家好", "1", t => { answered = true; text = t; });
        Assert.True(Player.FramesUntil(() => answered));
        Assert.Null(text);
    }

    [Fact]
    public void RecordedVoicesAreUploadedListedMovedUpAndDeleted()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string pageId = PlayerPrefs.GetString("page_id");
        // The voice tab shows the voice list and hides the script field's top bar.
        Input("click LiveScriptTypeWVoice");
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("ScriptVoiceWrap")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("BroadcastDWMRSTop")));

        // PickFile sets what the open dialog returns; clicking the upload button opens the dialog
        // and sends the file.
        Room.PickFile(Wav("开场.wav", 2));
        Input("click ScriptVoiceWBtn");
        Assert.True(Player.FramesUntil(() => Rows().Length == 1));
        Assert.Equal("开场.wav", Rows()[0]);
        // Once the scene has a recorded voice, voice_type becomes 2; before any upload it is 1, as
        // the failed-upload test checks.
        Assert.Equal("2", Page(studio.id, pageId).voice_type);
        VisualElement row = Room.Root.Q<VisualElement>("LiveMLLRMain", "live-scene-row-active");
        // The scene row swaps its content label for a voice marker.
        Assert.True(Player.Displayed(row.Q<VisualElement>("LiveMLLRMVoice")));
        Assert.False(Player.Displayed(row.Q<Label>("LiveMLLRMContent")));
        // The loading dialog is closed once the upload finishes.
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));

        Room.PickFile(Wav("讲解.wav", 1));
        Input("click ScriptVoiceWBtn");
        Assert.True(Player.FramesUntil(() => Rows().Length == 2));
        // A new upload is appended below the existing rows.
        Assert.Equal(new[] { "开场.wav", "讲解.wav" }, Rows());

        // The first row cannot go higher; the second changes places with it.
        Input("click ScriptVoiceWLRIUp");
        // The trailing 2 targets the second row's button.
        Input("click ScriptVoiceWLRIUp 2");
        Assert.True(Player.FramesUntil(() => Rows()[0] == "讲解.wav"));
        // The swap is stored on the server too, not only redrawn.
        Assert.Equal(new[] { "讲解.wav", "开场.wav" }, Voices(studio.id, pageId).Select(voice => voice.content));

        // After the move, the second row holds the first upload, so that upload is the one
        // deleted.
        Input("click ScriptVoiceWLRDel 2");
        Assert.True(Player.FramesUntil(() => Rows().Length == 1));
        // Single throws unless exactly one voice is left.
        Assert.Equal("讲解.wav", Voices(studio.id, pageId).Single().content);
    }

    [Fact]
    public void ACancelledOrFailedUploadChangesNothing()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string pageId = PlayerPrefs.GetString("page_id");
        Input("click LiveScriptTypeWVoice");

        Room.PickFile(null);
        Input("click ScriptVoiceWBtn");
        // This is checked at once, without pumping frames: a pick that returns nothing starts no
        // upload, so no loading dialog appears.
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        Assert.Empty(Voices(studio.id, pageId));

        // A file that is no audio: the server refuses it.
        string notAudio = Path.Combine(dir, "脚本.wav");
        // The file has a .wav name but text inside, so only its content can lead to the refusal.
        File.WriteAllText(notAudio, "大家好");
        Room.PickFile(notAudio);
        Input("click ScriptVoiceWBtn");
        Assert.True(Player.FramesUntil(() => Shows("操作失败", "只支持mp3、wav格式的音频")));
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        Assert.Empty(Voices(studio.id, pageId));
        // voice_type stays 1 because no voice was stored.
        Assert.Equal("1", Page(studio.id, pageId).voice_type);
        Input("click WMOK");

        // A voice deleted elsewhere: its row's delete shows the server's message.
        Room.PickFile(Wav("开场.wav", 1));
        Input("click ScriptVoiceWBtn");
        Assert.True(Player.FramesUntil(() => Rows().Length == 1));
        // The voice is removed on the backend by its server id, so the row still on screen points
        // at a missing voice.
        backend.Post("/internal/voice/delScriptVoice", new Dictionary<string, string> { { "studio_id", studio.id }, { "id", Voices(studio.id, pageId)[0].id } });
        Input("click ScriptVoiceWLRDel");
        Assert.True(Player.FramesUntil(() => Shows("提示", "配音不存在")));
        Input("click WMOK");

        backend.Server.Dispose();
        Input("click ScriptVoiceWBtn");
        // With the server down, the upload fails before any answer and the network dialog is
        // shown.
        Assert.True(Player.FramesUntil(() => Shows("上传失败", "网络链接失败，请检查网络")));
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        // The remaining row is untouched by the failed upload.
        Assert.Equal(new[] { "开场.wav" }, Rows());
    }
}
