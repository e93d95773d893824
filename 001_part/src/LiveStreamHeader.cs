using System;

/// <summary>
/// Header of a realtime stream frame.
/// </summary>
[Serializable]
public class LiveStreamHeader
{
    public int Code;
}
