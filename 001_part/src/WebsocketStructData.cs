using System;

/// <summary>
/// Payload of a frame the studio sends.
/// </summary>
[Serializable]
public class WebsocketStructData
{
    public string studio_id;
    public string token;
    public string action;
    public string status;
    public string type;
    public string interact_id;
    public string content;
    public string id;
}
