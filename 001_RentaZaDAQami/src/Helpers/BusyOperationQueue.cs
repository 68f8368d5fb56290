/*
 * Runs long operations one after another and mirrors the running one in bindable properties that a
 * busy indicator can show. Each StartOperationAsync overload raises IsBusy, appends its work as a
 * continuation of the shared _currentOperation task, and awaits it. That continuation first
 * reports an OperationInfo through _operationStarted, which resets Message, IsIndeterminate,
 * IsCancelable, ProgressValue and the stored token source, and then runs the caller's delegate.
 * The overloads differ only in whether the delegate is synchronous or returns a task, whether it
 * returns a value, whether it gets a CancellationToken, and whether it gets the shared progress
 * reporter. CancelCommand cancels whichever token source was stored last.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RentaZa.DAQami.ViewModels;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    ///   Operation view model that provides explicit support for launching a long-running
    ///   operation that blocks any other concurrent or subsequent operations.  The
    ///   view model provides the user interface and command behavior for the operation,
    ///   while the callers provide the actual operation work.
    /// </summary>
    /// <remarks>
    ///   The StartOperation methods execute a passed method or delegate within a queue.  They
    ///   will do the following:
    ///   - Set the IsBusy flag on the UI thread.
    ///   - Queue the operation behind the prior operation in the queue.
    ///   - Report the start of the operation, which sets Message, IsIndeterminate and IsCancelable.
    ///   - Invoke the passed operation.
    ///   - Clear the IsBusy flag.
    ///
    ///   The progress reporter passed to an operation will set the Message and the
    ///   ProgressValue properties.
    /// </remarks>
    public class BusyOperationQueue : DAQamiViewModelBase
    {
        #region private fields

        /// <summary>
        /// Backing fields for the bindable properties below; each private setter writes the field
        /// and raises OnPropertyChanged only when the new value differs, so repeating a report with
        /// the same value raises no change notification.
        /// </summary>
        private bool _isIndeterminate;
        private double _progressValue;
        private bool _isBusy;
        private string _message;
        private bool _isCancelable;

        /// <summary>
        /// Built once in the constructor and returned unchanged by CancelCommand; executing it
        /// calls DoCancel.
        /// </summary>
        private readonly ICommand _cancelCommand;

        // this system will allow the current operation to complete before starting a new one
        private Task _currentOperation = Task.FromResult(true);

        // this token source is used to cancel the currently running operation.
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// One reporter instance shared by every progress-taking operation; it updates Message and
        /// ProgressValue only, never IsBusy or the cancel state.
        /// </summary>
        private IProgress<BusyOperationProgress> _operationProgress;
        /// <summary>
        /// Reported from inside each queued continuation just before the caller's delegate runs, so
        /// the displayed state always describes the operation that has actually started, not the
        /// one most recently queued.
        /// </summary>
        private IProgress<OperationInfo> _operationStarted;

        #endregion private fields

        #region constructor

        /// <summary>
        /// Progress&lt;T&gt; posts its handler to the SynchronizationContext captured at
        /// construction, so if this constructor runs on the UI thread, the property changes below
        /// happen there even though Report is called from the continuation's thread.
        /// </summary>
        public BusyOperationQueue()
        {
            _cancelCommand = new DelegateCommand(DoCancel);

            // Start handler: replaces the stored token source, which is null for the
            // non-cancelable overloads, so DoCancel does nothing for them, and resets
            // ProgressValue to 0 so a bar does not keep the previous operation's percentage.
            _operationStarted = new Progress<OperationInfo>(args =>
            {
                IsCancelable = args.IsCancelable;
                _cancellationTokenSource = args.TokenSource;
                Message = args.Message;
                IsIndeterminate = args.IsIndeterminate;
                ProgressValue = 0;
            });

            // Progress handler: for example, a report with Message "Reading" and ProgressPercent
            // 40 sets Message to "Reading" and ProgressValue to 40; the percentage is passed
            // through without clamping.
            _operationProgress = new Progress<BusyOperationProgress>(args =>
            {
                Message = args.Message;
                ProgressValue = args.ProgressPercent;
            });
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// True only while the last started operation was given a CancellationTokenSource; set from
        /// OperationInfo.IsCancelable.
        /// </summary>
        public bool IsCancelable
        {
            get { return _isCancelable; }
            private set
            {
                if (_isCancelable != value)
                {
                    _isCancelable = value;
                    OnPropertyChanged("IsCancelable");
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }


        /// <summary>
        /// True for the overloads without a progress reporter and false for the progress overloads,
        /// since only the latter can move ProgressValue.
        /// </summary>
        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            private set
            {
                if (_isIndeterminate != value)
                {
                    _isIndeterminate = value;
                    OnPropertyChanged("IsIndeterminate");
                }
            }
        }


        public double ProgressValue
        {
            get { return _progressValue; }
            private set
            {
                if (_progressValue != value)
                {
                    _progressValue = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }


        /// <summary>
        /// Set true at the start of every StartOperationAsync call and set false only when the
        /// finally block finds _currentOperation completed, so it stays true while any queued job
        /// remains.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        #endregion public properties

        #region private methods

        /// <summary>
        /// Cancels only the token source stored by the most recent start report; operations still
        /// waiting in the queue have not created their source yet and are unaffected. Cancellation
        /// is cooperative: the delegate must observe its token.
        /// </summary>
        private void DoCancel(Object obj)
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }


        /// <summary>
        /// Message carried from a queued continuation to the start handler; immutable once built.
        /// </summary>
        private class OperationInfo
        {
            public OperationInfo(string message, bool isIndeterminate) : this(message, isIndeterminate, null)
            {
            }

            public OperationInfo(String message, bool isIndeterminate, CancellationTokenSource tokenSource)
            {
                Message = message;
                IsIndeterminate = isIndeterminate;
                // Cancelability follows from whether a token source was supplied, so the
                // two-argument constructor always yields a non-cancelable operation.
                IsCancelable = tokenSource != null;
                TokenSource = tokenSource;
            }

            public String Message { get; private set; }
            public bool IsIndeterminate { get; private set; }
            public bool IsCancelable { get; private set; }
            public CancellationTokenSource TokenSource { get; private set; }
        }

        #endregion private methods

        #region manage long-running operations

        /// <summary>
        /// Overload for an asynchronous delegate with no token, no progress and no result; the
        /// message is shown in indeterminate mode.
        /// </summary>
        public async Task StartOperationAsync(string message, Func<Task> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;
                    Task innerOperation = null;

                    // ContinueWith with default options runs whether the previous task succeeded,
                    // failed or was cancelled, so one failing operation does not block the queue.
                    // Unwrap turns the Task<Task> into a task that completes only when the
                    // delegate's returned task does, and storing it in the field makes the next
                    // caller wait for it.
                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(message, true));
                        // Captured so the lambda can await the delegate's own task after the queue
                        // entry completes; it is assigned only once the continuation runs.
                        innerOperation = operation();
                        return innerOperation;
                    }).Unwrap();

                    // Awaiting the field right after assigning it waits for this call's own queue
                    // entry; a failure in the delegate's task surfaces here through the unwrapped
                    // task.
                    await _currentOperation;
                    await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                // In finally so the busy state is cleared on success, failure and cancellation
                // alike, once no queued job remains.
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Same queuing as the overload above, but the delegate receives a token and the operation
        /// is marked cancelable.
        /// </summary>
        public async Task StartOperationAsync(string message, Func<CancellationToken, Task> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;
                    Task innerOperation = null;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        // A new source per operation, created when the job starts rather than when
                        // it is queued, so cancelling one job cannot cancel a later one.
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(message, true, tokenSource));
                        innerOperation = operation(tokenSource.Token);
                        return innerOperation;
                    }).Unwrap();

                    await _currentOperation;
                    await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                // Example: job A is queued, then job B is queued behind it. When A finishes,
                // _currentOperation is B's task, which is not yet complete, so A's call leaves
                // IsBusy true. When B finishes, B's call clears it.
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Overload for a synchronous action; it runs inside the continuation itself, so no Unwrap
        /// is needed, and the returned Task completes when the action returns or throws.
        /// </summary>
        public async Task StartOperationAsync(string message, Action operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;

                    // The non-generic ContinueWith returns a plain Task, which can be stored
                    // directly in the Task-typed field.
                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(message, true));
                        operation();
                    });

                    await _currentOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous action that receives a token; as with the other overloads, cancelling only
        /// sets the token and does not interrupt the action.
        /// </summary>
        public async Task StartOperationAsync(string message, Action<CancellationToken> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        // Created inside the continuation, so DoCancel can reach this source only
                        // after the start report for this job has been handled.
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(message, true, tokenSource));
                        operation(tokenSource.Token);
                    });

                    await _currentOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Result-returning asynchronous overload. The queue entry is held in a local typed
        /// Task&lt;T&gt; because the field is a plain Task, which could not supply the result.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string message, Func<Task<T>> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;
                    Task<T> innerOperation = null;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(message, true));
                        innerOperation = operation();
                        return innerOperation;
                    }).Unwrap();
                    // Published to the field before awaiting so that any call queued after this
                    // point chains behind this job.
                    _currentOperation = queuedOperation;

                    await queuedOperation;
                    // Returns the delegate's result; the preceding await already guarantees that
                    // innerOperation has been assigned and has completed.
                    return await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Like the overload above, with a fresh token per run; a delegate that throws
        /// OperationCanceledException makes both awaits, and so this call, fail with that
        /// cancellation.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string message, Func<CancellationToken, Task<T>> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;
                    Task<T> innerOperation = null;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(message, true, tokenSource));
                        innerOperation = operation(tokenSource.Token);
                        return innerOperation;
                    }).Unwrap();
                    _currentOperation = queuedOperation;

                    await queuedOperation;
                    return await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous function with a result; ContinueWith with a Func returns a Task&lt;T&gt;
        /// directly, which is awaited to produce the value.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string message, Func<T> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;

                    // Exceptions thrown by operation fault queuedOperation and are rethrown to the
                    // caller by the await below, after which the finally block still runs.
                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(message, true));
                        return operation();
                    });
                    _currentOperation = queuedOperation;

                    return await queuedOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous function with a token and a result, run in the same order: start report
        /// first, then the function.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string message, Func<CancellationToken, T> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(message, true, tokenSource));
                        return operation(tokenSource.Token);
                    });
                    _currentOperation = queuedOperation;

                    return await queuedOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Progress overloads start in determinate mode (IsIndeterminate false) with ProgressValue
        /// reset to 0, then let the delegate drive Message and ProgressValue through the shared
        /// reporter.
        /// </summary>
        public async Task StartOperationAsync(string initialMessage, Func<IProgress<BusyOperationProgress>, Task> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;
                    Task innerOperation = null;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        // The initial message is shown until the delegate's first progress report
                        // replaces it.
                        _operationStarted.Report(new OperationInfo(initialMessage, false));
                        // Every progress operation gets the same reporter instance, which is safe
                        // to share only because the queue runs one job at a time.
                        innerOperation = operation(_operationProgress);
                        return innerOperation;
                    }).Unwrap();

                    await _currentOperation;
                    await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Progress plus cancellation: the operation is shown as determinate and cancelable.
        /// </summary>
        public async Task StartOperationAsync(string initialMessage, Func<IProgress<BusyOperationProgress>, CancellationToken, Task> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;
                    Task innerOperation = null;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(initialMessage, false, tokenSource));
                        innerOperation = operation(_operationProgress, tokenSource.Token);
                        return innerOperation;
                    }).Unwrap();

                    await _currentOperation;
                    await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous action with progress; reports it makes are posted through the
        /// Progress&lt;T&gt; and may be applied after the action has already returned.
        /// </summary>
        public async Task StartOperationAsync(string initialMessage, Action<IProgress<BusyOperationProgress>> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(initialMessage, false));
                        // Runs on whichever thread executes the continuation.
                        operation(_operationProgress);
                    });

                    await _currentOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous action with both a progress reporter and a token; the token source is
        /// created per run as in the other cancelable overloads.
        /// </summary>
        public async Task StartOperationAsync(string initialMessage, Action<IProgress<BusyOperationProgress>, CancellationToken> operation)
        {
            try
            {
                await Util.InvokeOnUIThread<Task>(async () =>
                {
                    IsBusy = true;

                    _currentOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(initialMessage, false, tokenSource));
                        operation(_operationProgress, tokenSource.Token);
                    });

                    await _currentOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Asynchronous progress overload with a result; the local queuedOperation keeps the
        /// Task&lt;T&gt; type, as in the earlier generic overloads.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string initialMessage, Func<IProgress<BusyOperationProgress>, Task<T>> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;
                    Task<T> innerOperation = null;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(initialMessage, false));
                        innerOperation = operation(_operationProgress);
                        return innerOperation;
                    }).Unwrap();
                    _currentOperation = queuedOperation;

                    await queuedOperation;
                    return await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Asynchronous, with progress, a token and a result, combining all of the options above.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string initialMessage, Func<IProgress<BusyOperationProgress>, CancellationToken, Task<T>> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;
                    Task<T> innerOperation = null;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(initialMessage, false, tokenSource));
                        innerOperation = operation(_operationProgress, tokenSource.Token);
                        return innerOperation;
                    }).Unwrap();
                    _currentOperation = queuedOperation;

                    await queuedOperation;
                    return await innerOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Synchronous function with progress and a result; its result comes straight from the
        /// ContinueWith task.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string initialMessage, Func<IProgress<BusyOperationProgress>, T> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        _operationStarted.Report(new OperationInfo(initialMessage, false));
                        return operation(_operationProgress);
                    });
                    _currentOperation = queuedOperation;

                    return await queuedOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Last variant: synchronous function with progress, a token and a result.
        /// </summary>
        public async Task<T> StartOperationAsync<T>(string initialMessage, Func<IProgress<BusyOperationProgress>, CancellationToken, T> operation)
        {
            try
            {
                return await Util.InvokeOnUIThread<Task<T>>(async () =>
                {
                    IsBusy = true;

                    var queuedOperation = _currentOperation.ContinueWith(previous =>
                    {
                        var tokenSource = new CancellationTokenSource();

                        _operationStarted.Report(new OperationInfo(initialMessage, false, tokenSource));
                        return operation(_operationProgress, tokenSource.Token);
                    });
                    _currentOperation = queuedOperation;

                    return await queuedOperation;
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            finally
            {
                if (_currentOperation.IsCompleted)
                {
                    // Cleared here only if no call has queued another job behind this one;
                    // otherwise the last job to finish clears IsBusy.
                    IsBusy = false;
                }
            }
        }
        #endregion manage long-running operations
    }
}
