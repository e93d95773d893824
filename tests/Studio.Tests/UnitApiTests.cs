using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>
/// Units and materials through the studio's own service calls, against StudioServer.
/// </summary>
public class UnitApiTests : IDisposable
{
    public UnitApiTests()
    {
        StandInPlayer.Reset();
    }

    public void Dispose()
    {
        StandInPlayer.Reset();
    }

    [Fact]
    public void ASavedUnitIsReadBackWithItsChange()
    {
        using var backend = new Backend();
        UnitSrv.clearUnitList();
        string added = null;
        UnitSrv.addStudioUnit("s1", "4", "p1", "", response => added = response.Text);
        Assert.True(Player.FramesUntil(() => added != null));
        UnitData unit = JsonUtility.FromJson<ResultData<UnitData>>(added).data;

        unit.attr.content = "欢迎来到直播间";
        unit.attr.x = "0.25";
        UnitSrv.setUnit(unit, true);
        Assert.True(Player.FramesUntil(() => UnitSrv.UnitAttrChangeList.Count == 0));

        string list = null;
        StudioSrv.pageUnitList("s1", "p1", response => list = response.Text);
        Assert.True(Player.FramesUntil(() => list != null));
        UnitData read = Assert.Single(JsonUtility.FromJson<ResultData<UnitData[]>>(list).data);
        Assert.Equal(unit.id, read.id);
        Assert.Equal("欢迎来到直播间", read.attr.content);
        Assert.Equal("0.25", read.attr.x);
    }

    [Fact]
    public void AnUploadedFileIsServedBack()
    {
        using var backend = new Backend();
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".webm");
        byte[] bytes = Guid.NewGuid().ToByteArray();
        File.WriteAllBytes(path, bytes);
        string answer = null;
        UnitSrv.uploadLocalVideo("s1", "p1", path, response => answer = response.Text);
        Assert.True(Player.FramesUntil(() => answer != null));
        File.Delete(path);

        MaterialData material = JsonUtility.FromJson<ResultData<MaterialData>>(answer).data;
        Assert.Contains(".webm", material.url);
        Assert.Equal(bytes.Length.ToString(), material.size);
        using var http = new HttpClient();
        Assert.Equal(bytes, http.GetByteArrayAsync(material.url).Result);
    }
}
