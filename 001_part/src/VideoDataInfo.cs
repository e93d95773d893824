using System;

/// <summary>
/// A cached video of a unit: its local path without the extension.
/// </summary>
[Serializable]
public class VideoDataInfo
{
    public string url;
}
