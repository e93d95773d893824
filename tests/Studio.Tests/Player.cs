using UnityEngine;
using Xunit;

// The test classes share the one player loop of the engine stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs frames of the engine stand-in until a condition holds, as the host's loop would.
/// </summary>
public static class Player
{
    public static bool FramesUntil(Func<bool> done, double seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            StandInPlayer.Frame();
            Thread.Sleep(10);
        }
        return true;
    }
}
