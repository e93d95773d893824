namespace VO
{
    /// <summary>
    /// Channels of the EventManager, by name.
    /// </summary>
    public enum EventType
    {
        UIEventTrigger,
    }
}
