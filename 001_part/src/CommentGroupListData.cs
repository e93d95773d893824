using System;

/// <summary>
/// The comment groups.
/// </summary>
[Serializable]
public class CommentGroupListData
{
    public CommentGroupData[] list;
}
