using System;

/// <summary>
/// The heartbeat command of the realtime stream.
/// </summary>
[Serializable]
public class LiveStreamWssPayload2PingData
{
    public string ReqId;
    public string SessionId;
    public string Command;
    public LiveStreamWssPayloadDataPingData Data;
}
