using System;

/// <summary>
/// Payload wrapper of a realtime stream heartbeat.
/// </summary>
[Serializable]
public class LiveStreamWssPayloadPingData
{
    public LiveStreamWssPayload2PingData Payload;
}
