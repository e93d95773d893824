using System;

/// <summary>
/// Payload the realtime stream sends down.
/// </summary>
[Serializable]
public class LiveStreamDownPayloadData
{
    public string SpeakStatus;
    public string ErrorCode;
}
