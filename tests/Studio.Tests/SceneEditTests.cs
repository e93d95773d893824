/*
 * Each test opens a new studio from a template with Room.OpenNew, drives the room through
 * Player.Input, then reads the server's copy back, so a check covers both what the room shows and
 * what was stored. Pages asks the server for every page with its units. Units, Newest and Unit all
 * read from that answer, so each call sees the latest state. Field reads the displayed TextField
 * of a name, since panels share field names. SignInAs swaps the token in PlayerPrefs, and later
 * calls then go out as that user. Every test owns a Backend that is disposed when it ends.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The room's scenes and canvas, driven as the host drives them: the scene list (blank scene, copies,
/// delete, order, selection, the settings popup) and the units of the canvas
/// (added, edited in the right panel, selected with a click on their element, moved, layered, copied
/// and pasted, deleted, with undo and redo), and the scene's thumbnail taken after a change.
/// </summary>
public class SceneEditTests : PlayerTest
{
    /// <summary>
    /// Room.Answer runs frames until the getPageUnitAll callback fires, so every call makes a fresh
    /// request and returns the pages in the server's order.
    /// </summary>
    private static SceneData[] Pages(string studioId)
    {
        return Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studioId, cb)).data;
    }

    /// <summary>
    /// Flattens the units of every page, scene or not, into one array; callers filter by page or
    /// type themselves.
    /// </summary>
    private static UnitData[] Units(string studioId)
    {
        return Pages(studioId).SelectMany(page => page.unit_list).ToArray();
    }

    /// <summary>The unit made last (ids grow).</summary>
    private static UnitData Newest(string studioId)
    {
        // Ids are compared as numbers: with ids "9" and "10", a string order would pick "9", while
        // int.Parse picks 10. A non-numeric id or an empty list makes this throw.
        return Units(studioId).OrderBy(unit => int.Parse(unit.id)).Last();
    }

    private static UnitData Unit(string studioId, string unitId)
    {
        // Returns null once the unit is gone, which the delete and undo checks wait for.
        return Units(studioId).FirstOrDefault(unit => unit.id == unitId);
    }

    private static ScrollView List(string name)
    {
        return Room.Root.Q<ScrollView>(name);
    }

    /// <summary>The title shown on the list's row i.</summary>
    private static string Title(string list, int i)
    {
        // i indexes the ScrollView's children directly.
        return List(list)[i].Q<Label>("LiveMLLRODNText").text;
    }

    private static VisualElement Panel(string name)
    {
        return Room.Root.Q<VisualElement>(name);
    }

    private static string Field(string name)
    {
        // Takes the first displayed field of that name, because hidden panels keep fields with the
        // same names. First throws if none is displayed.
        return Room.Root.Query<TextField>(name).ToList().First(Player.Displayed).value;
    }

    private static void SignInAs(Backend backend, string name, bool member)
    {
        var user = new Dictionary<string, string> { { "name", name } };
        // The server hands out a token for the name. Making the user a member happens before the
        // token is stored.
        string token = backend.Server.SignIn(name);
        if (member)
        {
            backend.Post("/internal/test/makeMember", user);
        }
        // The room reads the token from PlayerPrefs, so every request from here on is made as this
        // user.
        PlayerPrefs.SetString("token", token);
    }

    [Fact]
    public void ScenesAreAddedCopiedDeletedMovedAndSelected()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        SceneData first = Pages(studio.id)[0];

        // A blank scene: named by its place in the list; the add menu closes, and opens again when
        // the pointer enters its button.
        Player.Input("click LiveMLLAMBlank");
        // The list's child count grows by one with each scene added: 3 here, 5 after the two
        // copies, and 4 again after the delete.
        Assert.True(Player.FramesUntil(() => List("LiveMLList").childCount == 3));
        Assert.Equal("场景2", Title("LiveMLList", 1));
        // A row's tooltip holds its scene's id, which ties the row to the server's page.
        string blankId = List("LiveMLList")[1].Q<VisualElement>("LiveMLLRow").tooltip;
        Assert.Empty(Pages(studio.id).First(page => page.id == blankId).unit_list);
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LiveMLLAMenu")));
        Player.Input("enter LiveMLLAdd");
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveMLLAMenu")));

        // 复制当前场景 copies the last live scene.
        Player.Input("click LiveMLLAMCopy");
        Assert.True(Player.FramesUntil(() => List("LiveMLList").childCount == 4));
        Assert.Equal("场景3", Title("LiveMLList", 2));

        // The row menu (right button) copies its own scene with its units, and closes itself only.
        Player.Input("enter LiveMLLAdd", "rclick LiveMLLRMain");
        Assert.True(Player.Displayed(List("LiveMLList")[0].Q<VisualElement>("LiveMLLRMMenu")));
        Player.Input("click LiveMLLRMCopy");
        Assert.True(Player.FramesUntil(() => List("LiveMLList").childCount == 5));
        // A copy made from the row menu keeps its source's title, while blank scenes and 复制当前场景
        // are named 场景N.
        Assert.Equal(first.title, Title("LiveMLList", 3));
        Assert.False(Player.Displayed(List("LiveMLList")[0].Q<VisualElement>("LiveMLLRMMenu")));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveMLLAMenu")));
        string copyId = List("LiveMLList")[3].Q<VisualElement>("LiveMLLRow").tooltip;
        SceneData copy = Pages(studio.id).First(page => page.id == copyId);
        Assert.Equal(first.unit_list.Select(unit => unit.unit_type), copy.unit_list.Select(unit => unit.unit_type));

        // Deleted: the scenes after it are numbered again.
        Player.Input("rclick LiveMLLRMain 2", "click LiveMLLRMDel");
        Assert.True(Player.FramesUntil(() => List("LiveMLList").childCount == 4));
        Assert.Equal("场景2", Title("LiveMLList", 1));
        Assert.DoesNotContain(Pages(studio.id), page => page.id == blankId);

        // Moved up one place, in the list and on the server.
        Player.Input("click SceneMenuUp 3");
        Assert.True(Player.FramesUntil(() => List("LiveMLList")[1].Q<VisualElement>("LiveMLLRow").tooltip == copyId));
        // Only pages of page_type "0" take part in the scene order on the server.
        Assert.Equal(new[] { first.id, copyId }, Pages(studio.id).Where(page => page.page_type == "0").Take(2).Select(page => page.id));

        // Selected: the script panel and the canvas show it; the shared presenter keeps its video.
        Player.Input("click LiveMLLRMain 2");
        Assert.Equal(copyId, PlayerPrefs.GetString("page_id"));
        Assert.True(List("LiveMLList")[1].Q<VisualElement>("LiveMLLRMain").ClassListContains("live-scene-row-active"));
        Assert.False(List("LiveMLList")[0].Q<VisualElement>("LiveMLLRMain").ClassListContains("live-scene-row-active"));
        Assert.Equal(first.title + "脚本", Room.Root.Q<Label>("BroadcastDWMRSTitle").text);
        // Units appear in the scene as GameObjects named by their unit id. Only the selected
        // scene's presenter is active.
        Assert.True(GameObject.Find(copy.unit_list.First(unit => unit.unit_type == "4").id).activeInHierarchy);
        Assert.False(GameObject.Find(first.unit_list.First(unit => unit.unit_type == "4").id).activeInHierarchy);
        Assert.EndsWith("/aihuman/figure_101.mp4", SceneListController.Instance.aihumanUnit.mat_localpath);
    }

    [Fact]
    public void TheSceneSettingsAreSaved()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        Player.Input("click SceneMenuSetting");
        Assert.Equal(Title("LiveMLList", 0), Room.Root.Q<TextField>("SceneSettingTitleIpt").value);
        // The generic action, then the presenter's actions.
        Assert.Equal(new[] { "通用动作", "介绍商品", "欢迎观众" },
            UIName.GetAttchView("Root_Dialogs").Query<Label>("SceneSettingActionRow").ToList().Select(row => row.text));
        // Action row 2 is 介绍商品, which the server stores as figure_action_id 111.
        Player.Input("type SceneSettingTitleIpt 新品开场", "click SceneSettingActionRow 2", "click SceneSettingSave");

        // The settings dialog has closed once its title field is gone from the root.
        Assert.True(Player.FramesUntil(() => Room.Root.Q<TextField>("SceneSettingTitleIpt") == null));
        Assert.Equal("新品开场", Title("LiveMLList", 0));
        // The action label updates a few frames after the title does, hence the wait.
        Assert.True(Player.FramesUntil(() => List("LiveMLList")[0].Q<Label>("LalbeSceneAction").text == "介绍商品"));
        SceneData saved = Pages(studio.id)[0];
        Assert.Equal("新品开场", saved.title);
        Assert.Equal("111", saved.figure_action_id);
    }

    [Fact]
    public void ATextIsAddedEditedLayeredAndDeletedInTheRightPanel()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        string pageId = Pages(studio.id)[0].id;
        int unitCount = Units(studio.id).Length;

        Player.Input("click BroadcastDWMRWLRow");
        Assert.True(Player.FramesUntil(() => Units(studio.id).Length == unitCount + 1));
        UnitData text = Newest(studio.id);
        // A new text unit is type "4", placed on the first page, with a default content of 请输入文字.
        Assert.Equal(("4", pageId, "请输入文字"), (text.unit_type, text.studio_page_id, text.attr.content));
        Assert.True(GameObject.Find(text.id).activeInHierarchy);
        Assert.True(Player.Displayed(Panel("BroadcastDWMRTextEdit")));
        Assert.Equal("请输入文字", Field("WidgetContent"));

        // Fields are saved when they lose the focus; colour and font are picked from their lists.
        Player.Input("type WidgetContent 限时特价", "type WidgetY 0.2", "click WidgetTextColor 2",
            "click DropdownWidgetMask 2", "click DropdownOptionText 3");
        // The font is saved last, so once it arrives the earlier fields have been saved too.
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id).attr.font == "鸿蒙黑体"));
        UnitAttr attr = Unit(studio.id, text.id).attr;
        Assert.Equal(("限时特价", "0.2", "#FF0000"), (attr.content, attr.y, attr.color));
        Assert.Equal("鸿蒙黑体", Panel("WidgetTextFontDropdown").Q<Label>("DropdownWidgetTitle").text);

        // To the bottom layer: the page's layers are numbered again from 0.
        Player.Input("click WidgetLayerBottom");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id).attr.hierarchy == "0"));
        // Units of type "1" take no layer. The remaining units of the page must hold 0 to n-1 with
        // no gaps: four units give 0, 1, 2, 3.
        string[] layers = Units(studio.id).Where(unit => unit.studio_page_id == pageId && unit.unit_type != "1")
            .Select(unit => unit.attr.hierarchy).OrderBy(int.Parse).ToArray();
        Assert.Equal(Enumerable.Range(0, layers.Length).Select(i => i.ToString()), layers);

        Player.Input("click WidgettextDelWrap");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id) == null));
        Assert.False(Player.Displayed(Panel("BroadcastDWMRTextEdit")));
        // The unit is also dropped from _allCreatObj, the id-keyed table of created objects.
        Assert.False(Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(text.id));
    }

    [Fact]
    public void AUnitClickedOnTheCanvasIsMovedCopiedPastedAndDeletedWithUndoAndRedo()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        UnitData text = Pages(studio.id)[0].unit_list.First(unit => unit.unit_type == "4");

        // A click on its element selects the unit: the right panel shows it.
        Player.Input("click " + text.id);
        // Clicking the element makes it the canvas's current unit, and the text panel is filled
        // from it.
        Assert.Equal(text.id, UICanvasManagerInit.Instance.GetCurrentId());
        Assert.Equal(text.attr.content, Field("WidgetContent"));

        // A nudge up, undone and done again.
        Player.Input("key UpArrow");
        // One UpArrow press moves the unit to y "0.102". Ctrl+Z restores the y it had before, and
        // Ctrl+Y repeats the move.
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id).attr.y == "0.102"));
        Player.Input("key LeftControl Z");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id).attr.y == text.attr.y));
        Player.Input("key LeftControl Y");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id).attr.y == "0.102"));

        // A copy pasted on the page (the command bar does what the keys do); undo deletes it, redo
        // brings it back under its id.
        int unitCount = Units(studio.id).Length;
        Player.Input("click CmdPanelCopy", "click CmdPanelPaste");
        Assert.True(Player.FramesUntil(() => Units(studio.id).Length == unitCount + 1));
        UnitData pasted = Newest(studio.id);
        // The paste copies the unit as it stands now, including the nudged y.
        Assert.Equal((text.attr.content, "0.102"), (pasted.attr.content, pasted.attr.y));
        Player.Input("click CmdPanelUndo");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, pasted.id) == null));
        // Undoing the paste deletes it on the server and removes its object from _allCreatObj.
        Assert.False(Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(pasted.id));
        Player.Input("click CmdPanelRedo");
        // Redo brings back the same id, not a new unit.
        Assert.True(Player.FramesUntil(() => Unit(studio.id, pasted.id) != null));
        Assert.True(GameObject.Find(pasted.id).activeInHierarchy);

        // Delete removes the selected unit, not the pasted one.
        Player.Input("key Delete");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, text.id) == null));
        Assert.NotNull(Unit(studio.id, pasted.id));
        Assert.Equal("", UICanvasManagerInit.Instance.GetCurrentId());
    }

    [Fact]
    public void ImagesAndCaptionsAreAdded()
    {
        using var backend = new Backend();
        // Template 1, studio type 1 is the template these image and caption units are added to.
        RoomData studio = Room.OpenNew("1", "1");
        string dir = Directory.CreateTempSubdirectory().FullName;
        string image = Path.Combine(dir, "poster.png");
        // These four bytes are enough for the pick and the upload to go through.
        File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
        int unitCount = Units(studio.id).Length;

        // A picked image is uploaded, then its unit is added; with the ratio locked, the height
        // follows the width.
        Room.PickFile(image);
        Player.Input("click BroadcastDWMRWLImg");
        Assert.True(Player.FramesUntil(() => Units(studio.id).Length == unitCount + 1));
        UnitData picture = Newest(studio.id);
        Assert.Equal("5", picture.unit_type);
        Assert.EndsWith(".png", picture.attr.mat_url);
        Assert.True(Player.Displayed(Panel("BroadcastDWMRImgEdit")));
        Player.Input("click BroadcastDWMRLockToggle", "type WidgetWidth 0.6");
        // With the ratio locked, typing a width of 0.6 stores the height as "0.600".
        Assert.True(Player.FramesUntil(() => Unit(studio.id, picture.id).attr.height == "0.600"));

        // A cancelled pick adds nothing.
        Room.PickFile(null);
        Player.Input("click BroadcastDWMRWLImg");
        // Checked right away: a cancelled pick sends no request, so there is nothing to wait for.
        Assert.Equal(unitCount + 1, Units(studio.id).Length);

        // A caption, edited in the text panel.
        Player.Input("click BroadcastDWMRWLCaption");
        Assert.True(Player.FramesUntil(() => Units(studio.id).Length == unitCount + 2));
        UnitData caption = Newest(studio.id);
        // Captions are type "10" but are edited in the text panel. The height is stored exactly as
        // typed.
        Assert.Equal("10", caption.unit_type);
        Assert.True(Player.Displayed(Panel("BroadcastDWMRTextEdit")));
        Player.Input("type WidgetHeight 0.15");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, caption.id).attr.height == "0.15"));
    }

    [Fact]
    public void RankingsAndQuizzesAreAddedWithTheirActivities()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");

        Player.Input("click RankingWrap");
        Assert.True(Player.FramesUntil(() => Units(studio.id).Any(unit => unit.unit_type == "14")));
        UnitData ranking = Units(studio.id).First(unit => unit.unit_type == "14");
        Assert.Equal("礼物排行榜", Field("WidgetRankName"));
        Player.Input("type WidgetRankName 本场榜单", "click DropdownWidgetMask 2", "click DropdownOptionText");
        // The first option of the activity dropdown is activity 141, and the rank name is saved
        // along with it.
        Assert.True(Player.FramesUntil(() => Unit(studio.id, ranking.id).attr.activity_id == "141"));
        Assert.Equal("本场榜单", Unit(studio.id, ranking.id).attr.rank_name);

        Player.Input("click BroadcastDWMRWLQAPK");
        // The template already holds one quiz (type "13"), so two means the new one was added.
        Assert.True(Player.FramesUntil(() => Units(studio.id).Count(unit => unit.unit_type == "13") == 2));
        UnitData quiz = Newest(studio.id);
        Assert.True(Player.Displayed(Panel("BroadcastDWMRQAPKEdit")));
        // The quiz's activity goes to the quiz selected on the canvas.
        Player.Input("type WidgetDuration 45", "click " + quiz.id, "click DropdownWidgetMask 2", "click DropdownOptionText");
        Assert.True(Player.FramesUntil(() => Unit(studio.id, quiz.id).attr.activity_id == "142"));
        Assert.Equal("45", Unit(studio.id, quiz.id).attr.duration);
    }

    [Fact]
    public void TheSceneThumbnailIsUploadedAfterAChange()
    {
        using var backend = new Backend();
        RoomData studio = Room.OpenNew("2", "2");
        Assert.Equal("", Pages(studio.id)[0].image);

        Player.Input("click BroadcastDWMRWLRow");

        // The thumbnail is uploaded a while after the change, so this waits up to 15 seconds.
        Assert.True(Player.FramesUntil(() => Pages(studio.id)[0].image != "", 15));
        Assert.Equal(0, UnitSrv.LatestUpdate);
        VisualElement poster = List("LiveMLList")[0].Q<VisualElement>("LiveMLLRMImg");
        Assert.NotNull(poster.style.backgroundImage.value.texture);
        // The list row shows the very texture object that LiveSceneList[0] holds.
        Assert.Same(poster.style.backgroundImage.value.texture, SceneListController.Instance.LiveSceneList[0].texture);
    }

    [Fact]
    public void RefusalsAreShown()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");

        // The only live scene is kept.
        Player.Input("rclick LiveMLLRMain", "click LiveMLLRMDel");
        // Deleting the only live scene is refused in the room itself; WMOK then closes that
        // dialog.
        Assert.Equal("当前为直播间唯一场景，无法删除!", Room.Dialog("WMContent").text);
        Player.Input("click WMOK");

        // Another user's change of the studio is refused by the server.
        SignInAs(backend, "other", true);
        string pageId = SceneListController.Instance.LiveSceneList[0].id;
        // PageUnitList maps a page id to its units' ids and types; this picks the page's type "4"
        // unit.
        string textId = UnitSrv.PageUnitList[pageId].First(unit => unit.Value == "4").Key;
        Player.Input("click " + textId, "click WidgettextDelWrap");
        // The server answers the other user's delete with 直播间不存在, shown under 删除组件失败.
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMTitle")?.text == "删除组件失败"));
        Assert.Equal("直播间不存在", Room.Dialog("WMContent").text);
    }

    [Fact]
    public void ANonMemberAddingASceneGetsTheNoMemberPage()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");
        SignInAs(backend, "guest", false);

        Player.Input("click LiveMLLAMBlank");

        // For a non-member, adding a scene swaps the room for the noMember page.
        Assert.True(Player.FramesUntil(() => Player.Displayed(Player.Find("noMember"))));
        Assert.False(Player.Displayed(Player.Find("liveDetail")));
    }

    [Fact]
    public void AFailedSaveOfTheSceneSettingsIsShown()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");
        Player.Input("click SceneMenuSetting", "type SceneSettingTitleIpt 新品开场");
        // The server is stopped before the save, so the request fails. The room then shows the
        // network error, hides its loading text and keeps the old title.
        backend.Server.Dispose();

        Player.Input("click SceneSettingSave");

        Assert.True(Player.FramesUntil(() => Room.Dialog("WMTitle")?.text == "操作失败"));
        Assert.Equal("网络连接失败，请检查网络", Room.Dialog("WMContent").text);
        Assert.False(Player.Displayed(Room.Dialog("LoadingText")));
        Assert.NotEqual("新品开场", Title("LiveMLList", 0));
    }
}
