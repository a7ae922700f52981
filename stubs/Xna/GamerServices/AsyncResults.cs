// Stand-in helper for the XNA 3.1 Begin*/End* pattern (IAsyncResult) used by GamerServices, Net and the storage selector.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class AsyncResults
    {
        // Already completed; the callback runs before this returns.
        internal static IAsyncResult Done<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            callback?.Invoke(source.Task);
            return source.Task;
        }

        // Runs on the thread pool; a failure is thrown by End.
        internal static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(s => work(), state, default, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        internal static T End<T>(IAsyncResult result) => ((Task<T>)result).GetAwaiter().GetResult();
    }
}
