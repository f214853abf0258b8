// Stand-in for Firebase's task extension (Firebase.Extensions.TaskExtension): continues a task on the engine's main thread.
using System;
using System.Threading;
using System.Threading.Tasks;
using StubServices;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>
        /// Runs the continuation in the runner's Update once the task ends (for a task already ended: the
        /// runner's next Update, the same frame if it has not run yet).
        /// </summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            return Continue(task, () => continuation(task));
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return Continue(task, () => continuation(task));
        }

        private static Task Continue(Task task, Action run)
        {
            ServiceRunner runner = ServiceRunner.Current;
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            task.ContinueWith(_ => runner.Post(() =>
            {
                try
                {
                    run();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                    throw;
                }
            }), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return done.Task;
        }
    }
}
