using System.Net.Http;
using System.Text.Json.Nodes;
using Proyecto26;
using UnityEngine;
using Xunit;

/// <summary>
/// The voices of a studio, made and listed through the studio's own requests against StudioServer.
/// </summary>
public class VoiceApiTests : IDisposable
{
    public VoiceApiTests()
    {
        StandInPlayer.Reset();
    }

    public void Dispose()
    {
        StandInPlayer.Reset();
    }

    [Fact]
    public void AVoiceIsMadeForEachLineOfThePageAndListed()
    {
        var rows = new JsonObject
        {
            ["studios"] = new JsonArray(new JsonObject { ["id"] = "10", ["name"] = "voice test", ["lang"] = "zh", ["spk_id"] = "301" }),
            ["pages"] = new JsonArray(new JsonObject
            {
                ["id"] = "20", ["studio_id"] = "10", ["page_type"] = "0", ["text_type"] = "1", ["voice_type"] = "1",
                ["content"] = "大家好\n欢迎来到直播间，今天给大家介绍新品"
            })
        };
        using var backend = new Backend(rows: rows);

        // The request of RoomController.createBeforCheck for all pages, without preview.
        ResponseHelper created = null;
        RestClient.Post(new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/voice/createVoice",
            Headers = new Dictionary<string, string> { { "Token", PlayerPrefs.GetString("token") } },
            SimpleForm = new Dictionary<string, string> { { "page_id", "" }, { "studio_id", "10" }, { "stream", "0" } }
        }).Then(response => created = response);
        Assert.True(Player.FramesUntil(() => created != null));
        var made = JsonUtility.FromJson<ResultData<VoiceData>>(created.Text);
        Assert.Equal(0, made.code);
        Assert.Equal("2", made.data.studio_status);

        ResultData<VoiceData[]> listed = null;
        StudioSrv.studioVoiceList("10", "", response => listed = JsonUtility.FromJson<ResultData<VoiceData[]>>(response.Text));
        Assert.True(Player.FramesUntil(() => listed != null));
        Assert.Equal(0, listed.code);
        Assert.Equal(new[] { "大家好", "欢迎来到直播间，今天给大家介绍新品" }, listed.data.Select(voice => voice.content));
        Assert.Equal(listed.data[0].end_time, listed.data[1].start_time);

        // Each voice is a WAV (16 kHz, 16-bit mono) as long as its row, and its length follows the text.
        using var http = new HttpClient();
        foreach (VoiceData voice in listed.data)
        {
            byte[] wav = http.GetByteArrayAsync(voice.voice).Result;
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal(voice.voice_size, wav.Length.ToString());
            Assert.Equal("2", voice.voice_status);
            double ms = BitConverter.ToInt32(wav, 40) / 32.0;
            Assert.Equal(ms, voice.end_time - voice.start_time, 1);
            Assert.Equal(Math.Max(1000, voice.content.Length * 200), ms, 1);
        }
    }
}
