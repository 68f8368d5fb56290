/*
 * Runs a background thread that keeps filled output buffers ready for a consumer. The thread takes
 * a buffer from the pool that FreeBuffer returns to, or asks the subclass for a new one, then
 * fills it and queues it. Consumers take from that queue with GetNextBuffer, and EnsureCount waits
 * until enough buffers are queued. Start and Stop can alternate, and each Start launches a new
 * thread with its own cancellation token.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
    abstract class OutputBufferFactory : IDisposable
    {
        /// <summary>
        /// Bounded by capacity, so the producer blocks once that many filled buffers are waiting to
        /// be consumed.
        /// </summary>
        private readonly BlockingCollection<object> _fullBuffers;
        /// <summary>
        /// Unbounded pool of returned buffers, which are reused before any new ones are created.
        /// </summary>
        private readonly BlockingCollection<object> _emptyBuffers;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne in EnsureCount, which then checks the count
        /// again.
        /// </summary>
        private readonly EventWaitHandle _bufferAddedEventWaitHandle = new AutoResetEvent(false);
        private Thread _bufferCreationThread;
        CancellationTokenSource cancelSource = new CancellationTokenSource();

        public OutputBufferFactory(int capacity)
        {
            _fullBuffers = new BlockingCollection<object>(capacity);
            _emptyBuffers = new BlockingCollection<object>();
        }

        // Usage Pattern:
        //
        // Create an instance.
        // Call Start();
        // Call GetNextBuffer() (as many times as needed)
        // Call Stop()
        // Call Start() again
        // Call GetNextBuffer() (as many times as needed)
        // Call Stop()
        //
        // ... repeat Start()/Stop() as needed.

        public void Start()
        {
            if (_bufferCreationThread == null)
            {
                // A cancelled source cannot be reset, so a new one is made for the next run.
                if (this.cancelSource.IsCancellationRequested)
                {
                    this.cancelSource = new CancellationTokenSource();
                }
                // Captured in a local so the thread keeps its own token even after a later Start
                // replaces the source.
                var cancelToken = this.cancelSource.Token;
                _bufferCreationThread = new Thread(() =>
                    {
                        try
                        {
                            DoBufferCreationWork(cancelToken);
                        }
                        catch (OperationCanceledException)
                        {
                            //Eat the exception.
                            //This is an acceptable way to exit the thread.
                        }
                    });
                _bufferCreationThread.Start();
            }
        }

        public void EnsureCount(int count)
        {
            if (_bufferCreationThread == null)
            {
                throw new InvalidOperationException("Must call Start() before EnsureCount(...)");
            }

            // Loops because each signal means only one buffer was added; with count 3 and 1
            // queued, it waits for two more signals.
            while (_fullBuffers.Count < count)
            {
                _bufferAddedEventWaitHandle.WaitOne();
            }
        }

        private void DoBufferCreationWork(CancellationToken cancelToken)
        {
            while (true)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                object emptyBuffer; 
                
                // Recycled buffers keep their previous contents until FillBuffer overwrites them.
                if (!_emptyBuffers.TryTake(out emptyBuffer))
                {
                    emptyBuffer = CreateEmptyBuffer();
                }

                FillBuffer(emptyBuffer);

                // Passing the token lets Stop end a wait on a full queue; the resulting
                // OperationCanceledException is caught in the thread body set up by Start.
                _fullBuffers.Add(emptyBuffer, cancelToken);

                _bufferAddedEventWaitHandle.Set();
            }
        }

        protected abstract object CreateEmptyBuffer();

        protected abstract void FillBuffer(object emptyBuffer);

        public void Stop()
        {
            if (_bufferCreationThread != null)
            {
                // The thread is not joined. It exits at its next token check or while blocked in
                // Add, and buffers already queued stay available to the next run.
                this.cancelSource.Cancel();
                _bufferCreationThread = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public object GetNextBuffer()
        {
            if (_bufferCreationThread == null)
            {
                throw new InvalidOperationException("Must call Start() before GetNextBuffer()");
            }

            // Blocks until the producer queues a buffer.
            return _fullBuffers.Take();
        }

        public object GetNextBuffer(CancellationToken cancellationToken)
        {
            if (_bufferCreationThread == null)
            {
                throw new InvalidOperationException("Must call Start() before GetNextBuffer(...)");
            }

            // Throws OperationCanceledException if the token is cancelled during the wait.
            return _fullBuffers.Take(cancellationToken);
        }

        public void FreeBuffer(object buffer)
        {
            // Callers return consumed buffers here so that the producer reuses them.
            _emptyBuffers.Add(buffer);
        }
    }
}
