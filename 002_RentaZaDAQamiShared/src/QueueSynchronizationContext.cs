/*
 * Runs the callbacks given to Post and Send on one dedicated thread, started by the constructor,
 * which takes items from a BlockingCollection layered over a PriorityProducerConsumerCollection.
 * Post queues an item with priority 1 and returns at once. Send queues an item with priority 0,
 * polls until the worker marks it complete, and then rethrows any exception the callback raised.
 * Close blocks new work and cancels the worker's loop. The _stopped and _workerExited flags carry
 * that shutdown state between threads.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Shared
{
    public class QueueSynchronizationContext : SynchronizationContext
    {
        private class QueueItem : IPriorityProducerConsumerCollectionItem
        {
            public QueueItem(SendOrPostCallback callback, object args, int priority)
            {
                Args = args;
                Callback = callback;
                Priority = priority;
            }

            public QueueItem(SendOrPostCallback callback, object args)
            {
                Args = args;
                Callback = callback;
                Priority = 1;
            }

            public SendOrPostCallback Callback { get; private set; }
            public object Args { get; private set; }
            public Exception Error { get; set; }
            public int Priority { get; private set; }
            /// <summary>
            /// Volatile so that Send's polling loop, on another thread, sees the worker's write in
            /// the finally block.
            /// </summary>
            public volatile bool IsComplete;
        }

        private BlockingCollection<QueueItem> _queue;
        private readonly PriorityProducerConsumerCollection<QueueItem> _collection = new PriorityProducerConsumerCollection<QueueItem>(2);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private volatile bool _stopped;
        private volatile bool _workerExited;

        public QueueSynchronizationContext()
        {
            _queue = new BlockingCollection<QueueItem>(_collection);
            // A new Thread is a foreground thread unless IsBackground is set, so this worker keeps
            // the process alive until Close cancels its loop.
            var thread = new Thread(() =>
            {
                try
                {
                    // Cancelling the token ends the wait with an OperationCanceledException, which
                    // is caught below. Items still queued at that moment may never run.
                    foreach (var args in _queue.GetConsumingEnumerable(_cancellationTokenSource.Token))
                    {
                        try
                        {
                            args.Callback(args.Args);
                        }
                        catch (Exception e)
                        {
                            // A failing callback does not stop the loop. The exception is kept on
                            // the item, and only Send reads it.
                            args.Error = e;
                        }
                        finally
                        {
                            args.IsComplete = true;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                // Set however the loop ends, so that a Send waiting on an item that never ran can
                // stop polling.
                _workerExited = true;
            });
            thread.Start();
        }

        public void Close()
        {
            _stopped = true;
            _cancellationTokenSource.Cancel();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (_stopped)
            {
                throw new InvalidOperationException("Cannot post after a close has been requested");
            }

            _queue.Add(new QueueItem(d, state, 1));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_stopped)
            {
                throw new InvalidOperationException("Cannot send after a close has been requested");
            }

            var item = new QueueItem(d, state, 0);
            _queue.Add(item);

            // This polls every millisecond until the worker finishes the item or stops. A Send from the
            // queue's own thread would wait forever, because the item cannot run until the current
            // callback returns.
            while (!item.IsComplete && !_workerExited)
            {
                Thread.Sleep(1);
            }

            if (!item.IsComplete)
            {
                throw new InvalidOperationException("The queue was closed before the callback ran");
            }

            if (item.Error != null)
            {
                throw item.Error;
            }
        }
    }
}
