using System;

/// <summary>
/// The wake word of the dialogue mode.
/// </summary>
[Serializable]
public class DialogueArousalWordData
{
    public string word;
}
