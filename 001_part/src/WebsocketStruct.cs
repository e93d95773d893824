using System;

/// <summary>
/// A frame the studio sends on its main websocket.
/// </summary>
[Serializable]
public class WebsocketStruct
{
    public string cmd;
    public WebsocketStructData data;
    public WebsocketStructExt ext;
}
