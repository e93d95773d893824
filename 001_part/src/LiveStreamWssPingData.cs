using System;

/// <summary>
/// A heartbeat of the realtime stream.
/// </summary>
[Serializable]
public class LiveStreamWssPingData
{
    public LiveStreamWssPayloadPingData payload;
}
