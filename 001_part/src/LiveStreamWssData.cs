using System;

/// <summary>
/// Address and first payload of the realtime stream.
/// </summary>
[Serializable]
public class LiveStreamWssData
{
    public string url;
    public LiveStreamWssPayloadData payload;
}
