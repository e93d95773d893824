using System;

/// <summary>
/// Text of a realtime stream heartbeat.
/// </summary>
[Serializable]
public class LiveStreamWssPayloadDataPingData
{
    public string Text;
}
