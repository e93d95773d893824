using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Probes a video with the ffprobe of the streaming assets; the caller polls exited, then reads the
/// result.
/// </summary>
public class FFMpegHelper
{
    public bool exited;

    private Process process;
    private string output = "";

    /// <summary>
    /// False when the probe cannot start.
    /// </summary>
    public bool StartGetVideoInfo(string path)
    {
        string exe = Path.Combine(Application.streamingAssetsPath, "FFmpeg", "x86_64", "ffprobe.exe");
        process = new Process();
        process.StartInfo = new ProcessStartInfo(exe, "-v error -select_streams v:0 -show_entries stream=codec_name -of default=nw=1:nk=1 \"" + path + "\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
        };
        process.EnableRaisingEvents = true;
        process.OutputDataReceived += (sender, e) => output += e.Data ?? "";
        process.Exited += (sender, e) => exited = true;
        try
        {
            process.Start();
        }
        catch (System.Exception e)
        {
            CommonUtil.LogError("FFMpegHelper " + e.Message);
            return false;
        }
        process.BeginOutputReadLine();
        return true;
    }

    public VideoInfo GetVideoInfo()
    {
        process.WaitForExit();
        return new VideoInfo { vcodec = output.Trim() };
    }
}
