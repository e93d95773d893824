// Stand-in for CI.TaskParallel (Unity Task Parallel Library): work run on a worker thread, with a
// continuation that runs on Unity's main thread when the work is done.
using System;
using System.Threading.Tasks;
using UnityPlugins;

namespace CI.TaskParallel
{
    public static class UnityTask
    {
        public static UnityTask<T> Run<T>(Func<T> function)
        {
            MainThread.Ensure();
            return new UnityTask<T>(Task.Run(function));
        }
    }

    public class UnityTask<T>
    {
        private readonly Task<T> task;

        internal UnityTask(Task<T> task)
        {
            this.task = task;
        }

        public T Result => task.Result;

        public void ContinueOnUIThread(Action<UnityTask<T>> action)
        {
            task.ContinueWith(_ => MainThread.Post(() => action(this)));
        }
    }
}
