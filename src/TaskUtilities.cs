using System;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient
{
    /// <summary>
    /// Builds tasks that are already finished, so code that works with tasks can return a result,
    /// a failure or a cancellation without starting any work.
    /// </summary>
    internal static class TaskUtilities
    {
        /// <summary>
        /// With observeException the exception is marked as observed at once, so the faulted task
        /// never reaches TaskScheduler.UnobservedTaskException when nobody reads it.
        /// </summary>
        public static Task<T> CreateTaskFromException<T>(Exception exception, bool observeException)
        {
            var completionSource = new TaskCompletionSource<T>();
            completionSource.SetException(exception);
            if (observeException)
            {
                var observed = completionSource.Task.Exception;
            }
            return completionSource.Task;
        }

        public static Task<T> CreateTaskFromObject<T>(T value)
        {
            var completionSource = new TaskCompletionSource<T>();
            completionSource.SetResult(value);
            return completionSource.Task;
        }

        public static Task<object> CreateCanceledTask()
        {
            var completionSource = new TaskCompletionSource<object>();
            completionSource.SetCanceled();
            return completionSource.Task;
        }
    }
}
