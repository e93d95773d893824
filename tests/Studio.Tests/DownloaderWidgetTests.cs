using System.Net;
using UnityEngine;
using Xunit;

/// <summary>
/// The downloader's queue over real HTTP, pumped every frame as the room pumps it.
/// </summary>
public class DownloaderWidgetTests : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string host;
    private readonly string folder = Path.Combine(Path.GetTempPath(), "DownloaderWidgetTests-" + Guid.NewGuid().ToString("N"));
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
    {
        { "/voice/a.mp3", Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray() },
        { "/video/b.mp4", Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray() },
    };

    public DownloaderWidgetTests()
    {
        StandInPlayer.Reset();
        host = $"http://127.0.0.1:{StudioServerProcess.FreePort()}";
        listener.Prefixes.Add(host + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public void Dispose()
    {
        listener.Close();
        StandInPlayer.Reset();
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            if (files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
            {
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    private static bool Run(DownloaderWidget widget)
    {
        widget.StartDownload();
        return Player.FramesUntil(() =>
        {
            widget.Update();
            return widget.Finised;
        });
    }

    [Fact]
    public void TwoFilesReachTheirSavePaths()
    {
        var widget = new DownloaderWidget();
        widget.Init();
        var voicePath = Path.Combine(folder, "voicecache", "7", "p1", "a.mp3");
        var videoPath = Path.Combine(folder, "videocache", "7", "p1", "b.mp4");
        widget.SetDownload("p1", host + "/voice/a.mp3", voicePath, 3000);
        widget.SetDownload("p1", host + "/video/b.mp4", videoPath, 5000);
        Assert.False(widget.Finised);

        Assert.True(Run(widget));
        Assert.Equal(100f, widget.Progress);
        Assert.False(widget.Failed);
        Assert.Equal(files["/voice/a.mp3"], File.ReadAllBytes(voicePath));
        Assert.Equal(files["/video/b.mp4"], File.ReadAllBytes(videoPath));
    }

    [Fact]
    public void AMissingFileFailsWithItsUrl()
    {
        var widget = new DownloaderWidget();
        widget.Init();
        var voicePath = Path.Combine(folder, "voicecache", "7", "p1", "a.mp3");
        var missingPath = Path.Combine(folder, "lipvideocache", "7", "p2.mp4");
        widget.SetDownload("p1", host + "/voice/a.mp3", voicePath, 3000);
        widget.SetDownload("", host + "/lip/p2.mp4", missingPath, 4000);

        Assert.True(Run(widget));
        Assert.True(widget.Failed);
        Assert.Equal(new[] { host + "/lip/p2.mp4" }, widget.FailUrls);
        Assert.False(File.Exists(missingPath));
        Assert.Equal(files["/voice/a.mp3"], File.ReadAllBytes(voicePath));
    }
}
