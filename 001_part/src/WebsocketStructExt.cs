using System;

/// <summary>
/// Extra of a frame the studio sends.
/// </summary>
[Serializable]
public class WebsocketStructExt
{
    public string title;
}
