using System.Runtime.InteropServices;
using System.Net.WebSockets;
using System.Text;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The studio's calls and its room as the tests drive them: a call answered with frames run, a
/// studio made from a template by the createStudio request, the room opened on it.
/// </summary>
public static class Room
{
    public static VisualElement Root
    {
        get { return UIName.GetRootView(); }
    }

    /// <summary>Sends the call, runs frames until it is answered, and reads the answer.</summary>
    public static ResultData<T> Answer<T>(Action<Action<ResponseHelper>> send)
    {
        ResponseHelper response = null;
        send(r => response = r);
        Assert.True(Player.FramesUntil(() => response != null));
        return JsonUtility.FromJson<ResultData<T>>(response.Text);
    }

    /// <summary>A POST form to the API with the Token header, as the studio's views send it.</summary>
    public static Action<Action<ResponseHelper>> Post(string path, Dictionary<string, string> form)
    {
        return cb => RestClient.Request(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + path,
            Method = "POST",
            Timeout = 6,
            Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } },
            SimpleForm = form
        }).Then(cb);
    }

    /// <summary>The createStudio request as VideoTplDetailContainer sends it for the template.</summary>
    public static RoomData CreateStudio(string templateId, string studioType, string name = "我的演播室")
    {
        ResultData<RoomData> created = Answer<RoomData>(Post("/internal/studio/createStudio", new Dictionary<string, string>
        {
            { "template_id", templateId }, { "studio_type", studioType }, { "studio_name", name }, { "figure_id", "" }, { "version", "2" }
        }));
        Assert.Equal(0, created.code);
        return created.data;
    }

    /// <summary>Opens the room on the studio as the template page's 制作 does.</summary>
    public static void Open(string studioId)
    {
        PlayerPrefs.SetString("studio_id", studioId);
        RoomController.Instance.openRoom = true;
        MainContainer.Instance.viewSwitch("liveDetail", "");
    }

    /// <summary>The app started, a studio made from the template, its room open and its materials
    /// loaded.</summary>
    public static RoomData OpenNew(string templateId, string studioType)
    {
        Player.StartApp();
        RoomData studio = CreateStudio(templateId, studioType);
        Open(studio.id);
        Assert.True(Player.FramesUntil(() => RoomController.Instance.IsInit, 20));
        return studio;
    }

    /// <summary>A label of the dialogs' layer, or null.</summary>
    public static Label Dialog(string name)
    {
        return UIName.GetAttchView("Root_Dialogs").Q<Label>(name);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    private static extern int unsetenv(string name);

    /// <summary>The file the next file-open dialogs answer with (the stand-in of stubs/User32 reads
    /// STUDIO_OPEN_FILE from the process's environment); null cancels them again.</summary>
    public static void PickFile(string path)
    {
        if (path == null)
        {
            unsetenv("STUDIO_OPEN_FILE");
        }
        else
        {
            setenv("STUDIO_OPEN_FILE", path, 1);
        }
    }

    /// <summary>A spider's main link to the server, bound to the studio with the user's token.</summary>
    public static async Task<ClientWebSocket> Spider(Backend backend, string studioId)
    {
        var spider = new ClientWebSocket();
        await spider.ConnectAsync(new Uri(backend.Host.Replace("http", "ws") + "/spider"), CancellationToken.None);
        await Send(spider, "{\"cmd\":\"user.spiderRelation\",\"data\":{\"studio_id\":\"" + studioId + "\",\"token\":\"" + PlayerPrefs.GetString("token")
            + "\",\"version\":\"2.1\",\"timesTamp\":\"1700000000000\"},\"ext\":[]}");
        return spider;
    }

    /// <summary>One interact.spider message as netHub's getSubtitle sends it.</summary>
    public static Task Comment(ClientWebSocket spider, string studioId, string type, string nickname, string content)
    {
        return Send(spider, "{\"cmd\":\"interact.spider\",\"data\":{\"type\":\"" + type + "\",\"nickname\":\"" + nickname + "\",\"content\":\"" + content
            + "\",\"studio_id\":\"" + studioId + "\",\"token\":\"" + PlayerPrefs.GetString("token") + "\",\"version\":\"2.1\",\"timesTamp\":\"1700000000001\"},\"ext\":[]}");
    }

    /// <summary>A main socket of the test's own, registered for the studio with the user's token
    /// as the studio registers its own.</summary>
    public static async Task<ClientWebSocket> MainSocket(Backend backend, string studioId)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri(CommonUtil.API_WEBSOCKET_HOST + "?unionid=" + PlayerPrefs.GetString("unionid")), CancellationToken.None);
        await Send(socket, "{\"cmd\":\"user.mainRelation\",\"data\":{\"studio_id\":\"" + studioId + "\",\"token\":\"" + PlayerPrefs.GetString("token") + "\"}}");
        return socket;
    }

    /// <summary>Reads the socket's frames until one of that method has come.</summary>
    public static async Task Receive(ClientWebSocket socket, string method)
    {
        var buffer = new byte[16384];
        string frame;
        do
        {
            WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, new CancellationTokenSource(10000).Token);
            frame = Encoding.UTF8.GetString(buffer, 0, received.Count);
        } while (!frame.Contains("\"method\":\"" + method + "\""));
    }

    private static Task Send(ClientWebSocket socket, string frame)
    {
        return socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
    }
}
