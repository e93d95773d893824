// Part of the stand-in of the Unity engine (stubs/Unity): the yield instructions of coroutines and
// AsyncOperation, resumed by the stand-in's player loop (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Work that finishes off the main thread is observed on the player loop: Engine polls IsFinished each
    // frame and then completes the operation (isDone, the completed event, waiting coroutines).
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal virtual bool IsFinished() { return true; }

        internal virtual void Finish() { }

        internal void Complete()
        {
            Finish();
            isDone = true;
            if (completedHandlers == null) return;
            foreach (Action<AsyncOperation> handler in completedHandlers.GetInvocationList())
                Engine.Guard(() => handler(this));
        }
    }
}
