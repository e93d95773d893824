using System;

/// <summary>
/// One entry of the realtime playlist: scene, voice file and its text.
/// </summary>
[Serializable]
public class VoicePathListData
{
    public string pageId;
    public string voicePath;
    public string content;
}
