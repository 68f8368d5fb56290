using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RentaZa.DAQami.Shared
{
    /// <summary>
    /// Helpers for starting and awaiting tasks.
    /// </summary>
    public static class TaskUtils
    {
        /// <summary>
        /// Runs an action on its own long-running thread.
        /// </summary>
        public static Task RunLongRunning(Action action)
        {
            return RunLongRunning(action, CancellationToken.None);
        }

        /// <summary>
        /// Runs an action on its own long-running thread.
        /// </summary>
        public static Task RunLongRunning(Action action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Waits for all tasks. When one of them faults, the cancellation source is cancelled so the
        /// others can stop early; the returned task then carries the fault.
        /// </summary>
        public static async Task WhenAllCancelOnException(IEnumerable<Task> tasks, CancellationTokenSource cancellationTokenSource)
        {
            var taskList = tasks.ToList();
            foreach (var task in taskList)
            {
                var ignored = task.ContinueWith(t =>
                {
                    try
                    {
                        cancellationTokenSource.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            await Task.WhenAll(taskList).ConfigureAwait(false);
        }

        /// <summary>
        /// A task that completes when the wait handle is signaled.
        /// </summary>
        public static Task AsTask(this WaitHandle waitHandle)
        {
            var completion = new TaskCompletionSource<bool>();
            ThreadPool.RegisterWaitForSingleObject(waitHandle, (state, timedOut) => completion.TrySetResult(true), null, Timeout.Infinite, true);
            return completion.Task;
        }
    }
}
