using System;

/// <summary>
/// A scene of the live loop and its video path.
/// </summary>
[Serializable]
public class LoopSetSenceData
{
    public string id;
    public string path;
}
