using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// StudioServer on a free port with a store of its own, signed in as the host signs in, and the
/// user made a member first (as tests and tries do) unless the test wants a non-member. The
/// studio's API_HOST, API_WEBSOCKET_HOST and PlayerPrefs point at it.
/// </summary>
public sealed class Backend : IDisposable
{
    public readonly string Host;
    public readonly StudioServerProcess Server;
    /// <summary>The server's store folder; its files are under files/.</summary>
    public readonly string Dir = Directory.CreateTempSubdirectory().FullName;
    private readonly HttpClient http = new HttpClient();

    /// <param name="rows">Rows the store starts with beside those of seed.json, by table: the rows
    /// of another group's calls that the calls under test work on.</param>
    public Backend(bool member = true, JsonObject rows = null)
    {
        int port = StudioServerProcess.FreePort();
        string storeFile = Path.Combine(Dir, "store.json");
        if (rows != null)
        {
            string seedFile = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/seed.json");
            JsonObject store = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            foreach (KeyValuePair<string, JsonNode> table in rows)
            {
                foreach (JsonNode row in table.Value.AsArray())
                {
                    store[table.Key].AsArray().Add(row.DeepClone());
                }
            }
            File.WriteAllText(storeFile, store.ToJsonString());
        }
        Server = new StudioServerProcess(port, storeFile);
        Host = $"http://127.0.0.1:{port}";
        CommonUtil.API_HOST = Host;
        CommonUtil.API_WEBSOCKET_HOST = $"ws://127.0.0.1:{port}/studio";
        JsonNode user = Post("/internal/user/signIn", new Dictionary<string, string> { { "name", "tester" } })["data"];
        PlayerPrefs.SetString("token", user["token"].ToString());
        PlayerPrefs.SetString("unionid", user["unionid"].ToString());
        PlayerPrefs.SetString("system_uuid", user["system_uuid"].ToString());
        if (member)
        {
            Post("/internal/test/makeMember", new Dictionary<string, string> { { "name", "tester" } });
        }
    }

    /// <summary>A call of the server as the studio sends it: a form, with the Token header.</summary>
    public JsonNode Post(string path, Dictionary<string, string> fields)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, Host + path) { Content = new FormUrlEncodedContent(fields) };
        request.Headers.Add("Token", PlayerPrefs.GetString("token"));
        return JsonNode.Parse(http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
    }

    /// <summary>The studio's row in the server's store file, or null while the file is written.</summary>
    public JsonObject StudioRow(string studioId)
    {
        try
        {
            JsonNode store = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "store.json")));
            return store["studios"].AsArray().First(studio => studio["id"].ToString() == studioId).AsObject();
        }
        catch (Exception e) when (e is IOException || e is JsonException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        Server.Dispose();
        foreach (var key in new[] { "token", "unionid", "system_uuid" })
        {
            PlayerPrefs.DeleteKey(key);
        }
        Directory.Delete(Dir, true);
    }
}
