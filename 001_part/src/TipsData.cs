using System;

/// <summary>
/// Tips of the studio.
/// </summary>
[Serializable]
public class TipsData
{
    public string pause_tips;
}
