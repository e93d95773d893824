using System.Text.Json.Nodes;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The room (page liveDetail) on the engine stand-in, joined as the host joins it: the app started
/// as the host starts it, a studio made from a template by the createStudio request, the room
/// opened on it and driven with the device's input lines.
/// </summary>
public class RoomTests : PlayerTest
{
    [Fact]
    public void TheRoomOpensWithItsScenesAndMaterials()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData studio = Room.CreateStudio("2", "2");
        // Two WebM videos of the user's among the studio's materials.
        string webm = Path.Combine(backend.Dir, "clip.webm");
        File.WriteAllBytes(webm, new byte[] { 0x1A, 0x45, 0xDF, 0xA3 });
        for (int i = 0; i < 2; i++)
        {
            // The same file is uploaded twice, and each upload must answer code 0.
            Assert.Equal(0, Room.Answer<MaterialData>(cb => UnitSrv.uploadLocalVideo(studio.id, "", webm, cb)).code);
        }
        Room.Open(studio.id);
        // The loading overlay tells the materials' progress until the scenes are loaded too.
        var loadingTexts = new List<string>();
        // The condition records the overlay text on every frame and stops once the room is
        // initialized, so the list holds each text shown along the way.
        Assert.True(Player.FramesUntil(() =>
        {
            loadingTexts.Add(Room.Dialog("LoadingText").text);
            return RoomController.Instance.IsInit;
        }, 20));
        // At least one frame showed the materials at 100.0% before initialization ended.
        Assert.Contains("素材初始化:100.0%", loadingTexts);

        VisualElement room = Room.Root.Q<VisualElement>("liveDetail");
        Assert.True(Player.Displayed(room));
        Assert.Equal("main", RoomController.Instance.PageStatus);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        Assert.Equal("我的演播室", room.Q<Label>("RoomTopBarTitle").text);
        Assert.True(Player.Displayed(room.Q<VisualElement>("createLive")));
        Assert.True(Player.Displayed(room.Q<VisualElement>("LiveScriptDropdownWrap")));
        Assert.True(Player.Displayed(room.Q<VisualElement>("RankingWrap")));
        Assert.Equal("中文", room.Q<VisualElement>("LiveVmanLangWrap").Q<Label>("DropdownWidgetTitle").text);

        // One live scene and one on-demand scene, each list keeping its trailing element.
        SceneData[] pages = Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data;
        ScrollView live = room.Q<ScrollView>("LiveMLList");
        ScrollView onDemand = room.Q<ScrollView>("LiveMLOnList");
        Assert.Equal(2, live.childCount);
        Assert.Equal(pages[0].id, live[0].Q<VisualElement>("LiveMLLRow").tooltip);
        Assert.Equal(pages[0].title, live[0].Q<Label>("LiveMLLRODNText").text);
        // The first live row is the active one, and its script fills the content field.
        Assert.True(live[0].Q<VisualElement>("LiveMLLRMain").ClassListContains("live-scene-row-active"));
        Assert.Equal(pages[0].content, room.Q<TextField>("BroadcastDWMRSContent").value);
        Assert.Equal(2, onDemand.childCount);
        // The on-demand row is found by its name and by a class built from the page id.
        Assert.NotNull(onDemand.Q<VisualElement>("LiveMLLRow", "live-ondemand-" + pages[1].id));

        MaterialData[] materials = Room.Answer<MaterialData[]>(cb => StudioSrv.studioMaterialList(studio.id, cb)).data;
        Assert.NotEmpty(materials);
        // For a material m3 in studio 5 whose url ends in .webm, the file checked is
        // persistentDataPath plus /materialcache/5/m3.webm. Without that ending, the file has no
        // extension.
        foreach (MaterialData material in materials)
        {
            // A presenter's video goes to the shared aihuman folder, a WebM video keeps its extension.
            Assert.True(File.Exists(Application.persistentDataPath + (material.id.StartsWith("figure")
                ? "/aihuman/" + material.id + ".mp4" : "/materialcache/" + studio.id + "/" + material.id + (material.url.EndsWith(".webm") ? ".webm" : ""))));
        }
        // PlayerPrefs records the studio whose materials were downloaded.
        Assert.Equal(studio.id, PlayerPrefs.GetString("room_material_downloaded"));
    }

    [Fact]
    public void AVideoBeingGeneratedOpensOnItsStatusBar()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData studio = Room.CreateStudio("1", "1");
        // Status 1 makes the studio open on its videoGenerating page instead of main.
        Assert.Equal(0, Room.Answer<string>(cb => StudioSrv.updateStudioStatus(studio.id, "1", cb)).code);
        Room.Open(studio.id);

        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "videoGenerating"));
        VisualElement room = Room.Root.Q<VisualElement>("liveDetail");
        Assert.True(Player.Displayed(room.Q<VisualElement>("MaskRight").Q<VisualElement>("ok")));
        Assert.False(Player.Displayed(room.Q<VisualElement>("RoomTopBarBtnList")));
        Assert.True(Player.Displayed(room.Q<VisualElement>("BroadcastDWMRWLCaption")));
        Assert.False(Player.Displayed(room.Q<VisualElement>("LiveScriptDropdownWrap")));
        Assert.False(Player.Displayed(room.Q<VisualElement>("RankingWrap")));
    }

    [Fact]
    public void TheInteractionSettingsOpenInTheBrowser()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        // Clicking InteractionSetIcon must log an OpenURL for the backend's InteractionSet page
        // that carries the studio id.
        Assert.True(Player.ConsoleShows("OpenURL " + backend.Host + "/web/InteractionSet?studio_id=" + studio.id, 5, "click InteractionSetIcon"));
    }

    [Fact]
    public void TheLanguageChangeIsSaved()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        // The first dropdown of the room is the presenter's language.
        StandInPlayer.Input("click DropdownWidgetMask");
        StandInPlayer.Frame();
        // The second option label, AtIndex(1), is English, and the input's 2 below clicks that
        // same option.
        Label english = Room.Root.Q<ScrollView>("DropDownWidgetContainer").Query<Label>("DropdownOptionText").AtIndex(1);
        Assert.Equal("English", english.text);
        StandInPlayer.Input("click DropdownOptionText 2");

        // Polls the backend until the saved language is en.
        Assert.True(Player.FramesUntil(() => Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).data.lang == "en"));
        Assert.Equal("English", Room.Root.Q<VisualElement>("LiveVmanLangWrap").Q<Label>("DropdownWidgetTitle").text);
        Assert.False(Player.Displayed(Room.Root.Q<ScrollView>("DropDownWidgetContainer")));
    }

    [Fact]
    public void ThePresentersPositionAndCameraDistanceAreSaved()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string presenterId = SceneListController.Instance.AihumanId;

        // Each change is saved before the next, as a user's clicks are.
        StandInPlayer.Input("click BroadcastDWMRWLORight");
        // An empty UnitAttrChangeList is taken as the position change having gone out.
        Assert.True(Player.FramesUntil(() => UnitSrv.UnitAttrChangeList.Count == 0));
        StandInPlayer.Input("click BroadcastDWMRWDODetail");

        // Reads the presenter's saved attributes back from the units of every page.
        Func<UnitAttr> saved = () => Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data
            .SelectMany(page => page.unit_list).First(unit => unit.id == presenterId).attr;
        // The other values are checked only once width 2 from the distance click has been saved.
        Assert.True(Player.FramesUntil(() => saved().width == "2"));
        Assert.Equal("0.82", saved().x);
        Assert.Equal("-0.2", saved().y);
        Assert.Equal("3", saved().height);
        Assert.True(Room.Root.Q<Label>("BroadcastDWMRWLORight").ClassListContains("broadcast-dwmrwl-item-active"));
        Assert.False(Room.Root.Q<Label>("BroadcastDWMRWLOMiddle").ClassListContains("broadcast-dwmrwl-item-active"));
        Assert.True(Room.Root.Q<Label>("BroadcastDWMRWDODetail").ClassListContains("broadcast-dwmrwd-item-active"));

        // The presenter is built again where it now stands, in place of the one before.
        Transform modules = Singleton<ServerDataControll>.Instance._allCreatObj[presenterId].newObj.transform.parent;
        // Exactly one child with an IAiHuman means the old presenter was removed and not kept
        // beside the new one.
        Assert.True(Player.FramesUntil(() => Enumerable.Range(0, modules.childCount).Count(i => modules.GetChild(i).GetComponent<VO.IAiHuman>() != null) == 1));
    }

    [Fact]
    public void TheScriptTipsDialogsOpen()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");

        StandInPlayer.Input("click LiveScriptTipWrap");
        // Dialog gives null until the dialog exists, so the null check comes before Displayed.
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMTitle") != null && Player.Displayed(Room.Dialog("WMTitle"))));
        Assert.Equal("如何停顿?", Room.Dialog("WMTitle").text);
        Assert.Equal(Room.Answer<TipsData>(StudioSrv.studioTips).data.pause_tips, Room.Dialog("WMContent").text);
        StandInPlayer.Input("click WMOK");
        StandInPlayer.Frame();
        // After OK, the dialog is gone from the tree, not just hidden.
        Assert.Null(Room.Dialog("WMOK"));

        // The timed script format shows its own tip.
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LiveScriptTip2Wrap")));
        // The second dropdown is the script format, and its second option is the one that shows
        // the timed-format tip.
        StandInPlayer.Input("click DropdownWidgetMask 2");
        StandInPlayer.Frame();
        StandInPlayer.Input("click DropdownOptionText 2");
        StandInPlayer.Frame();
        StandInPlayer.Input("click LiveScriptTip2Wrap");
        StandInPlayer.Frame();
        Assert.Equal("什么是带时间格式的脚本?", Room.Dialog("WMTitle").text);
    }

    [Fact]
    public void TheBackButtonLeavesTheRoom()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");

        StandInPlayer.Input("click RoomTopBarBack");
        StandInPlayer.Frame();

        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("myLive")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("liveDetail")));
        // Leaving removes the top bar and marks the room as not initialized.
        Assert.Null(Room.Root.Q<VisualElement>("RoomTopBar"));
        Assert.False(RoomController.Instance.IsInit);
    }

    [Fact]
    public void AStudioOfAnotherUserDoesNotOpenAndItsLoadingGoesBack()
    {
        using var backend = new Backend();
        Player.StartApp();
        string token = PlayerPrefs.GetString("token");
        // The studio is created under another user's token, after that user is made a member. The
        // tester's token is restored afterwards.
        PlayerPrefs.SetString("token", backend.Server.SignIn("other"));
        backend.Post("/internal/test/makeMember", new Dictionary<string, string> { { "name", "other" } });
        RoomData studio = Room.CreateStudio("2", "2");
        PlayerPrefs.SetString("token", token);
        // The tester is refused this studio before the room tries to open it.
        Assert.Equal(404, Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).code);

        // Counting lines now limits the search below to requests sent after Open.
        int asked = backend.Server.Lines.Count;
        Room.Open(studio.id);
        // The room's own studioInfo is refused, and a request sent after it is answered after it.
        Assert.True(Player.FramesUntil(() => backend.Server.Lines.Skip(asked).Any(l => l.EndsWith(" GET /internal/studio/studioInfo code=404"))));
        Assert.Equal(404, Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).code);
        Assert.False(RoomController.Instance.IsInit);
        // Nothing loads: there are no scene rows, and the loading overlay stays up until it is
        // cancelled.
        Assert.Empty(Room.Root.Q<ScrollView>("LiveMLList").Query<VisualElement>("LiveMLLRow").ToList());
        Assert.True(Player.Displayed(Room.Dialog("LoadingText")));

        StandInPlayer.Input("click LoadingCancel");
        StandInPlayer.Frame();
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("myLive")));
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
    }

    [Fact]
    public void ANonMemberOpeningTheRoomGetsTheNoMemberPage()
    {
        // The non-member's own studio: the sign-in makes the tester the store's first new row.
        string seedFile = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/seed.json");
        // If seed.json's next_id were 40, the tester's id would be "41".
        string testerId = ((int)JsonNode.Parse(File.ReadAllText(seedFile))["next_id"] + 1).ToString();
        var rows = new JsonObject
        {
            ["studios"] = new JsonArray(new JsonObject
            {
                ["id"] = "9001", ["name"] = "我的演播室", ["studio_type"] = 2, ["status"] = "0", ["interact_group_id"] = "1",
                ["screen"] = "2", ["lang"] = "zh", ["spk_id"] = "", ["spk_name"] = "", ["voice_volume"] = "5", ["voice_speed"] = "5",
                ["live_url"] = "", ["random_type"] = "2", ["live_channel"] = "", ["copy_user_id"] = 0, ["copy_figure_id"] = "",
                ["figure_id"] = "101", ["copy_nickname"] = "", ["index"] = 0, ["user_id"] = testerId, ["template"] = false, ["video"] = ""
            })
        };
        // The backend is started with member set to false and with the studio row above.
        using var backend = new Backend(member: false, rows: rows);
        Player.StartApp();
        // The studio itself is readable, so the noMember page below does not come from a refused
        // studio.
        Assert.Equal(0, Room.Answer<RoomData>(cb => StudioSrv.studioInfo("9001", cb)).code);

        Room.Open("9001");

        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("noMember"))));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("liveDetail")));
    }

    [Fact]
    public void AFailedRequestAsksToEnterTheRoomAgain()
    {
        using var backend = new Backend();
        Player.StartApp();
        RoomData studio = Room.CreateStudio("2", "2");
        // The server stops after the studio is made, so the room's first request fails.
        backend.Server.Dispose();

        Room.Open(studio.id);

        Assert.True(Player.FramesUntil(() => Room.Dialog("WMContent") != null && Player.Displayed(Room.Dialog("WMContent"))));
        Assert.Equal("网络错误", Room.Dialog("WMTitle").text);
        Assert.Equal("网络连接异常，需重新进入直播间", Room.Dialog("WMContent").text);
        Assert.False(RoomController.Instance.IsInit);
    }
}
