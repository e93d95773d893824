/*
 * Keeps one lazily created instance. ConnectManager.start gives it the shared CountdownEvent and
 * starts it after the send task.
 */
using System.Diagnostics;
using System.Threading;

internal class HeartBeatThread
{
    private CountdownEvent countdownEvent;
    private const string rootName = "[HeartBeatThread]";
    private static HeartBeatThread _instance;

    /// <summary>
    /// Creates the instance on the first read and returns that same one afterwards.
    /// </summary>
    public static HeartBeatThread Instance {
        get {
            if (_instance == null)
                CreateInstance();
            return _instance;
        }
    }

    public static void CreateInstance()    {
        _instance = new HeartBeatThread();
    }

    internal void setCountdown(CountdownEvent countdownEvent)    {
        this.countdownEvent = countdownEvent;
    }

    public void Start()    {
        System.Timers.Timer timer = new System.Timers.Timer();
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
    }
}
