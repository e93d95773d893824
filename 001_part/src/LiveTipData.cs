using System;

/// <summary>
/// A generated live tip.
/// </summary>
[Serializable]
public class LiveTipData
{
    public string tips;
}
