using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Runs the StudioServer stand-in as a child process and collects the lines it prints.
/// </summary>
public sealed class StudioServerProcess : IDisposable
{
    private readonly Process process;
    private readonly List<string> lines = new List<string>();
    private readonly int port;

    /// <summary>Starts the server on the port; with a store file, on that store instead of the
    /// one beside the program.</summary>
    public StudioServerProcess(int port, string store = null)
    {
        this.port = port;
        var config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
        var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StudioServer/bin", config, "net10.0/StudioServer.dll"));
        process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" {port} {store}") { RedirectStandardOutput = true } };
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        WaitLine(0, l => l.Contains("Now listening"), 30);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Signs the user of that name in, as the studio's sign-in does; gives the token.</summary>
    public string SignIn(string name)
    {
        using var http = new HttpClient();
        var answer = http.PostAsync($"http://127.0.0.1:{port}/internal/user/signIn",
            new FormUrlEncodedContent(new Dictionary<string, string> { { "name", name } })).Result.Content.ReadAsStringAsync().Result;
        return Newtonsoft.Json.Linq.JObject.Parse(answer)["data"]["token"].ToString();
    }

    public List<string> Lines { get { lock (lines) return new List<string>(lines); } }

    /// <summary>Waits for a printed line from index <paramref name="from"/> on; returns its index.</summary>
    public int WaitLine(int from, Func<string, bool> match, int seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            lock (lines)
            {
                for (int i = from; i < lines.Count; i++)
                {
                    if (match(lines[i])) return i;
                }
            }
            Thread.Sleep(100);
        }
        lock (lines) throw new TimeoutException("no such line in:\n" + string.Join("\n", lines));
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
    }
}
