using System.IO;
using UnityEngine;

/// <summary>
/// The app's configuration: its language and names, and the addresses it talks to. It is read from
/// CommonConfig.json in the streaming assets.
/// </summary>
[CreateAssetMenu]
public class CommonConfig : ScriptableObject
{
    public string APP_LANGUAGE;
    public string APP_NAME_EN;
    public string APP_NAME;
    public string API_HOST;
    public string API_WEBSOCKET_HOST;
    /// <summary>
    /// The websocket of the UnityWinNotify helper on this machine.
    /// </summary>
    public string NOTIFY_HOST;
    /// <summary>
    /// The comment spider, under the streaming assets.
    /// </summary>
    public string SPIDER_EXE;
    /// <summary>
    /// The user the studio signs in as when it holds no token.
    /// </summary>
    public string USER_NAME;
    public bool CloudServer;
    public bool CloudServerLive;
    public bool isTest;

    public static CommonConfig Load()
    {
        CommonConfig config = CreateInstance<CommonConfig>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "CommonConfig.json")), config);
        return config;
    }
}
