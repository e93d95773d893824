// Part of the stand-in of the Unity engine (stubs/Unity): UnitySynchronizationContext, the SynchronizationContext
// of Unity's main thread. An await begun on the main thread (in a frame's work or in an input) goes on there in a
// later frame, after the Update of the scripts. It is current only while the player loop works, and the caller's
// own context is put back after.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal readonly struct Scope : IDisposable
        {
            readonly SynchronizationContext previous;

            internal Scope(SynchronizationContext previous) { this.previous = previous; }

            public void Dispose() { SetSynchronizationContext(previous); }
        }

        static readonly UnitySynchronizationContext main = new UnitySynchronizationContext();
        readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) { posted.Enqueue((d, state)); }

        // Makes the main thread's context current until the scope is disposed.
        internal static Scope Enter()
        {
            Scope scope = new Scope(Current);
            SetSynchronizationContext(main);
            return scope;
        }

        // Runs what was posted before this call; what it posts in turn waits for the next frame.
        internal static void ExecuteTasks()
        {
            for (int n = main.posted.Count; n > 0 && main.posted.TryDequeue(out (SendOrPostCallback d, object state) task); n--)
                Engine.Guard(() => task.d(task.state));
        }

        internal static void Reset() { main.posted.Clear(); }
    }
}
