using System;

/// <summary>
/// A speaker (voice) of a language.
/// </summary>
[Serializable]
public class SpeakerData
{
    public string id;
    public string name;
}
