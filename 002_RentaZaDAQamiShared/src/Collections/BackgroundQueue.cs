/*
 * Runs queued delegates one at a time on the default thread-pool scheduler, in the order they were
 * queued, by chaining each one as a continuation of the task queued before it. A single lock
 * guards the tail of that chain, so callers on different threads still get one consistent order.
 * Every overload passes its arguments on to one of the two full QueueTask methods.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace RentaZa.DAQami.Shared.Collections
{
    public class BackgroundQueue
    {
        /// <summary>
        /// Tail of the chain. It starts as an already completed task, so the first queued action
        /// can start at once.
        /// </summary>
        private Task _previousTask = Task.FromResult(true);
        private object _taskLock = new object();

        public Task QueueTask(Action action)
        {
            return QueueTask(action, CancellationToken.None, TaskContinuationOptions.None);
        }

        public Task QueueTask(Action action, CancellationToken cancellationToken)
        {
            return QueueTask(action, cancellationToken, TaskContinuationOptions.None);
        }

        public Task QueueTask(Action action, TaskContinuationOptions continuationOptions)
        {
            return QueueTask(action, CancellationToken.None, continuationOptions);
        }

        public Task QueueTask(Action action, CancellationToken cancellationToken, TaskContinuationOptions continuationOptions)
        {
            lock (_taskLock)
            {
                // LazyCancellation keeps a cancelled link from completing before the task ahead of
                // it, so the next action still waits for all earlier ones. With no continuation
                // options, the action runs whether the previous one succeeded, faulted or was
                // cancelled.
                _previousTask = _previousTask.ContinueWith(t => action(), cancellationToken, continuationOptions | TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                return _previousTask;
            }
        }

        public Task<T> QueueTask<T>(Func<T> action)
        {
            return QueueTask(action, CancellationToken.None, TaskContinuationOptions.None);
        }

        public Task<T> QueueTask<T>(Func<T> action, CancellationToken cancellationToken)
        {
            return QueueTask(action, cancellationToken, TaskContinuationOptions.None);
        }

        public Task<T> QueueTask<T>(Func<T> action, TaskContinuationOptions continuationOptions)
        {
            return QueueTask(action, CancellationToken.None, continuationOptions);
        }

        public Task<T> QueueTask<T>(Func<T> action, CancellationToken cancellationToken, TaskContinuationOptions continuationOptions)
        {
            lock (_taskLock)
            {
                var task = _previousTask.ContinueWith(t => action(), cancellationToken, continuationOptions | TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                _previousTask = task;
                return task;
            }
        }

        public Task Last()
        {
            lock (_taskLock)
            {
                return _previousTask;
            }
        }

        public bool IsEmpty()
        {
            lock (_taskLock)
            {
                // True once the most recently queued action has finished. Because of the chaining,
                // that means every earlier one has finished too.
                return _previousTask.IsCompleted;
            }
        }
    }
}
