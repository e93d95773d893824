using System;

/// <summary>
/// Payload wrapper of a realtime stream frame.
/// </summary>
[Serializable]
public class LiveStreamWssPayloadData
{
    public LiveStreamWssPayload2Data Payload;
}
