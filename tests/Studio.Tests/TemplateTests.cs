using System.Text.Json.Nodes;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The video templates: the list, the template's detail page with its video, the avatar picked, and
/// "制作", which makes a studio of the template and opens its room.
/// </summary>
public class TemplateTests : PlayerTest
{
    /// <summary>Starts the app, opens the video templates and, once the user's own presenters have
    /// loaded with them, the landscape template's detail.</summary>
    private static void OpenTemplate(int ownPresenters = 0)
    {
        Player.StartApp();
        StandInPlayer.Input("click NavVideoTpl");
        Assert.True(Player.FramesUntil(() => Player.Find("VideoTplItem") != null && VideoTplContainer.Instance.myAihumanList.Length == ownPresenters));
        Assert.Equal("产品介绍", ((Label)Player.Find("VideoTplItem")).text);
        StandInPlayer.Input("click VideoTplItem");
        Assert.True(Player.FramesUntil(() => !Player.Displayed(Player.Find("VideoTplDLoading"))));
    }

    private static MediaControl Video()
    {
        return VideoTplDetailContainer.FindDeepChild(GameObject.Find("VideoTemplate"), "AVProVideoHsreen").GetComponent<MediaPlayer>().Control;
    }

    private static string FigureOf(string studioId)
    {
        RoomData studio = null;
        StudioSrv.studioInfo(studioId, response => studio = JsonUtility.FromJson<ResultData<RoomData>>(response.Text).data);
        Assert.True(Player.FramesUntil(() => studio != null));
        return studio.figure_id;
    }

    [Fact]
    public void TheTemplateVideoPausesPlaysAndReplays()
    {
        using var backend = new Backend();
        OpenTemplate();
        Assert.Equal("产品介绍", ((Label)Player.Find("VideoTplMDRT2")).text);

        StandInPlayer.Input("click VideoTplDWOPlay");
        Assert.True(Video().IsPlaying());
        Assert.True(Player.FramesUntil(() => Video().GetCurrentTime() > 0));
        StandInPlayer.Input("click VideoTplDWOPause");
        Assert.False(Video().IsPlaying());
        double paused = Video().GetCurrentTime();
        StandInPlayer.Input("click VideoTplDWOReplace");
        Assert.True(Video().IsPlaying());
        Assert.True(Video().GetCurrentTime() < paused);
    }

    [Fact]
    public void MakeCreatesAStudioWithThePickedAvatarAndOpensItsRoom()
    {
        // The user's own presenter (the first user of a new store is 1001).
        using var backend = new Backend(rows: new JsonObject
        {
            ["figures"] = new JsonArray(new JsonObject
            {
                ["id"] = "190", ["title"] = "我的形象", ["figure_type"] = 1, ["scene_actions"] = new JsonArray(),
                ["realtime"] = "0", ["user_id"] = "1001", ["file"] = "aihuman/figure_190.mp4", ["mat_type"] = "1"
            })
        });
        OpenTemplate(1);
        // The own avatar is picked first; the default takes its place, then the avatar again.
        Assert.True(Player.Find("VideoTplMDRAT").ClassListContains("active"));
        StandInPlayer.Input("click VideoTplMDRAT2");
        Assert.False(Player.Find("VideoTplMDRAT").ClassListContains("active"));
        StandInPlayer.Input("click VideoTplMDRAT");
        Assert.True(Player.Find("VideoTplMDRAT").ClassListContains("active"));

        StandInPlayer.Input("click VideoTplCreateBtn");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Player.Find("liveDetail"))));
        Assert.Null(UIName.GetAttchView("Root_Dialogs").Q<Label>("WMContent"));
        Assert.Equal("190", FigureOf(PlayerPrefs.GetString("studio_id")));
    }

    [Fact]
    public void ANonMemberReachesNoMemberAndAFailedMakeSaysSo()
    {
        // The templates page loads the user's own presenters, which only members have.
        using (var backend = new Backend(member: false))
        {
            Player.StartApp();
            StandInPlayer.Input("click NavVideoTpl");
            Assert.True(Player.FramesUntil(() => Player.Displayed(Player.Find("noMember"))));
        }
        StandInPlayer.Reset();

        // The server is gone once the template is open: making a studio fails and says so.
        using (var backend = new Backend())
        {
            OpenTemplate();
        }
        StandInPlayer.Input("click VideoTplCreateBtn");
        Assert.True(Player.FramesUntil(() => UIName.GetAttchView("Root_Dialogs").Q<Label>("WMContent")?.text == "制作失败"));
    }
}
