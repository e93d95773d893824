using System.Diagnostics;

/// <summary>
/// The app's environment (hosts and modes from CommonConfig, base canvas sizes), its logging and a
/// process runner.
/// </summary>
public static class CommonUtil
{
    private static readonly CommonConfig config = CommonConfig.Load();

    public static string API_HOST = config.API_HOST;
    public static string API_WEBSOCKET_HOST = config.API_WEBSOCKET_HOST;
    public static string NOTIFY_HOST = config.NOTIFY_HOST;
    public static string SPIDER_EXE = config.SPIDER_EXE;
    public static bool CloudServer = config.CloudServer;
    public static bool CloudServerLive = config.CloudServerLive;
    public static bool isTest = config.isTest;

    /// <summary>
    /// Base canvas sizes: landscape (ScreenMode 1) and portrait.
    /// </summary>
    public const int INIT_HORIZONSCREEN_WIDTH = 1920;
    public const int INIT_HORIZONSCREEN_HEIGHT = 1080;
    public const int INIT_SHOWSCREEN_WIDTH = 1080;
    public const int INIT_SHOWSCREEN_HEIGHT = 1920;

    public static void LogInfo(string msg, object context = null)
    {
        UnityEngine.Debug.Log(msg);
    }

    public static void LogError(string msg)
    {
        UnityEngine.Debug.LogError(msg);
    }

    public static void LogDebug(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }

    /// <summary>
    /// Runs the command to its end and returns what it printed.
    /// </summary>
    public static string RunCMD(string exe, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(exe, args)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
        };
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
