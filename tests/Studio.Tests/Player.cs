using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The test classes share the one player loop of the engine stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs frames of the engine stand-in until a condition holds, as the host's loop would; starts the
/// studio as the host starts it.
/// </summary>
public static class Player
{
    /// <summary>UnityWinNotify's part beside the app started last.</summary>
    public static WinNotify Helper { get; private set; }

    /// <summary>
    /// Loads the studio's scene as the host does, with the helper already listening where the app
    /// links to it, and runs frames until the first page shows.
    /// </summary>
    public static void StartApp()
    {
        StopHelper();
        CommonUtil.NOTIFY_HOST = $"ws://127.0.0.1:{StudioServerProcess.FreePort()}/";
        Helper = new WinNotify();
        StudioScene.Load(CommonConfig.Load());
        Assert.True(FramesUntil(() => MainContainer.Instance != null && Displayed(Find("myLive"))));
    }

    public static void StopHelper()
    {
        Helper?.Dispose();
        Helper = null;
    }

    /// <summary>The first element of that name in the app's view, or null.</summary>
    public static VisualElement Find(string name)
    {
        return UIName.GetRootView()?.Q<VisualElement>(name);
    }

    /// <summary>True when the element and all its parents are displayed.</summary>
    public static bool Displayed(VisualElement element)
    {
        if (element == null)
        {
            return false;
        }
        for (var e = element; e != null; e = e.parent)
        {
            if (e.resolvedStyle.display == DisplayStyle.None)
            {
                return false;
            }
        }
        return true;
    }

    public static bool FramesUntil(Func<bool> done, double seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            StandInPlayer.Frame();
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>Applies the input lines, then runs frames with the console kept, until its output
    /// holds the text.</summary>
    public static bool ConsoleShows(string text, double seconds = 10, params string[] lines)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            foreach (string line in lines)
            {
                StandInPlayer.Input(line);
            }
            return FramesUntil(() => output.ToString().Contains(text), seconds);
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    /// <summary>Applies the input lines, each followed by two frames (a held key is down on the
    /// first and up on the second) and by the frames until the unit saves it started are answered,
    /// as a user's next input comes after them.</summary>
    public static void Input(params string[] lines)
    {
        foreach (string line in lines)
        {
            StandInPlayer.Input(line);
            StandInPlayer.Frame();
            StandInPlayer.Frame();
            Assert.True(FramesUntil(() => UnitSrv.UnitAttrChangeList.Count == 0));
        }
    }
}
