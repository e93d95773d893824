using System;

/// <summary>
/// Frame of the studio's main websocket: command, method and payload.
/// </summary>
[Serializable]
public class ResultWebSocketData<T>
{
    public string cmd;
    public string method;
    public T data;
}
