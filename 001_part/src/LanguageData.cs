using System;

/// <summary>
/// A voice language: its key and name.
/// </summary>
[Serializable]
public class LanguageData
{
    public string key;
    public string name;
}
