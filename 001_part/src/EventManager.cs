using System;
using System.Collections.Generic;

/// <summary>
/// Channels by name: every handler registered on a channel gets the arguments of each Send.
/// </summary>
public class EventManager : Singleton<EventManager>
{
    private readonly Dictionary<string, List<Action<object[]>>> handlers = new Dictionary<string, List<Action<object[]>>>();

    /// <summary>
    /// The receiver is not kept: the handler alone identifies the registration.
    /// </summary>
    public void Register(string evt, Action<object[]> handler, object receiver = null)
    {
        if (!handlers.ContainsKey(evt))
        {
            handlers.Add(evt, new List<Action<object[]>>());
        }
        handlers[evt].Add(handler);
    }

    public void UnRegister(string evt, Action<object[]> handler)
    {
        if (handlers.ContainsKey(evt))
        {
            handlers[evt].Remove(handler);
        }
    }

    public void Send(string evt, params object[] args)
    {
        if (!handlers.ContainsKey(evt))
        {
            return;
        }
        // A copy, so a handler may register or unregister while the channel is being sent.
        foreach (Action<object[]> handler in handlers[evt].ToArray())
        {
            handler(args);
        }
    }

    public void Send(VO.EventType evt, VO.UIEventType type)
    {
        Send(evt.ToString(), type);
    }
}
