using System;

/// <summary>
/// A row of the gift ranking: the viewer and how many gifts the viewer sent.
/// </summary>
[Serializable]
public class RankData
{
    public string nickname;
    public int count;
}
