/*
 * Runs periodic callbacks on one shared background loop timed by a Stopwatch. Each caller of
 * HandleOperationAsync wraps its TimedOperation in a TimedOperationInfo, adds it to a shared list
 * under a lock, then blocks until its token is cancelled or its callback throws. The loop copies
 * and sorts that list by next due tick, waits coarsely and then spins until the earliest one is
 * due, runs it and reschedules it by its period. The first operation added starts the loop, and
 * removing the last one cancels it and awaits its end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.Hal.UL
{
    public class TimedOperationManager
    {
        /// <summary>
        /// The max delta between elapsed stopwatch ticks and target stopwatch ticks for one iteration of the loop.
        /// We handle long waits by calling this in a loop until stopwatch elapsed ticks == target ticks.
        /// </summary>
        static readonly double LOOP_MAX_MS = 30;
        /// <summary>
        /// With a 10 MHz Stopwatch frequency this is 10,000,000 × 0.03 = 300,000 ticks; the final
        /// stretch of any wait no longer than this is spun rather than slept.
        /// </summary>
        static readonly long LOOP_MAX_TICKS = Convert.ToInt64(Stopwatch.Frequency * (LOOP_MAX_MS / 1000));

        class TimedOperationComparer : IComparer<TimedOperationInfo>
        {
            public int Compare(TimedOperationInfo x, TimedOperationInfo y)
            {
                // Ascending order, so the operation due soonest sorts first.
                return x.TargetTicks.CompareTo(y.TargetTicks);
            }
        }

        class TimedOperationInfo
        {
            long _dtTicks;
            TimedOperation _operation;
            EventWaitHandle _errorWaitHandle = new ManualResetEvent(false);

            public TimedOperationInfo(TimedOperation operation)
            {
                // Period in Stopwatch ticks, rounded up: DT 0.1 s at 10 MHz gives 1,000,000 ticks.
                _dtTicks = Convert.ToInt64(Math.Ceiling(Stopwatch.Frequency * operation.DT));
                _operation = operation;
            }

            public WaitHandle ErrorWaitHandle { get { return _errorWaitHandle; } }
            public ExceptionDispatchInfo CapturedError { get; private set; }
            public long TargetTicks { get; private set; }

            public void DoOperation(long elapsedTicks)
            {
                // After the first failure the callback is no longer invoked, but the target still
                // advances so the loop keeps treating the operation normally until it is removed.
                if (CapturedError == null)
                {
                    try
                    {
                        // Elapsed ticks are passed as seconds since the loop started, for example
                        // 2,500,000 ticks at 10 MHz gives 0.25.
                        _operation.DoOperation.Invoke((double)elapsedTicks / Stopwatch.Frequency);
                    }
                    catch(Exception e)
                    {
                        CapturedError = ExceptionDispatchInfo.Capture(e);
                        // Wakes the waiting HandleOperationAsync caller so it can rethrow the
                        // error.
                        _errorWaitHandle.Set();
                    }
                }
                // Update Target Ticks
                if (TargetTicks == 0)
                    TargetTicks = elapsedTicks;
                // A new operation has TargetTicks 0 and is due at once; afterwards whole periods
                // are added until the target passes now, so missed periods are skipped, not
                // replayed: target 1,000,000, period 1,000,000, run at 2,500,000 gives 3,000,000.
                while (TargetTicks <= elapsedTicks)
                    TargetTicks += _dtTicks;
            }
        }

        #region Private Members
        DateTime _startTime;

        readonly object _operationsLock = new object();
        readonly List<TimedOperationInfo> _operations = new List<TimedOperationInfo>();
        bool _operationsDirty = true;
        IComparer<TimedOperationInfo> _operationComparer = new TimedOperationComparer();

        readonly EventWaitHandle _handlerLoopWaitHandle = new AutoResetEvent(true);
        CancellationTokenSource _handlerLoopCancelSource;
        Task _handlerLoopTask;
        #endregion


        public TimedOperationManager()
        {
        }

        public DateTime StartTime => _startTime;


        void OnOperationHandlerRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // If operation handler task throws, rethrow it
            if (e.Error != null)
                ExceptionDispatchInfo.Capture(e.Error).Throw();
        }

        public async Task HandleOperationAsync(TimedOperation op)
        {
            ExceptionDispatchInfo capturedOpException = null;
            // Created once per call, so the same instance is added and later removed.
            var opInfo = new TimedOperationInfo(op);

            try
            {
                await TaskUtils.RunLongRunning(() =>
                {
                    AddToHandlerLoop(opInfo);

                    WaitHandle[] waitHandles = new[]
                    {
                        op.CancelToken.WaitHandle,
                        opInfo.ErrorWaitHandle
                    };
                    // Waits on both the token and the error handle, so the loop ends on
                    // cancellation and an error is rethrown as soon as it is captured.
                    while (!op.CancelToken.IsCancellationRequested)
                    {
                        WaitHandle.WaitAny(waitHandles);
                        if (opInfo.CapturedError != null)
                            opInfo.CapturedError.Throw();
                    }
                }, op.CancelToken).ConfigureAwait(false);
            }
            catch(Exception e)
            {
                // Cancellation is the normal way to stop, so only other exceptions are kept for
                // rethrowing.
                if(!(e is OperationCanceledException))
                    capturedOpException = ExceptionDispatchInfo.Capture(e);
            }

            // Remove the op from the handler loop list even when the op threw.
            await RemoveFromHandlerLoop(opInfo).ConfigureAwait(false);

            // We want to rethrow any exceptions that may have occured while doing the op, or when removing the task from the timed loop
            if (capturedOpException != null)
                capturedOpException.Throw();
        }

        private void AddToHandlerLoop(TimedOperationInfo opInfo)
        {
            lock (_operationsLock)
            {
                _operations.Add(opInfo);
                _operationsDirty = true;
                // Signals the loop so it copies the list again and picks up the new operation.
                _handlerLoopWaitHandle.Set();

                // If this is the first operation to be added
                if (_operations.Count == 1)
                {
                    var cancelSource = new CancellationTokenSource();
                    _handlerLoopCancelSource = cancelSource;
                    // A previous loop that is still finishing runs to its end before the new one starts.
                    var previousLoopTask = _handlerLoopTask;
                    // A previous loop that is still finishing is chained, so two loops never
                    // handle operations at the same time.
                    _handlerLoopTask = previousLoopTask == null
                        ? TaskUtils.RunLongRunning(() => OperationHandlerLoop(cancelSource), cancelSource.Token)
                        : previousLoopTask.ContinueWith(t => OperationHandlerLoop(cancelSource), TaskContinuationOptions.LongRunning);
                }
            }
        }

        private async Task RemoveFromHandlerLoop(TimedOperationInfo opInfo)
        {
            bool handlerLoopCancelled = false;
            Task handlerLoopTask = null;
            lock (_operationsLock)
            {
                // Remove returns false when the operation is not in the list, and then nothing
                // changes.
                if (_operations.Remove(opInfo))
                {
                    _operationsDirty = true;
                    // No more operations
                    if (_operations.Count == 0)
                    {
                        _handlerLoopCancelSource.Cancel();
                        handlerLoopCancelled = true;
                        handlerLoopTask = _handlerLoopTask;
                    }
                }
            }
            if (handlerLoopCancelled && handlerLoopTask != null)
            {
                // Awaited outside the lock because the loop itself takes that lock while copying
                // the list.
                await handlerLoopTask.ConfigureAwait(false);
                // Clears the field only if it still holds this task, so a loop started by a later
                // AddToHandlerLoop is kept.
                Interlocked.CompareExchange(ref _handlerLoopTask, null, handlerLoopTask);
            }
        }

        private void OperationHandlerLoop(CancellationTokenSource cancelSource)
        {
            Stopwatch sw = new Stopwatch();
            // StartTime is the moment the Stopwatch is zeroed, so elapsed times given to callbacks
            // are relative to it.
            _startTime = DateTime.MinValue;
            try
            {
                List<TimedOperationInfo> sortedOperations = null;
                _startTime = DateTime.Now;
                sw.Restart();

                var waitHandles = new[]
                {
                    cancelSource.Token.WaitHandle,
                    _handlerLoopWaitHandle
                };

                while (true)
                {
                    // The auto-reset event starts signaled, so the first pass runs at once; with
                    // no operations nothing sets it again, and the loop blocks until an add or
                    // cancellation.
                    WaitHandle.WaitAny(waitHandles);

                    if (cancelSource.IsCancellationRequested)
                        break;

                    if (_operationsDirty)
                    {
                        lock (_operationsLock)
                        {
                            // A copy is sorted and used outside the lock, so callers adding or
                            // removing do not block on callbacks.
                            sortedOperations = new List<TimedOperationInfo>(_operations);
                            _operationsDirty = false;
                        }
                    }

                    // Re-sorted each pass because running an operation moves its TargetTicks.
                    sortedOperations.Sort(_operationComparer);

                    var nextOp = sortedOperations.FirstOrDefault();

                    // If there is an operation to handle
                    if (nextOp != null)
                    {
                        var targetTicks = nextOp.TargetTicks;
                        var waitTicks = targetTicks - sw.ElapsedTicks;
                        // Coarse wait while more than the spin window remains, left early on
                        // cancellation or list changes. At 10 MHz, 1,000,000 ticks to wait gives
                        // 70 ms of waiting and then about 300,000 ticks to spin.
                        while (waitTicks > LOOP_MAX_TICKS && !cancelSource.IsCancellationRequested && !_operationsDirty)
                        {
                            int msWait = StopwatchTicksToMs(waitTicks - LOOP_MAX_TICKS);
                            // Waits over 30 ms use the handles with a timeout so cancellation or a
                            // new operation ends them; shorter ones sleep 1 ms at a time.
                            if (msWait > 30)
                                WaitHandle.WaitAny(waitHandles, msWait);
                            else
                                Thread.Sleep(1);

                            waitTicks = targetTicks - sw.ElapsedTicks;
                        }

                        SpinWait.SpinUntil(() => nextOp.TargetTicks <= sw.ElapsedTicks || cancelSource.IsCancellationRequested || _operationsDirty);

                        // The spin may stop for cancellation or a list change, so the operation
                        // runs only if it is really due.
                        if (nextOp.TargetTicks <= sw.ElapsedTicks)
                            nextOp.DoOperation(sw.ElapsedTicks);

                        // We want to loop again immediatley to check for more important things to do.
                        _handlerLoopWaitHandle.Set();
                    }
                }
            }
            finally
            {
                sw.Stop();
            }
        }

        private static int StopwatchTicksToMs(long ticks)
        {
            // Converts ticks to milliseconds, capped at int.MaxValue so long waits do not
            // overflow: 700,000 ticks at 10 MHz gives 70.
            return Convert.ToInt32(Math.Min((ticks / (double)Stopwatch.Frequency) * 1000, int.MaxValue));
        }
    }
}
