// Stand-in for RSG C# Promises (RSG.Promise): the promise interfaces the studio chains on.
using System;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
    }
}
