using System;

/// <summary>
/// A live platform the comments can be read from, with the way its comments are read (a
/// CommentChannelType value: 0 url and proxy, 1 url only, 2 none).
/// </summary>
[Serializable]
public class LiveChannelData
{
    public string id;
    public string name;
    public int comment_type;
}
