using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// The studio's helper processes: it starts the comment spider itself, and asks the UnityWinNotify
/// helper to start and stop the virtual camera and the online speech recognition.
/// </summary>
public static class ExeUtil
{
    /// <summary>
    /// The spider with a proxy: it reads studio id, live url, token, proxy, test flag and unionid.
    /// </summary>
    public static IEnumerator startExeJobTikTok2(string studioId, string liveUrl, string token, string proxyUrl, bool isTest, Action<string> ok, string unionid)
    {
        return startSpider(new[] { studioId, liveUrl, token, proxyUrl, isTest.ToString(), unionid }, ok);
    }

    /// <summary>
    /// The spider without a proxy ("-1").
    /// </summary>
    public static IEnumerator startExeJob2(string studioId, string liveUrl, string token, bool isTest, Action<string> ok, string unionid)
    {
        return startSpider(new[] { studioId, liveUrl, token, "-1", isTest.ToString(), unionid }, ok);
    }

    public static void OpeanCamera(string screenMode)
    {
        ConnectManager.Instance.send(SocketMessage.getOpeanCamera(screenMode));
    }

    public static void CloseCamera()
    {
        ConnectManager.Instance.send(SocketMessage.getCloseCamera());
    }

    public static void OpeanIatOnlineRecord(string studioId, string token, string wakeWord, string wsPath)
    {
        ConnectManager.Instance.send(SocketMessage.getOpeanIatOnlineRecord(studioId, token, wakeWord, wsPath));
    }

    public static void CloseIatOnlineRecord()
    {
        ConnectManager.Instance.send(SocketMessage.getCloseIatOnlineRecord());
    }

    /// <summary>
    /// Starts the spider of the streaming assets and calls ok with its process id once it runs.
    /// </summary>
    private static IEnumerator startSpider(string[] args, Action<string> ok)
    {
        Process process;
        try
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Application.streamingAssetsPath, CommonUtil.SPIDER_EXE))
            {
                UseShellExecute = false,
            };
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg ?? "");
            }
            process = Process.Start(info);
        }
        catch (Exception e)
        {
            CommonUtil.LogError("spider start error:" + e.Message);
            yield break;
        }
        yield return null;
        if (!process.HasExited)
        {
            ok(process.Id.ToString());
        }
    }
}
