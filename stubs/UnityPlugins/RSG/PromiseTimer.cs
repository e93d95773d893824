// Stand-in for RSG C# Promises (RSG.Promise): the promise timer, advanced by whoever calls Update
// (the studio's PromiseEvent, once a frame).
using System;
using System.Collections.Generic;

namespace RSG
{
    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
        public int elapsedUpdates;
    }

    /// <summary>
    /// Unlike RSG's IPromiseTimer, this interface declares no WaitWhile or Cancel, so a wait made
    /// here ends only when Update resolves or rejects it.
    /// </summary>
    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);
        IPromise WaitUntil(Func<TimeData, bool> predicate);
        void Update(float deltaTime);
    }

    public class PromiseTimer : IPromiseTimer
    {
        private class Wait
        {
            public Func<TimeData, bool> predicate;
            public Promise promise;
            public float startTime;
            public int startUpdate;
        }

        private readonly List<Wait> waits = new List<Wait>();
        private float curTime;
        private int curUpdate;

        public IPromise WaitFor(float seconds)
        {
            return WaitUntil(t => t.elapsedTime >= seconds);
        }

        public IPromise WaitUntil(Func<TimeData, bool> predicate)
        {
            Wait wait = new Wait { predicate = predicate, promise = new Promise(), startTime = curTime, startUpdate = curUpdate };
            waits.Add(wait);
            return wait.promise;
        }

        /// <summary>Tests each wait once; a met wait resolves, a predicate that throws rejects.</summary>
        public void Update(float deltaTime)
        {
            curTime += deltaTime;
            curUpdate++;
            foreach (Wait wait in waits.ToArray())
            {
                TimeData timeData = new TimeData
                {
                    elapsedTime = curTime - wait.startTime,
                    deltaTime = deltaTime,
                    elapsedUpdates = curUpdate - wait.startUpdate
                };
                bool done;
                try
                {
                    done = wait.predicate(timeData);
                }
                catch (Exception e)
                {
                    waits.Remove(wait);
                    wait.promise.Reject(e);
                    continue;
                }
                if (done)
                {
                    waits.Remove(wait);
                    wait.promise.Resolve();
                }
            }
        }
    }
}
