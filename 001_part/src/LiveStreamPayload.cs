using System;

/// <summary>
/// A frame of the realtime stream: header and payload.
/// </summary>
[Serializable]
public class LiveStreamPayload<T>
{
    public LiveStreamHeader Header;
    public T Payload;
}
