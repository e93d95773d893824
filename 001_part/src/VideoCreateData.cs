using System;

/// <summary>
/// Progress of a video being generated; all numbers come as strings.
/// </summary>
[Serializable]
public class VideoCreateData
{
    public string current_time;
    public string created_at;
    public string multiple;
    public string duration;
}
