using System;

/// <summary>
/// Text or audio sent to the realtime stream.
/// </summary>
[Serializable]
public class LiveStreamWssPayloadDataData
{
    public string Text;
    public bool Interrupt;
    public string Audio;
    public int Seq;
    public bool IsFinal;
}
