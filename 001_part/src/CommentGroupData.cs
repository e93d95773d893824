using System;

/// <summary>
/// A comment group.
/// </summary>
[Serializable]
public class CommentGroupData
{
    public string id;
    public string name;
}
