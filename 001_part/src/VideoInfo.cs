using System;

/// <summary>
/// What ffprobe tells of a video.
/// </summary>
[Serializable]
public class VideoInfo
{
    public string vcodec;
}
