using System;

/// <summary>
/// A realtime stream command with its data.
/// </summary>
[Serializable]
public class LiveStreamWssPayload2Data
{
    public LiveStreamWssPayloadDataData Data;
    public string ReqId;
    public string SessionId;
    public string Command;
}
