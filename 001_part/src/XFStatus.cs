/// <summary>
/// State of the speech recognition socket.
/// </summary>
public enum XFStatus
{
    Connect,
    Closed,
    Error,
}
