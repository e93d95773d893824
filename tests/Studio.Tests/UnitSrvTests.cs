/*
 * Checks that UnitSrv.setUnit stores a unit locally at once and sends it to the server, keeping
 * its id in UnitAttrChangeList until the answer arrives. An HttpListener on a free port serves as
 * CommonUtil.API_HOST, so the test can hold the request open, inspect it and then answer it.
 */
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The unit store and its pending saves, against a small server of the test's own.
/// </summary>
public class UnitSrvTests : PlayerTest
{
    public override void Dispose()
    {
        // PlayerPrefs are kept in a file, so the test's token is not left for other runs.
        PlayerPrefs.DeleteKey("token");
        base.Dispose();
    }

    [Fact]
    public async Task ASavedUnitIsPendingUntilTheServerAnswers()
    {
        var port = StudioServerProcess.FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        CommonUtil.API_HOST = $"http://127.0.0.1:{port}";
        PlayerPrefs.SetString("token", "t1");
        // UnitSrv's static state is reset so units or timestamps left by earlier tests do not
        // affect the checks.
        UnitSrv.clearUnitList();
        UnitSrv.LatestUpdate = 0;
        UnitSrv.initPageUnitList("p1");

        var unit = new UnitData { id = "u1", unit_type = "5", studio_id = "s1", studio_page_id = "p1", attr = new UnitAttr { hierarchy = "0", x = "0.25" } };
        // Taken before the call, so the InRange check bounds LatestUpdate by the seconds around
        // setUnit.
        var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        UnitSrv.setUnit(unit, true);

        Assert.True(UnitSrv.PageUnitList["p1"].ContainsKey("u1"));
        Assert.InRange(UnitSrv.LatestUpdate, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());

        var context = server.GetContextAsync();
        // The player sends the request on a frame, so frames are pumped until the listener has it.
        Assert.True(Player.FramesUntil(() => context.IsCompleted, 10));
        var exchange = await context;
        var request = exchange.Request;
        var form = new StreamReader(request.InputStream).ReadToEnd();
        Assert.Equal("/internal/studio/updateUnit", request.Url.AbsolutePath);
        Assert.Equal("t1", request.Headers["Token"]);
        Assert.Contains("id=u1", form);
        // The attr travels as JSON inside the URL-encoded form, so the escaped pair is what
        // appears in the body.
        Assert.Contains(Uri.EscapeDataString("\"x\":\"0.25\""), form);

        // The id is still pending because no response has been written yet.
        Assert.Equal(new[] { "u1" }, UnitSrv.UnitAttrChangeList);

        var answer = Encoding.UTF8.GetBytes("{\"code\":0,\"message\":\"\"}");
        exchange.Response.OutputStream.Write(answer, 0, answer.Length);
        exchange.Response.Close();
        // An answer with code 0 clears the pending id.
        Assert.True(Player.FramesUntil(() => UnitSrv.UnitAttrChangeList.Count == 0, 10));
    }
}
