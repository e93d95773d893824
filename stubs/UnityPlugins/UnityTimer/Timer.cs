// Stand-in for UnityTimer: one-shot timers that call back on Unity's main
// thread once the duration has passed in game time.
using System;
using System.Collections;
using UnityEngine;
using UnityPlugins;

namespace UnityTimer
{
    public static class Timer
    {
        public static void Register(float duration, Action onComplete)
        {
            MainThread.Instance.StartCoroutine(Wait(duration, onComplete));
        }

        private static IEnumerator Wait(float duration, Action onComplete)
        {
            yield return new WaitForSeconds(duration);
            onComplete();
        }
    }
}
