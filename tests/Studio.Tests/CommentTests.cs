using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The live's comments on the engine stand-in, joined as the host joins them: the live studio's room
/// opened and its live started as 创建直播 starts it, the comment settings saved in their popup, the
/// spider the studio starts (a script of the test's own that keeps its arguments) and the spider's
/// comments (raw netHub frames to StudioServer's /spider), the inserts, the comment groups and the
/// random scripts.
/// </summary>
public class CommentTests : PlayerTest
{
    private const string LIVE_URL = "https://live.douyin.com/123456";

    private readonly string spiderExe = CommonUtil.SPIDER_EXE;

    public override void Dispose()
    {
        StopLive();
        CommonUtil.SPIDER_EXE = spiderExe;
        base.Dispose();
    }

    /// <summary>The live studio's room opened with the helper beside the studio, a gift ranking added
    /// to its scene when asked, and its live started.</summary>
    private RoomData StartLive(bool ranking = false)
    {
        RoomData studio = Room.OpenNew("2", "2");
        if (ranking)
        {
            StandInPlayer.Input("click RankingWrap");
            Assert.True(Player.FramesUntil(() => UnitSrv.PageUnitList.Values.SelectMany(units => units.Keys).Any(id => UnitSrv.getUnit(id).unit_type == "14")));
        }
        StandInPlayer.Input("click createLive");
        Assert.True(Player.FramesUntil(() => Room.Dialog("LivingSettingCreate") != null));
        StandInPlayer.Input("click LivingSettingCreate");
        Assert.True(Player.FramesUntil(() => RoomController.Instance.PageStatus == "living", 40), RoomController.Instance.PageStatus);
        return studio;
    }

    /// <summary>The comment settings popup opened from the live's panel, the channel of that row of
    /// its dropdown picked, the urls typed and saved.</summary>
    private static void SaveCommentSettings(int channel, string liveUrl, string proxyUrl = "")
    {
        StandInPlayer.Input("click LiveCommentSLBtn");
        Assert.True(Player.FramesUntil(() => Room.Dialog("CommentSetSave") != null));
        StandInPlayer.Input("click DropdownWidgetMask");
        StandInPlayer.Input("click DropdownOptionText " + channel);
        StandInPlayer.Input("type CommentSetUrlIpt " + liveUrl);
        StandInPlayer.Input("type CommentSetProxyIpt " + proxyUrl);
        StandInPlayer.Input("click CommentSetSave");
    }

    /// <summary>The spider the studio starts: a script that keeps its arguments in the file it
    /// returns and runs a few seconds, as the real one runs until it is closed.</summary>
    private static string SpiderScript(string folder)
    {
        string args = Path.Combine(folder, "spider.args");
        string script = Path.Combine(folder, "spider.sh");
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + args + "\nsleep 5\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        CommonUtil.SPIDER_EXE = script;
        return args;
    }

    /// <summary>The texts of the comment rows, oldest first.</summary>
    private static List<string> Comments()
    {
        return Room.Root.Q<ScrollView>("LivingCommentList").Query<Label>("LivingCommentText").ToList().Select(label => label.text).ToList();
    }

    [Fact]
    public void TheSpiderStartsWithTheStudiosArgumentsAndClosesThroughTheHelper()
    {
        using var backend = new Backend();
        string args = SpiderScript(backend.Dir);
        RoomData studio = StartLive();

        SaveCommentSettings(1, LIVE_URL, "127.0.0.1:7890");

        // The spider starts with FendaTo's arguments, and its start closes the popup.
        Assert.True(Player.FramesUntil(() => File.Exists(args) && Room.Dialog("CommentSetSave") == null, 30));
        Assert.Equal($"{studio.id} {LIVE_URL} {PlayerPrefs.GetString("token")} 127.0.0.1:7890 False {PlayerPrefs.GetString("unionid")}", File.ReadAllText(args).Trim());
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveingRNoOpenWrap")));

        // It never binds on the server: the keep-alive answers (sent here faster than every 5 s)
        // count it as not connected until the error shows.
        var ping = new WebsocketStruct { cmd = "user.ping", data = new WebsocketStructData { studio_id = studio.id, token = PlayerPrefs.GetString("token") } };
        Label tip = Room.Root.Q<Label>("LivingClimbTip");
        Assert.True(Player.FramesUntil(() =>
        {
            MainContainer.Instance.BestHttpWs.send(ping);
            return tip.text == "服务连接失败";
        }));
        Assert.True(Player.Displayed(tip));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveCommentSIFaile")));

        // Ending the live closes the spider through the helper.
        StandInPlayer.Input("click RoomTopBarStop");
        Assert.True(Player.FramesUntil(() => Player.Helper.Actions.Contains("CloseSpider")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LivingCommentWrap")));
    }

    [Fact]
    public async Task SpiderCommentsReachTheListTheWelcomeBarTheRankingAndThePK()
    {
        using var backend = new Backend();
        SpiderScript(backend.Dir);
        RoomData studio = StartLive(ranking: true);
        SaveCommentSettings(2, LIVE_URL);
        Assert.True(Player.FramesUntil(() => Room.Dialog("CommentSetSave") == null, 30));

        // The spider binds: the server tells the studio, which shows the spider's tip.
        using ClientWebSocket spider = await Room.Spider(backend, studio.id);
        Assert.True(Player.FramesUntil(() => Player.Displayed(Room.Root.Q<VisualElement>("LivingClimbTipWrap"))));

        await Room.Comment(spider, studio.id, "chat", "ann", "今天有什么优惠");
        await Room.Comment(spider, studio.id, "member", "carl", "");
        await Room.Comment(spider, studio.id, "gift", "ann", "小心心");
        await Room.Comment(spider, studio.id, "gift", "ann", "玫瑰");
        await Room.Comment(spider, studio.id, "gift", "bob", "小心心");
        Assert.True(Player.FramesUntil(() => Comments().Count == 4));
        Assert.Equal(new[] { "今天有什么优惠", "小心心", "玫瑰", "小心心" }, Comments());
        Assert.Equal(new[] { "ann", "ann", "ann", "bob" }, Room.Root.Q<ScrollView>("LivingCommentList").Query<Label>("LivingCommentName").ToList().Select(label => label.text));
        // A viewer who came in is welcomed instead.
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LivingWelcomeWrap")));
        Assert.Equal("欢迎carl进入直播间", Room.Root.Q<Label>("LivingWelcomeText").text);

        // The gift ranking unit shows the givers, most gifts first; an answer "a" of a viewer goes
        // to the left side of the Q&A PK.
        string rankingId = UnitSrv.PageUnitList.Values.SelectMany(units => units.Keys).First(id => UnitSrv.getUnit(id).unit_type == "14");
        Assert.True(Player.ConsoleShows("RankList " + rankingId + ": 1 ann 2, 2 bob 1"));
        // The PK's question opens after its pause (10 s) and stays open 30 s.
        Assert.True(Player.FramesUntil(() => GameObject.Find("QAPK").transform.GetChild(0).gameObject.activeSelf, 15));
        await Room.Comment(spider, studio.id, "chat", "dora", "a");
        Assert.True(Player.ConsoleShows("QAPK PKLeft: dora"));

        // The spider goes away: the server tells the studio, which shows the spider's error.
        spider.Abort();
        Assert.True(Player.FramesUntil(() => Room.Root.Q<Label>("LivingClimbTip").text == "爬虫存在异常"));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveCommentSIFaile")));
    }

    [Fact]
    public async Task AnInsertIsAnsweredAsAComment()
    {
        using var backend = new Backend();
        RoomData studio = StartLive();
        TextField input = Room.Root.Q<TextField>("LivingVCIpt");

        // The presenter's tab: the text itself is spoken.
        StandInPlayer.Input("type LivingVCIpt 欢迎新进来的朋友");
        StandInPlayer.Input("click LivingVCBtn");
        Assert.Equal("", input.value);
        Assert.True(Player.FramesUntil(() => Comments().Contains("欢迎新进来的朋友")));
        backend.Server.WaitLine(0, l => l.Contains($" studio interact.direct studio={studio.id} ") && l.EndsWith(" reply=欢迎新进来的朋友"), 5);

        // A reply to a viewer's comment: the comment's row gives the "nickname:" prefix, which is not
        // sent, and the answer is the comment's.
        using ClientWebSocket spider = await Room.Spider(backend, studio.id);
        await Room.Comment(spider, studio.id, "chat", "ann", "有优惠吗");
        Assert.True(Player.FramesUntil(() => Comments().Contains("有优惠吗")));
        string commentId = Room.Root.Q<ScrollView>("LivingCommentList").Children().Last().tooltip;
        StandInPlayer.Input("click LivingCommentReply " + Comments().Count);
        Assert.Equal("ann:", input.value);
        StandInPlayer.Input("type LivingVCIpt ann:今天全场满减");
        StandInPlayer.Input("click LivingVCBtn");
        backend.Server.WaitLine(0, l => l.EndsWith($" studio interact.direct studio={studio.id} id={commentId} reply=今天全场满减"), 5);
        Assert.Equal("", RoomController.Instance.commentIPlayReplayId);

        // The question tab: the question is asked of the server for the studio.
        StandInPlayer.Input("click LivingRBTab 2");
        StandInPlayer.Input("type LivingVCIpt 优惠券满多少可用");
        StandInPlayer.Input("click LivingVCBtn");
        Assert.True(Player.FramesUntil(() => Comments().Contains("优惠券满多少可用")));
        backend.Server.WaitLine(0, l => l.Contains($" studio interact.ask studio={studio.id} "), 5);
    }

    [Fact]
    public void TheCommentSettingsAreSavedAndLayTheRoomOut()
    {
        using var backend = new Backend();
        RoomData studio = StartLive();

        // The channel menu lists the server's channels; one that reads comments needs the live url.
        StandInPlayer.Input("click LiveCommentSLBtn");
        Assert.True(Player.FramesUntil(() => Room.Dialog("CommentSetSave") != null));
        StandInPlayer.Input("click DropdownWidgetMask");
        Assert.Equal(new[] { "直播地址+代理", "直播地址", "不接入评论" },
            Room.Root.Q<ScrollView>("DropDownWidgetContainer").Query<Label>("DropdownOptionText").ToList().Select(label => label.text));
        StandInPlayer.Input("click DropdownOptionText 2");
        // Each pick is stored before the next, as a user's clicks are.
        Assert.True(Player.FramesUntil(() => Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).data.live_channel == "1"));
        StandInPlayer.Input("click CommentSetSave");
        Assert.Equal("请输入直播地址", Room.Dialog("WMContent").text);
        StandInPlayer.Input("click WMOK");

        // Without comments the popup closes on the save and the room lays out its panel as one
        // that reads none.
        StandInPlayer.Input("type CommentSetUrlIpt " + LIVE_URL);
        StandInPlayer.Input("click DropdownWidgetMask");
        StandInPlayer.Input("click DropdownOptionText 3");
        StandInPlayer.Input("click CommentSetSave");
        Assert.True(Player.FramesUntil(() => Room.Dialog("CommentSetSave") == null));
        Assert.True(Player.FramesUntil(() => Room.Root.Q<VisualElement>("LivingCommentWrap").style.height.value.value == 500));
        Assert.True(Player.FramesUntil(() => Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).data.live_channel == "2"));
        Assert.Equal(LIVE_URL, Room.Answer<RoomData>(cb => StudioSrv.studioInfo(studio.id, cb)).data.live_url);
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LivingClimbTipWrap")));
        Assert.True(Player.Displayed(Room.Root.Q<VisualElement>("LiveingRNoOpenWrap")));

        // With comments the room connects and the spider starts; the spider of the streaming assets
        // is missing here, so the connection times out.
        SaveCommentSettings(2, LIVE_URL);
        Assert.True(Player.FramesUntil(() => Room.Root.Q<Label>("LivingClimbTip").text == "启动中（服务连接中...)"));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LivingClimbTipWrap")));
        Assert.True(Player.FramesUntil(() => Room.Root.Q<Label>("LivingSPMError").text == "直播间连接失败！请确认直播间地址，并重试！", 30));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LivingCommentWrap")));
        // The retry it asks for is offered: cancel and save, not their waiting forms.
        Assert.True(Player.Displayed(Room.Root.Q<Label>("LivingSPMOCancel")));
        Assert.True(Player.Displayed(Room.Root.Q<Label>("LivingSPMOSave")));
        Assert.False(Player.Displayed(Room.Root.Q<VisualElement>("LivingSPMOSaveLoadingWrap")));

        // Saved by another user, the studio is not found (last, as the user's own calls of the
        // room would meet the same answer meanwhile).
        string token = PlayerPrefs.GetString("token");
        PlayerPrefs.SetString("token", backend.Server.SignIn("other"));
        StandInPlayer.Input("click CommentSetSave");
        Assert.True(Player.FramesUntil(() => Room.Dialog("WMContent")?.text == "直播间不存在"));
        Assert.Equal("操作失败", Room.Dialog("WMTitle").text);
        StandInPlayer.Input("click WMOK");
        PlayerPrefs.SetString("token", token);
    }

    [Fact]
    public void ACommentGroupIsPickedFromItsMenu()
    {
        using var backend = new Backend();
        Room.OpenNew("2", "2");
        VisualElement menu = Room.Root.Q<VisualElement>("CommentGroupWMList");
        Label picked = Room.Root.Q<Label>("CommentGroupWMSName");
        Assert.False(Player.Displayed(menu));

        // The studio's group heads the menu.
        StandInPlayer.Input("click CommentGroupWMSMask");
        Assert.True(Player.Displayed(menu));
        Assert.Equal(new[] { "默认备注组", "带货备注组" }, menu.Query<Label>("CommentGroupWMLRName").ToList().Select(label => label.text));
        Assert.Equal("默认备注组", picked.text);

        StandInPlayer.Input("click CommentGroupWMLRMask 2");
        Assert.Equal("带货备注组", picked.text);
        Assert.Equal("162", PlayerPrefs.GetString("studio_interact_group_id"));
        Assert.False(Player.Displayed(menu));
        StandInPlayer.Input("click CommentGroupWMSMask");
        Assert.Equal("带货备注组", menu.Q<Label>("CommentGroupWMLRName").text);
    }

    [Fact]
    public void ARandomScriptRuleTriggersOnItsSchedule()
    {
        // The studio made next has rules of its own: a random script every second, and comment
        // notices that are never due (none a time, or more times than seconds).
        string seedFile = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/seed.json");
        string studioId = ((int)JsonNode.Parse(File.ReadAllText(seedFile))["next_id"] + 2).ToString();
        var rule = new JsonObject { ["interact_type"] = "40", ["trig"] = "1", ["trig_time"] = "0", ["frequency_every"] = "1", ["frequency_time"] = "60" };
        var never = new JsonObject { ["interact_type"] = "45", ["trig"] = "1", ["trig_time"] = "0", ["frequency_every"] = "1", ["frequency_time"] = "0" };
        var tooOften = new JsonObject { ["interact_type"] = "45", ["trig"] = "1", ["trig_time"] = "0", ["frequency_every"] = "1", ["frequency_time"] = "61" };
        var rows = new JsonObject
        {
            ["rand_rules"] = new JsonArray(new JsonObject { ["id"] = "9101", ["studio_id"] = studioId, ["status"] = "1", ["rules"] = new JsonArray(rule, never, tooOften) })
        };
        using var backend = new Backend(rows: rows);
        RoomData studio = StartLive();
        Assert.Equal(studioId, studio.id);

        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Assert.True(Player.FramesUntil(() => output.ToString().Split("Rs - randomScriptQuery - response: {\"code\":0").Length > 2, 10));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("CommentNoticeQuery", output.ToString());
        Assert.DoesNotContain("DivideByZeroException", output.ToString());
        Assert.True(backend.Server.Lines.Count(l => l.EndsWith(" POST /internal/studio/triggerRand code=0")) >= 2);
    }
}
