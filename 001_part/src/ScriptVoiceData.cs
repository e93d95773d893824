using System;

/// <summary>
/// An uploaded script voice.
/// </summary>
[Serializable]
public class ScriptVoiceData
{
    public string id;
    public string content;
}
