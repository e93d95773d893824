using System.Text.RegularExpressions;
using FendaTo.Spider.netHub;
using Xunit;

/// <summary>
/// The spider's main link (netHub ConnectManager), started once as the spider starts it, against
/// the StudioServer stand-in.
/// </summary>
public sealed class MainLink : IDisposable
{
    /// <summary>
    /// Kept so that a server started again during a test listens where the link already dials.
    /// </summary>
    public readonly int Port = StudioServerProcess.FreePort();
    /// <summary>
    /// Each fixture gets its own folder, and Dispose deletes that folder, not just the file.
    /// </summary>
    public readonly string Store = Path.Combine(Path.GetTempPath(), "spider-" + Guid.NewGuid().ToString("N"), "store.json");
    public StudioServerProcess Server;
    public readonly string Token;

    public MainLink()
    {
        // netHub's workers each hold a thread of the pool for the life of their link; on a machine
        // of two cores the pool would add the heartbeat's thread late.
        ThreadPool.SetMinThreads(16, 16);
        Server = new StudioServerProcess(Port, Store);
        Token = Server.SignIn("spider");
        // The studio id, token and version given here are the ones the subtitle test expects
        // inside each sent frame.
        ConnectManager.Instance.StartInit($"ws://127.0.0.1:{Port}/spider", "1001", Token, "2.1");
    }

    public void Dispose()
    {
        ConnectManager.Instance.destroy();
        Server.Dispose();
        Directory.Delete(Path.GetDirectoryName(Store), true);
    }
}

public class MainLinkTests : IClassFixture<MainLink>
{
    private const string Ping = " spider user.ping studio=1001";
    private readonly MainLink link;

    public MainLinkTests(MainLink link)
    {
        this.link = link;
    }

    [Fact]
    public void PingsEveryFiveSecondsAndTheRepliesKeepTheLinkUp()
    {
        var server = link.Server;
        // Starting at Lines.Count skips pings logged before this test, so the four pings timed are
        // all sent during it.
        var first = server.WaitLine(server.Lines.Count, l => l.EndsWith(Ping), 30);
        var next = first;
        for (int i = 0; i < 3; i++)
        {
            next = server.WaitLine(next + 1, l => l.EndsWith(Ping), 10);
        }

        var lines = server.Lines.GetRange(first, next + 1 - first);
        // Four pings span three gaps, so at five seconds each the first and last are about 15
        // seconds apart. The first 12 characters of each line are parsed as a time of day. No
        // connected line between them shows that the link never reconnected.
        Assert.InRange((TimeSpan.Parse(lines[^1][..12]) - TimeSpan.Parse(lines[0][..12])).TotalSeconds, 13, 18);
        Assert.DoesNotContain(lines, l => l.EndsWith(" spider connected"));
    }

    [Fact]
    public void BindingExchangeCompletes()
    {
        var server = link.Server;
        var bound = server.WaitLine(0, l => l.EndsWith(" spider bound studio=1001 token=" + link.Token), 30);
        server.WaitLine(bound, l => l.EndsWith(" spider user.noticeMain studio=1001"), 10);
    }

    [Fact]
    public void SubtitleReachesTheServerWithTheSessionValues()
    {
        var server = link.Server;
        server.WaitLine(0, l => l.Contains(" spider bound studio=1001 "), 30);

        ConnectManager.Instance.send(SocketMessage.getSubtitle(new Dictionary<string, object>
        {
            { "type", "1" }, { "nickname", "viewer" }, { "content", "hello anchor" }
        }), true);

        var at = server.WaitLine(0, l => l.Contains(" spider interact.spider studio=1001 ") && l.Contains("hello anchor"), 10);
        var line = server.Lines[at];
        Assert.Contains("\"content\":\"hello anchor\"", line);
        Assert.Contains("\"studio_id\":\"1001\"", line);
        Assert.Contains("\"token\":\"" + link.Token + "\"", line);
        Assert.Contains("\"version\":\"2.1\"", line);
        Assert.Matches("\"timesTamp\":\"\\d{13}\"", line);
    }

    [Fact]
    public void SubtitlesSentTogetherFromManyThreadsAllReachTheServer()
    {
        var server = link.Server;
        server.WaitLine(0, l => l.Contains(" spider bound studio=1001 "), 30);

        // The proxy's threads each send the comments that they read.
        Parallel.For(0, 4000, i => ConnectManager.Instance.send(SocketMessage.getSubtitle(new Dictionary<string, object>
        {
            { "type", "1" }, { "nickname", "viewer" }, { "content", "comment " + i }
        }), true));

        // Reads every "comment N" in the log. Comparing as sets shows that each of the 4000
        // arrived, and the count shows that none arrived twice.
        List<string> Contents() => server.Lines.Select(l => Regex.Match(l, "\"content\":\"(comment \\d+)\"")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();
        // Polls every half second for up to 60 seconds, then asserts on whatever has arrived.
        var end = DateTime.Now.AddSeconds(60);
        while (DateTime.Now < end && Contents().Count < 4000)
        {
            Thread.Sleep(500);
        }
        var contents = Contents();
        Assert.Equal(Enumerable.Range(0, 4000).Select(i => "comment " + i).ToHashSet(), contents.ToHashSet());
        Assert.Equal(4000, contents.Count);
    }

    [Fact]
    public void NoConnectIsTriedOnceTheLinkIsDestroyed()
    {
        link.Server.WaitLine(0, l => l.Contains(" spider bound studio=1001 "), 30);
        // With the server gone, the connect made by reLogin is refused.
        link.Server.Dispose();
        ConnectManager.Instance.reLogin();
        // The connect is refused, and the link waits to try again; the spider closes it meanwhile.
        Thread.Sleep(1000);
        ConnectManager.Instance.destroy();
        // Same port and store, so a retry still pending after destroy would reach this server and
        // log a connected line.
        link.Server = new StudioServerProcess(link.Port, link.Store);

        // Eight seconds leaves time for such a retry. The login at the end binds the link again
        // for the tests that follow.
        Thread.Sleep(8000);
        Assert.DoesNotContain(link.Server.Lines, l => l.EndsWith(" spider connected"));
        ConnectManager.Instance.login();
        link.Server.WaitLine(0, l => l.Contains(" spider bound studio=1001 "), 30);
    }

    [Fact]
    public void LogsInAgainWhenPingsStopComingBack()
    {
        link.Server.WaitLine(0, l => l.Contains(" spider bound studio=1001 "), 30);
        link.Server.Dispose();
        // The link's pings now go unanswered, so it must reconnect on its own. Its bound line must
        // carry the same token, and the store is reused for that.
        link.Server = new StudioServerProcess(link.Port, link.Store);

        var connected = link.Server.WaitLine(0, l => l.EndsWith(" spider connected"), 60);
        link.Server.WaitLine(connected, l => l.EndsWith(" spider bound studio=1001 token=" + link.Token), 10);
    }
}
