using System.Net;
using System.Net.WebSockets;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The studio's start-up jobs on the engine stand-in, joined as the host joins them. One class, so
/// the tests take the single player loop in turn.
/// </summary>
public class StudioTests : PlayerTest
{
    [Fact]
    public void AppStartShowsTheUsersLivesAndARowOpensItsRoom()
    {
        using var backend = new Backend();
        string studioId = backend.Post("/internal/studio/createStudio", new Dictionary<string, string>
        {
            { "template_id", "2" }, { "studio_type", "2" }, { "studio_name", "我的直播间" }, { "figure_id", "" }, { "version", "2" }
        })["data"]["id"].ToString();

        Player.StartApp();
        Assert.True(Player.Displayed(UIName.GetAttchView("Root_Dialogs")));
        Assert.True(Player.FramesUntil(() => Player.Find("MyLiveItem") != null));
        Assert.Equal("我的直播间", ((Label)Player.Find("MyLiveItem")).text);

        StandInPlayer.Input("click MyLiveItem");
        Assert.True(Player.FramesUntil(() => Player.Displayed(Player.Find("liveDetail"))));
        Assert.Equal(studioId, PlayerPrefs.GetString("studio_id"));
    }

    [Fact]
    public void ADialogsButtonsCallBackOnlyThatDialog()
    {
        MBSingleton<UIManager>.Instance.Init("zh");
        var answers = new List<string>();
        // A dialog closed by its cross, then one with OK only, then one with both buttons.
        Toast.ShowDialog("确认预览", "", true, () => answers.Add("all"), () => answers.Add("scene"));
        StandInPlayer.Frame();
        StandInPlayer.Input("click WMClose");
        StandInPlayer.Frame();
        Toast.ShowDialog("提示", "暂停方法");
        StandInPlayer.Frame();
        StandInPlayer.Input("click WMOK");
        StandInPlayer.Frame();
        Toast.ShowDialog("确认导出", "", true, () => answers.Add("export"), () => answers.Add("cancel"));
        StandInPlayer.Frame();

        StandInPlayer.Input("click WMCancel");
        StandInPlayer.Frame();
        Assert.Equal(new[] { "cancel" }, answers);
        Assert.Null(UIName.GetAttchView("Root_Dialogs").Q<Label>("WMOK"));
    }

    [Fact]
    public async Task CloseSpiderReachesTheHelperOnceItListens()
    {
        var port = StudioServerProcess.FreePort();
        CommonUtil.NOTIFY_HOST = $"ws://127.0.0.1:{port}/";
        ConnectManager.Instance.StartInit();
        ConnectManager.Instance.send(SocketMessage.getCloseSpider());

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var accepted = listener.GetContextAsync();
        Assert.True(Player.FramesUntil(() => accepted.IsCompleted, 10));
        var socket = (await accepted.Result.AcceptWebSocketAsync(null)).WebSocket;

        Assert.Matches("^{\"action\":\"CloseSpider\",\"id\":\"\\d+\",\"data\":{}}$", Receive(socket, "CloseSpider"));
    }

    [Fact]
    public async Task TheHelpersAnswerReachesTheRequestOfItsId()
    {
        var port = StudioServerProcess.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        CommonUtil.NOTIFY_HOST = $"ws://127.0.0.1:{port}/";
        ConnectManager.Instance.StartInit();
        var accepted = listener.GetContextAsync();
        Assert.True(Player.FramesUntil(() => accepted.IsCompleted, 10));
        var socket = (await accepted.Result.AcceptWebSocketAsync(null)).WebSocket;

        RegisterVSC.isVAudioOn = false;
        RegisterVSC.QueryVCardStatus();
        var request = Newtonsoft.Json.Linq.JObject.Parse(Receive(socket, "QueryVCardStatus"));

        // An answer of another id, refusing, comes first; the request's own answer turns the card on.
        foreach (var (id, success) in new[] { ("1", "False"), ((string)request["id"], "True") })
        {
            var answer = $"{{\"action\":\"QueryVCardStatus\",\"id\":\"{id}\",\"data\":{{\"success\":\"{success}\"}}}}";
            await socket.SendAsync(Encoding.UTF8.GetBytes(answer), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        Assert.True(Player.FramesUntil(() => RegisterVSC.isVAudioOn));
    }

    /// <summary>
    /// Runs frames until the helper's link brings a request of that action and gives it. Requests
    /// the link still held from an earlier test's app, which the helper of that test no longer
    /// took, come first and are passed over.
    /// </summary>
    private static string Receive(WebSocket socket, string action)
    {
        var buffer = new byte[4096];
        while (true)
        {
            var received = socket.ReceiveAsync(buffer, CancellationToken.None);
            Assert.True(Player.FramesUntil(() => received.IsCompleted, 5), "no request " + action);
            string request = Encoding.UTF8.GetString(buffer, 0, received.Result.Count);
            if (request.StartsWith("{\"action\":\"" + action + "\""))
            {
                return request;
            }
        }
    }
}
