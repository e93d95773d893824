using System.Text.Json.Nodes;
using Proyecto26;
using UnityEngine;
using Xunit;

/// <summary>
/// Studios and their pages on StudioServer, asked as the studio asks: a studio made from a
/// template, and a page copied and moved.
/// </summary>
public class StudioApiTests : IDisposable
{
    public StudioApiTests()
    {
        StandInPlayer.Reset();
    }

    public void Dispose()
    {
        StandInPlayer.Reset();
    }

    [Fact]
    public void AStudioMadeFromATemplateHasItsPagesAndUnitsUnderNewIds()
    {
        using var backend = new Backend();
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/seed.json")));
        var template = seed["studios"].AsArray().First(s => s["screen"].ToString() == "1");
        var tplPages = seed["pages"].AsArray().Where(p => p["studio_id"].ToString() == template["id"].ToString())
            .OrderBy(p => (int)p["sort_index"]).ToList();

        RoomData studio = Room.CreateStudio(template["id"].ToString(), "1", "我的视频");
        var info = Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb));
        Assert.Equal("我的视频", info.data.name);
        Assert.Equal("1", info.data.screen);
        Assert.Equal("0", info.data.status);

        var pages = Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data;
        Assert.Equal(tplPages.Select(p => p["content"].ToString()), pages.Select(p => p.content));
        for (int i = 0; i < pages.Length; i++)
        {
            var tplUnits = seed["units"].AsArray().Where(u => u["studio_page_id"].ToString() == tplPages[i]["id"].ToString()).ToList();
            Assert.NotEqual(tplPages[i]["id"].ToString(), pages[i].id);
            Assert.Equal(studio.id, pages[i].studio_id);
            Assert.Equal(tplUnits.Select(u => u["unit_type"].ToString()), pages[i].unit_list.Select(u => u.unit_type));
            Assert.All(pages[i].unit_list, u => Assert.Equal(pages[i].id, u.studio_page_id));
            Assert.Empty(pages[i].unit_list.Select(u => u.id).Intersect(tplUnits.Select(u => u["id"].ToString())));
        }
    }

    [Fact]
    public void ACopiedPageMovedUpComesBeforeThePageAboveIt()
    {
        using var backend = new Backend();
        RoomData studio = Room.CreateStudio("1", "1", "我的视频");
        PlayerPrefs.SetString("studio_id", studio.id);
        SceneData[] pages = Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data;

        // The row menu's copy (SceneListController.copyHandle) of the first page goes last.
        var copy = Room.Answer<SceneData>(Room.Post("/internal/studio/createStudioPage", new Dictionary<string, string>
        {
            { "studio_id", studio.id }, { "page_id", pages[0].id }
        }));
        Assert.Equal(0, copy.code);
        Assert.Equal(pages[0].content, copy.data.content);
        Assert.Equal(0, Room.Answer<string>(cb => SceneSrv.updateSceneSort(copy.data.studio_id, copy.data.id, "up", cb)).code);

        var list = Room.Answer<SceneData[]>(cb => RestClient.Request(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/studioPageList?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } }
        }).Then(cb));
        Assert.Equal(new[] { pages[0].id, copy.data.id, pages[1].id }, list.data.Select(p => p.id));
        var units = Room.Answer<SceneData[]>(cb => SceneSrv.getPageUnitAll(studio.id, cb)).data.Single(p => p.id == copy.data.id).unit_list;
        Assert.Equal(pages[0].unit_list.Select(u => u.unit_type), units.Select(u => u.unit_type));
        Assert.Empty(units.Select(u => u.id).Intersect(pages[0].unit_list.Select(u => u.id)));
        PlayerPrefs.DeleteKey("studio_id");
    }

    [Fact]
    public void ANonMemberAndAnUnknownTokenGetTheCodesTheCallersCheck()
    {
        using var backend = new Backend(member: false);
        // createStudio's callers send a non-member to the noMember page on 403.
        Assert.Equal(403, Room.Answer<RoomData>(Room.Post("/internal/studio/createStudio", new Dictionary<string, string>
        {
            { "template_id", "1" }, { "studio_type", "1" }, { "studio_name", "我的视频" }, { "figure_id", "" }, { "version", "2" }
        })).code);

        PlayerPrefs.SetString("token", "not-issued");
        Assert.Equal(401, Room.Answer<RoomData>(cb => StudioSrv.studioInfo("1", cb)).code);
    }

    [Fact]
    public void AFailedRequestHandsTheScriptSaveNoText()
    {
        CommonUtil.API_HOST = $"http://127.0.0.1:{StudioServerProcess.FreePort()}";
        bool answered = false;
        string text = "";
        StudioSrv.saveSenceScript("1", "11", "大家好", "1", t => { answered = true; text = t; });
        Assert.True(Player.FramesUntil(() => answered));
        Assert.Null(text);
    }
}
