// Stand-in for RSG C# Promises (RSG.Promise): promises that settle once and pass the result down
// the chain. A handler added after settling runs at once; a handler that throws rejects the
// promise it returned; a rejection travels down the chain until a Catch takes it.
using System;
using System.Collections.Generic;

namespace RSG
{
    public class Promise<T> : IPromise<T>
    {
        private readonly PromiseState state = new PromiseState();

        public void Resolve(T value)
        {
            state.Settle(value, null);
        }

        public void Reject(Exception ex)
        {
            state.Settle(null, ex);
        }

        public IPromise Then(Action<T> onResolved)
        {
            Promise result = new Promise();
            state.Subscribe(value => PromiseState.Run(() => onResolved((T)value), result.Resolve, result.Reject), result.Reject);
            return result;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            Promise<T> result = new Promise<T>();
            state.Subscribe(value => result.Resolve((T)value), ex => PromiseState.Run(() => onRejected(ex), () => result.Resolve(default(T)), result.Reject));
            return result;
        }
    }

    public class Promise : IPromise
    {
        private readonly PromiseState state = new PromiseState();

        public void Resolve()
        {
            state.Settle(null, null);
        }

        public void Reject(Exception ex)
        {
            state.Settle(null, ex);
        }

        public IPromise Then(Action onResolved)
        {
            Promise result = new Promise();
            state.Subscribe(value => PromiseState.Run(onResolved, result.Resolve, result.Reject), result.Reject);
            return result;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise result = new Promise();
            state.Subscribe(value => result.Resolve(), ex => PromiseState.Run(() => onRejected(ex), result.Resolve, result.Reject));
            return result;
        }
    }

    /// <summary>The state both promise kinds share: pending, then resolved with a value or rejected.</summary>
    internal class PromiseState
    {
        private bool settled;
        private object value;
        private Exception error;
        private readonly List<(Action<object> onResolved, Action<Exception> onRejected)> handlers = new List<(Action<object>, Action<Exception>)>();

        internal void Settle(object value, Exception error)
        {
            if (settled)
            {
                throw new InvalidOperationException("The promise is already resolved or rejected.");
            }
            settled = true;
            this.value = value;
            this.error = error;
            foreach (var handler in handlers)
            {
                Call(handler.onResolved, handler.onRejected);
            }
            handlers.Clear();
        }

        internal void Subscribe(Action<object> onResolved, Action<Exception> onRejected)
        {
            if (settled)
            {
                Call(onResolved, onRejected);
            }
            else
            {
                handlers.Add((onResolved, onRejected));
            }
        }

        private void Call(Action<object> onResolved, Action<Exception> onRejected)
        {
            if (error != null)
            {
                onRejected(error);
            }
            else
            {
                onResolved(value);
            }
        }

        /// <summary>Runs a handler, then settles the next promise: resolved, or rejected with what it threw.</summary>
        internal static void Run(Action handler, Action resolve, Action<Exception> reject)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                reject(e);
                return;
            }
            resolve();
        }
    }
}
