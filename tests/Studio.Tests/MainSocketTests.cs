using System.Net.WebSockets;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The studio's main socket against StudioServer, with a spider bound to the same studio.
/// </summary>
public class MainSocketTests : IDisposable
{
    public MainSocketTests()
    {
        StandInPlayer.Reset();
    }

    public void Dispose()
    {
        StandInPlayer.Reset();
    }

    private static Task Send(ClientWebSocket socket, string frame)
    {
        return socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    [Fact]
    public async Task ASpiderCommentReachesTheStudiosCommentList()
    {
        using var backend = new Backend();
        MBSingleton<UIManager>.Instance.Init("zh");
        VisualElement root = UIName.GetRootView();
        root.Add(new ScrollView { name = "LivingCommentList" });
        PlayerPrefs.SetString("studio_id", "7");
        PlayerPrefs.SetString("studio_id2", "7");
        CommentListController.Instance.clearComment();
        string token = PlayerPrefs.GetString("token");

        var studio = new BestHttpWebSocket();
        studio.initPre(new GameObject("MainContainer").AddComponent<MainContainer>());
        studio.init(CommonUtil.API_WEBSOCKET_HOST + "?unionid=" + PlayerPrefs.GetString("unionid"), true);
        Assert.True(Player.FramesUntil(() =>
        {
            studio.Update();
            return backend.Server.Lines.Any(l => l.EndsWith(" studio mainRelation studio=7 user=tester"));
        }));

        using var spider = new ClientWebSocket();
        await spider.ConnectAsync(new Uri(backend.Host.Replace("http", "ws") + "/spider"), CancellationToken.None);
        await Send(spider, "{\"cmd\":\"user.spiderRelation\",\"data\":{\"studio_id\":\"7\",\"token\":\"" + token + "\",\"version\":\"2.1\",\"timesTamp\":\"1700000000000\"},\"ext\":[]}");
        backend.Server.WaitLine(0, l => l.EndsWith(" spider bound studio=7 token=" + token), 10);
        await Send(spider, "{\"cmd\":\"interact.spider\",\"data\":{\"type\":\"chat\",\"nickname\":\"ann\",\"content\":\"hello anchor\",\"studio_id\":\"7\",\"token\":\""
            + token + "\",\"version\":\"2.1\",\"timesTamp\":\"1700000000001\"},\"ext\":[]}");

        ScrollView comments = root.Q<ScrollView>("LivingCommentList");
        Assert.True(Player.FramesUntil(() =>
        {
            studio.Update();
            CommentListController.Instance.commentContentRefresh();
            return comments.Query<Label>("LivingCommentText").ToList().Any(l => l.text == "hello anchor");
        }));
        Assert.Equal("ann", comments.Query<Label>("LivingCommentName").First().text);
        studio.Close();
    }
}
