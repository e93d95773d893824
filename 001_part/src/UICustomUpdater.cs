using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot timers run on the frame loop; a delay of Time.deltaTime means the next frame.
/// </summary>
public class UICustomUpdater : MBSingleton<UICustomUpdater>
{
    private readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();

    public void SetTimer(float seconds, Action callback)
    {
        timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, callback));
    }

    private void Update()
    {
        // Timers set by a callback wait at least until the next frame.
        foreach (KeyValuePair<float, Action> timer in timers.ToArray())
        {
            if (timer.Key <= Time.time)
            {
                timers.Remove(timer);
                timer.Value();
            }
        }
    }
}
