// Helper of the stand-ins in this project (not a package of its own): runs their callbacks on
// Unity's main thread during a frame, through a hidden object whose Update drains a queue.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace UnityPlugins
{
    internal class MainThread : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private static MainThread instance;

        internal static MainThread Instance
        {
            get
            {
                Ensure();
                return instance;
            }
        }

        /// <summary>
        /// Creates the object on first use; callers call this on the main thread before they hand
        /// work to another thread.
        /// </summary>
        internal static void Ensure()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("UnityPlugins.MainThread");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MainThread>();
            }
        }

        /// <summary>Runs the action in the next frame's Update; safe from any thread.</summary>
        internal static void Post(Action action)
        {
            queue.Enqueue(action);
        }

        void Update()
        {
            // Only what was queued before this frame, so an action that posts again waits a frame.
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out Action action); n--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
