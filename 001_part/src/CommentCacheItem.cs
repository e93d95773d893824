using System;

/// <summary>
/// A cached comment waiting for a text-driven reply.
/// </summary>
[Serializable]
public class CommentCacheItem
{
    public string cacheId;
    public string content;
}
