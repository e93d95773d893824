using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Undo and redo of the canvas editor (UICanvasManagerInit.CmdPool) on a unit's attribute change.
/// </summary>
public class UnitCommandPoolTests : IDisposable
{
    private readonly HttpListener server = new HttpListener();
    private readonly string apiHost = CommonUtil.API_HOST;

    /// <summary>
    /// The unit store saves units on the server: a server of the test's own answers every call.
    /// </summary>
    public UnitCommandPoolTests()
    {
        StandInPlayer.Reset();
        CommonUtil.API_HOST = $"http://127.0.0.1:{StudioServerProcess.FreePort()}";
        server.Prefixes.Add(CommonUtil.API_HOST + "/");
        server.Start();
        server.BeginGetContext(Answer, null);
    }

    private void Answer(IAsyncResult result)
    {
        try
        {
            var context = server.EndGetContext(result);
            server.BeginGetContext(Answer, null);
            var body = Encoding.UTF8.GetBytes("{\"code\":0,\"message\":\"\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        Singleton<ServerDataControll>.Instance.ModuleDataDic.Remove("u1");
        // The saves of the unit end before the server goes, so none stays pending for the next test.
        Player.FramesUntil(() => UnitSrv.UnitAttrChangeList.Count == 0);
        StandInPlayer.Reset();
        server.Close();
        CommonUtil.API_HOST = apiHost;
    }

    [Fact]
    public void UndoRestoresAModifiedUnitAndRedoReappliesIt()
    {
        new GameObject("UICanvasManagerInit").AddComponent<UICanvasManagerInit>();
        var unit = new UnitData { id = "u1", unit_type = "5", studio_id = "s1", studio_page_id = "p1",
            attr = new UnitAttr { hierarchy = "1", x = "0.500", y = "0.500", width = "0.5", height = "0.2" } };
        Singleton<ServerDataControll>.Instance.ModuleDataDic[unit.id] = unit;
        var drawn = new List<string>();
        Action<object[]> redraw = p => drawn.Add(((UnitData)p[0]).attr.x);
        Singleton<EventManager>.Instance.Register("5-InputUpdateHome", redraw);

        // What an arrow-key move records around its change of the stored unit.
        var move = new UnitCommand_Modify();
        move.RecordBegin(unit);
        unit.attr.x = "0.502";
        move.RecordEnd(unit);
        var pool = UICanvasManagerInit.Instance.CmdPool;
        pool.Do(move);

        pool.Undo();
        Assert.Equal("0.500", Singleton<ServerDataControll>.Instance.ModuleDataDic["u1"].attr.x);
        pool.Redo();
        Assert.Equal("0.502", Singleton<ServerDataControll>.Instance.ModuleDataDic["u1"].attr.x);
        Assert.Equal(new[] { "0.500", "0.502" }, drawn);
        Singleton<EventManager>.Instance.UnRegister("5-InputUpdateHome", redraw);
    }
}
