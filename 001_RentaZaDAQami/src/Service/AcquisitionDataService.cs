/*
 * Runs the device acquisition lifecycle as a state machine over ScanStatus, which moves from Idle
 * through StartRequested, Armed and Running, then to StopRequested and back to Idle.
 * StartAllAcquisitions prepares the log file, drives the Hal through preparation and start, and
 * retries after errors that HandleError reports as recoverable. StopAllAcquisitions cancels the
 * shared CancellationTokenSource, and the StopAcquisitionDoAfterIdle overloads defer work until
 * the State change to Idle is announced. When a board has gone missing at start, a replacement
 * device can be swapped in, either chosen in a dialog or rebuilt from its network settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelGroups;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.Views;


namespace RentaZa.DAQami.Service
{
    public partial class AcquisitionDataService : DAQamiViewModelBase
    {
        #region Fields

        private const double DEFAULT_RATE = 1000;
        public const int MAX_DATA_COUNT = 1000000;

        /// <summary>
        /// Written only through SetState, which raises PropertyChanged and AcquisitionStateChanged
        /// when the value changes.
        /// </summary>
        private ScanStatus _state;

        private HalBase _hal;
        private bool _logging;

        /// <summary>
        /// Exists only while StartAllAcquisitions runs, from just before the retry loop until the
        /// acquisition is finished; StopAllAcquisitions does nothing while it is null.
        /// </summary>
        private CancellationTokenSource _acqCancelSignal;
        /// <summary>
        /// Cleared at the start of every attempt in the retry loop, so each retry begins without
        /// any suppression left over from the previous attempt.
        /// </summary>
        private bool _suppressFurtherScanErrors;

        #endregion

        #region Events

        /// <summary>
        /// Initialised with an empty delegate so SetState can raise it without a null check.
        /// </summary>
        public event EventHandler<AcquisitionStateChangedEventArgs> AcquisitionStateChanged = delegate { };

        #endregion

        #region Constructors

        public AcquisitionDataService(HalBase hal)
        {
            Hal = hal;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set to false when an acquisition starts and to true by HandleAlreadyActive.
        /// </summary>
        public bool CancelAutoExport
        {
            get;
            set;
        }
        
        public bool Logging
        {
            get
            {
                return _logging;
            }
            set
            {
                if (_logging != value)
                {
                    _logging = value;
                    OnPropertyChanged(() => Logging);
                }
            }
        }

        public ScanStatus State
        {
            get { return _state; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when the value is unchanged, so repeated calls with the same state raise no
        /// notifications. The error flag is only forwarded in the event args.
        /// </summary>
        private void SetState(ScanStatus value, bool error = false)
        {
            ScanStatus lastState = State;
            if (lastState != value)
            {
                _state = value;
                // Entering Armed clears the history service's data file path before any listener
                // is told about the new state.
                if (value == ScanStatus.Armed)
                    App.Services.HistoryDataService.DataFilePath = null;
                OnPropertyChanged(() => State);
                // The event args carry both the old and the new state, so handlers can react to
                // particular transitions such as Running to StopRequested.
                AcquisitionStateChanged(this, new AcquisitionStateChangedEventArgs(lastState, value, error));
            }
        }

        /// <summary>
        /// Registers a one-shot State handler that awaits the task once State becomes Idle, then
        /// requests a stop. The handler catches the task's exception, so only callers awaiting the
        /// task directly see a fault.
        /// </summary>
        public async Task StopAcquisitionDoAfterIdle(Task task)
        {
            if (State == ScanStatus.Idle)
                await task;

            // Save the event handler to a variable so we can try to unregister it once State changes
            PropertyChangedEventHandler stateEventHandler = null;
            // Reacts only to "State" notifications. It removes itself on the first Idle, so later
            // transitions do not run the wait again.
            stateEventHandler = async delegate (object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "State") return;
                if (State == ScanStatus.Idle)
                {
                    PropertyChanged -= stateEventHandler;
                    try
                    {
                        await task;
                    }
                    catch (Exception)
                    {
                        // the exception stays on the caller's task
                    }
                }
            };
            // The handler is attached before StopAllAcquisitions is called, so the move to Idle
            // cannot be raised before anyone is listening.
            PropertyChanged += stateEventHandler;

            StopAllAcquisitions();
        }
        /// <summary>
        /// If a scan is active, the method stops it and returns the task's result only after State
        /// has become Idle. Otherwise it just awaits the task.
        /// </summary>
        public async Task<T> StopAcquisitionDoAfterIdle<T>(Task<T> task)
        {
            if (State != ScanStatus.Idle)
            {
                // Filled in by the handler. It keeps default(T) if the task faults, and in that
                // case the second await below throws instead.
                T result=default(T);
                using (ManualResetEvent actionCompletedEvent= new ManualResetEvent(false))
                {
                    // Save the event handler to a variable so we can try to unregister it once State changes
                    PropertyChangedEventHandler stateEventHandler = null;
                    // Runs on whichever thread raises the Idle notification. The finally block
                    // sets the event even when the task fails, so the outer await cannot hang on a
                    // faulted task.
                    stateEventHandler = async delegate (object sender, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName != "State") return;
                        if (State == ScanStatus.Idle)
                        {
                        PropertyChanged -= stateEventHandler;
                            try
                            {
                                result = await task;
                            }
                            catch (Exception)
                            {
                                // the task's exception is surfaced to the caller below
                            }
                            finally
                            {
                                // inform action has been done
                                actionCompletedEvent.Set();
                            }
                        }
                    };
                    PropertyChanged += stateEventHandler;
                    StopAllAcquisitions(); // this action will release the set when idle
                    // Resumes once the handler has signalled. The task is then awaited again so
                    // that its exception or cancellation reaches the caller, which the handler
                    // swallowed.
                    await actionCompletedEvent.AsTask(); // wait for the set
                    // rethrows here if the task faulted or was cancelled
                    await task;
                }
                return result;
            }
            return await task;
        }
        /// <summary>
        /// Calls func after the scan reaches Idle, or straight away on the thread pool if it is
        /// already Idle. The result is handed back through a captured variable.
        /// </summary>
        public async Task<T> StopAcquisitionDoAfterIdle<T>(Func<T> func)
        {
            if (State != ScanStatus.Idle)
            {
                T result = default(T);
                ManualResetEvent actionCompletedEvent = new ManualResetEvent(false);
                {
                    // Save the event handler to a variable so we can try to unregister it once State changes
                    PropertyChangedEventHandler stateEventHandler = null;
                    stateEventHandler = delegate (object sender, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName != "State") return;
                        if (State == ScanStatus.Idle)
                        {
                        PropertyChanged -= stateEventHandler;
                            // func runs inside the State handler, so it runs synchronously on the
                            // thread that called SetState(Idle). An exception here propagates out
                            // of that SetState call, and the event is then never set.
                            result = func();
                            // inform action has been done
                            actionCompletedEvent.Set();
                        }
                    };
                    PropertyChanged += stateEventHandler;
                    StopAllAcquisitions(); // this action will release the set when idle
                    await actionCompletedEvent.AsTask(); // wait for the set
                }
                return result;
            }
            // Already idle: the function runs on the thread pool rather than on the caller's
            // thread.
            return await Task.Run(func);
        }

        /// <summary>
        /// Same pattern as the Func overload, but with no result. When the state is already Idle
        /// the action goes to the thread pool.
        /// </summary>
        public async Task StopAcquisitionDoAfterIdle(Action action)
        {
            if (State != ScanStatus.Idle)
            {
                ManualResetEvent actionCompletedEvent = new ManualResetEvent(false);
                // Save the event handler to a variable so we can try to unregister it once State changes
                PropertyChangedEventHandler stateEventHandler = null;
                stateEventHandler = delegate(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName != "State") return;
                    if (State == ScanStatus.Idle)
                    {
                    PropertyChanged -= stateEventHandler;
                    // The action runs inside SetState(Idle), before the later listeners of the
                    // same PropertyChanged event run.
                    action();
                        // inform action has been done
                        actionCompletedEvent.Set();
                    }
                };
                PropertyChanged += stateEventHandler;
                StopAllAcquisitions(); // this action will release the set when idle
                await actionCompletedEvent.AsTask();
            }
            else
            {
                // With no scan to stop, the action simply runs on the thread pool and is awaited.
                await Task.Run(action);
            }
        }

        /// <summary>
        /// Does nothing unless State is Idle. It returns only when the acquisition has ended, been
        /// cancelled or failed for good, and State is Idle again on every exit path.
        /// </summary>
        public async Task StartAllAcquisitions(bool logging)
        {
            if (State != ScanStatus.Idle)
                return;

            SetState(ScanStatus.StartRequested);

            // Logging can only be turned on when the licensing service reports the features as
            // unlocked; otherwise the logging argument is ignored.
            if (!App.Services.Licensing.FeaturesUnlocked)
                Logging = false;
            else
                Logging = logging;

            CancelAutoExport = false;

            // Any open popups are closed through the event aggregator before the start goes ahead.
            CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Publish(null);

            try
            {
                if (Logging)
                {
                    App.Services.DataLogger.DataFileWriteError += OnDataFileWriteError;
                    await App.Services.DataLogger.PrepLogFile();
                }

                // Setup failures are handled before any token source is created. Each catch shows
                // a dialog and returns to Idle, so a failed start leaves no cancellation source
                // behind.
                UpdateMaxRelativeTimes();
            }
            catch (NoActiveChannelsException)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_NoChannelsEnabled);
                SetState(ScanStatus.Idle);
                return;
            }
            catch (TdmsFileNameDoesNotMatchSystemLocaleException ex)
            {
                ErrorDialog.Show(String.Format(LocalizedErrorMessages.Error_TdmsFileNameDoesNotMatchSystemLocale, ex.FileName),
                    LocalizedErrorMessages.Solution_TdmsFileNameDoesNotMatchSystemLocale);
                SetState(ScanStatus.Idle);
                return;
            }
            catch (Exception ex)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_UnableToCreateDataFile + Environment.NewLine + "Message: " + ex.Message,
                    LocalizedErrorMessages.Solution_UnableToCreateDataFile);
                SetState(ScanStatus.Idle);
                return;
            }

            // A new source is created for each start, and all retries below share it, so one
            // StopAllAcquisitions call cancels the whole retry sequence.
            _acqCancelSignal = new CancellationTokenSource();

            bool retryCondition = false;
            // Loops while HandleError returns true for the exception that was caught. Each pass
            // goes through StartRequested again, so the Armed and Running transitions fire anew.
            do
            {
                retryCondition = false;
                try
                {
                    _suppressFurtherScanErrors = false;
                    SetState(ScanStatus.StartRequested);
                    // Progress<T> invokes this callback on the context captured when it was
                    // created. A ScanRunning report that arrives while still StartRequested passes
                    // through Armed, so listeners always see Armed before Running.
                    var progress = new Progress<ScanProgress>(progressObj =>
                    {
                        if (progressObj is ScanRunning)
                        {
                            if (State == ScanStatus.StartRequested)
                                SetState(ScanStatus.Armed);
                            SetState(ScanStatus.Running);
                        }
                    });
                    // PrepAcquisition receives both the progress reporter and the cancellation
                    // source, so a Running report or a cancellation can arrive before it returns.
                    await _hal.PrepAcquisition(progress, _acqCancelSignal);

                    // If the progress callback has not already moved the state on, preparation
                    // finishing counts as armed.
                    if (State == ScanStatus.StartRequested)
                        SetState(ScanStatus.Armed);

                    // Once this returns without throwing, the loop ends because retryCondition is
                    // still false.
                    await _hal.StartAcquisition();
                
                }
                catch (Exception ex)
                {
                    // Cancellation, for example from StopAllAcquisitions or a data file write
                    // error, ends the loop quietly without going through HandleError.
                    if (ex is OperationCanceledException)
                        break;

                    // The result decides whether the do-while loop starts another attempt.
                    retryCondition = HandleError(ex);
                }
            } while (retryCondition);

            try
            {
                // Finalisation runs on every path after the loop, including cancellation and
                // failure, and is shown in the main window's busy queue. Its own cancellation is
                // not reported.
                await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.FinalizingDataFile, () =>
                    App.Services.DataLogger.FinalizeAcquisition());
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                    HandleError(ex);
            }

            // Detaches the write-error handler under the same Logging condition that attached it.
            if (Logging)
                App.Services.DataLogger.DataFileWriteError -= OnDataFileWriteError;

            // Setting Idle here runs any handlers registered by StopAcquisitionDoAfterIdle, before
            // the token source is cleared.
            SetState(ScanStatus.Idle);
            
            // Once this is null, StopAllAcquisitions does nothing until the next start. The State
            // notification that follows is raised without a value change, so it does not fire
            // AcquisitionStateChanged.
            _acqCancelSignal = null;
            OnPropertyChanged(() => State);
        }

        /// <summary>
        /// Cancels the running acquisition before reporting, so the retry loop breaks on
        /// OperationCanceledException rather than retrying. The error is still shown through
        /// HandleError.
        /// </summary>
        private void OnDataFileWriteError(object sender, DataFileWriteErrorEventArgs e)
        {
            _acqCancelSignal.Cancel();
            HandleError(e.Error);
        }

        /// <summary>
        /// Resolved on every access from the main window's DataContext. It is null if that
        /// DataContext is not a MainWindowViewModel.
        /// </summary>
        private MainWindowViewModel MainWindowViewModel
        {
            get { return Application.Current.MainWindow.DataContext as MainWindowViewModel; }
        }

        /// <summary>
        /// Gives every active input channel on every configured device the same
        /// MaxAvailableRelativeTime, taken from GetMaxRelativeTime. Output channels are skipped.
        /// </summary>
        private void UpdateMaxRelativeTimes()
        {
            double longestRelativeTime = GetMaxRelativeTime();
            var devices = App.Services.DeviceManager.ConfiguredDevices;
            foreach (var device in devices)
            {
                foreach (var channel in device.ActiveChannels)
                {
                    if (channel is IInputChannelModel)
                    {
                        var data = ((IInputChannelModel)channel).Data;
                        data.MaxAvailableRelativeTime = longestRelativeTime;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the fastest requested scan rate across all configured devices and returns
        /// MICROSECONDS_IN_SECOND divided by it, so doubling the fastest rate halves the result.
        /// For example, rates of 1000 and 500 give MICROSECONDS_IN_SECOND / 1000.
        /// </summary>
        private static double GetMaxRelativeTime()
        {
            double maxRate = double.NegativeInfinity;
            var devices = App.Services.DeviceManager.ConfiguredDevices;
            foreach (var device in devices)
            {
                ChannelGroupCollectionViewModel groups = device.ChannelGroups;
                CompositeChannelGroupViewModel composite = groups.Composite;
                // A device using the composite pacer contributes only its composite rate, and its
                // separate subsystem rates are ignored.
                if (composite != null && composite.PacerType == InputPacerType.Composite)
                {
                    maxRate = Math.Max(maxRate, composite.RequestedScanRate);
                }
                else
                {
                    double aiRate = 0;
                    double dioRate = 0;
                    double ciRate = 0;

                    if (groups.Analog != null)
                    {
                        // A subsystem's rate counts only if its group exists and the device has an
                        // active channel of that kind. Otherwise its rate stays 0 and cannot raise
                        // the maximum.
                        if (device.ActiveChannels.Any(channel => channel is AiChannelModel))
                            aiRate = groups.Analog.RequestedScanRate;
                    }
                    if (groups.Digital != null)
                    {
                        // A digital port counts only if at least one of its bits is both active
                        // and set to Input. A port whose active bits are all outputs leaves
                        // dioRate at 0.
                        bool hasInputChans = device.ActiveChannels.Any(
                            channel => channel is DigitalPortModel &&
                                       ((DigitalPortModel)channel).Channels.Any(
                                           diChan => diChan.IsActive && diChan.Direction == IODirection.Input));
                        if (hasInputChans)
                            dioRate = groups.Digital.RequestedScanRate;
                    }
                    if (groups.Counter != null)
                    {
                        if (device.ActiveChannels.Any(channel => channel is CiChannelModel))
                            ciRate = groups.Counter.RequestedScanRate;
                    }

                    // Combines the running maximum from earlier devices with this device's three
                    // subsystem rates.
                    maxRate = MathUtils.Max(maxRate, aiRate, dioRate, ciRate);
                }
            }

            // The result is the period of the fastest configured rate.
            return MathConstants.MICROSECONDS_IN_SECOND / maxRate;
        }

        /// <summary>
        /// For a BoardNumException that is also a ULException or ULxException, the board-specific
        /// message shows the exception's message, or the numeric error code in parentheses when the
        /// message is empty. Any other exception that is not a BoardNumException goes to a plain
        /// dialog.
        /// </summary>
        private void ShowUnknownError(Exception error)
        {
            string solution = null;
            // Both exception families are checked for an ErrorCode, which is read by casting to
            // whichever type matched.
            if(error is BoardNumException)
            {
                int boardNum = ((BoardNumException)error).BoardNum;
                if (error is ULException || error is ULxException)
                {
                    int errorCode;
                    if (error is ULException)
                        errorCode = ((ULException) error).ErrorCode;
                    else
                        errorCode = ((ULxException) error).ErrorCode;

                    // With an empty message, the board error text becomes the localized
                    // unknown-error text followed by the code, e.g. " (42)".
                    if (String.IsNullOrEmpty(error.Message))
                    {
                        ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_Unknown + " (" + errorCode + ")", solution);
                    }
                    else
                    {
                        ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_Unknown + Environment.NewLine + error.Message, solution);
                    }
                    return;
                }
            }
            else
            {
                // Exceptions without a board number get the generic dialog, with the message
                // appended on a new line when there is one.
                if (String.IsNullOrEmpty(error.Message))
                {
                    ErrorDialog.Show(LocalizedErrorMessages.Error_Unknown, solution);
                }
                else
                {
                    ErrorDialog.Show(LocalizedErrorMessages.Error_Unknown + Environment.NewLine + error.Message, solution);
                }
            }
        }

        /// <summary>
        /// Looks up the configured device by index and shows a message chosen by its product ID. It
        /// returns true when one of the listed IDs matched and a dialog was shown, and false
        /// otherwise.
        /// </summary>
        private bool HandleAlreadyActive(int boardNum)
        {
            // Set before the product check, so it is true even when no listed product ID matches.
            CancelAutoExport = true;

            // We can test for hw pacing errors by setting one device to internal
            // and making it and other device pace one another either internally or externally.
            var device = App.Services.DeviceManager.ConfiguredDevices[boardNum];
            // The listed IDs fall into three groups, each with its own error and solution text.
            switch (device.HalDevice.DeviceInfo.ProductId)
            {
                case (uint)ProductId.MINI_LAB1008:
                case (uint)ProductId.USB_1208LS:
                case (uint)ProductId.MINI_LAB1008_001:
                case (uint)ProductId.MINI_LAB1008_002:
                case (uint)ProductId.MINI_LAB1008_004:
                    ErrorDialog.Show(LocalizedErrorMessages.Error_AlreadyActive, LocalizedErrorMessages.Solution_AlreadyActive);
                    return true;

                case (uint)ProductId.USB_1208FS:
                case (uint)ProductId.USB_1408FS:
                case (uint)ProductId.USB_7204:
                case (uint)ProductId.USB_1208FS_002:
                    ErrorDialog.Show(LocalizedErrorMessages.Error_MixedHWPacedScansNotSupported, LocalizedErrorMessages.Solution_MixedHWPacedScansNotSupported);
                    return true;

                case (uint)ProductId.USB_1808:
                case (uint)ProductId.USB_1808X:
                    ErrorDialog.Show(LocalizedErrorMessages.Error_DiOrCiHwAndAiSwNotSupported, LocalizedErrorMessages.Solution_DiOrCiHwAndAiSwNotSupported);
                    return true;
            }

            // Product IDs not listed here return false and show nothing.
            return false;
        }

        /// <summary>
        /// Tries to swap a missing board for an equivalent device that is available and not yet
        /// configured. Returns true only if a swap happened.
        /// </summary>
        private bool HandleBoardNotFound(int boardNum)
        {
            // Replacement is tried only during a start request. In any other state the device is
            // reported offline and false is returned.
            if (State != ScanStatus.StartRequested)
            {
                ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_DeviceOffline, LocalizedErrorMessages.Solution_DeviceOffline);
                return false;
            }

            var configuredDevices = App.Services.DeviceManager.ConfiguredDevices;
            DeviceModel errorDevice = configuredDevices[boardNum];

            DeviceInfoModel replacementDevice;
            if (errorDevice is NetworkDeviceModel)
            {
                // only post-windows server 2008 systems support the EnetProbe class.
                var networkDevice = (ULNetworkDeviceInfo)errorDevice.HalDevice.DeviceInfo;
                // Auto-detected network devices are looked for among currently visible Ethernet
                // devices. Manually configured ones are rebuilt from their stored connection
                // details further down.
                if (networkDevice.DetectionType == EnetDeviceDetectionType.Auto)
                {
                    // The device query runs on the UI thread at Send priority, and the calling
                    // thread waits for the list.
                    IList<IHalDeviceInfo> availableInterfaces = Util.InvokeOnUIThread(
                        () => _hal.DeviceManager.GetAvailableDevices(InterfaceType.Ethernet), DispatcherPriority.Send);

                    var possibleReplacements = new List<DeviceInfoModel>();
                    foreach (var device in availableInterfaces)
                    {
                        // A candidate must map to the same base product ID as the missing device
                        // and must not be the same physical device as any configured device. That
                        // second test also drops the missing device itself if it is still listed.
                        if (StaticDeviceCaps.GetBaseMappedPid(device.ProductId) == 
                            StaticDeviceCaps.GetBaseMappedPid(errorDevice.HalDevice.DeviceInfo.ProductId)
                            && !configuredDevices.Any(deviceToCheck => deviceToCheck.HalDevice.DeviceInfo.IsSamePhysicalDevice(device)))
                        {
                            possibleReplacements.Add(new NetworkDeviceInfoModel((ULNetworkDeviceInfo)device, Hal));
                        }
                    }

                    // Only subst any replacements if there are any, otherwise pass through to error message.
                    if (possibleReplacements.Count > 0)
                    {
                        // The user picks a replacement in a dialog. Cancelling returns null, which
                        // skips the swap, and the method returns false without showing the offline
                        // message.
                        replacementDevice = SelectReplacementDeviceUsingDialog(errorDevice, possibleReplacements);
                    }
                    else
                    {
                        ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_DeviceOffline, LocalizedErrorMessages.Solution_DeviceOffline);
                        return false;
                    }
                }
                else
                {
                    var netDevInfo = (ULNetworkDeviceInfo)errorDevice.HalDevice.DeviceInfo;
                    // Without a UniqueId the device cannot be reconnected, so it is reported
                    // offline.
                    if (String.IsNullOrEmpty(netDevInfo.UniqueId))
                    {
                        // if the unique id is not there, we are talking to an old server so give up and show up the message.
                        ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_DeviceOffline, LocalizedErrorMessages.Solution_DeviceOffline);
                        return false;
                    }
                    else
                    {
                        // new servers have unique ids.  This is required to detect when a device changes ip addresses
                        // (like using udp with some new devices that support drag-n-drop firmware swaps)
                        var temp = new ULNetworkDeviceInfo();
                        // Only product ID, port, connection code and host are copied, so the new
                        // info carries no UniqueId. It is used straight away, with no dialog.
                        temp.ProductId = netDevInfo.ProductId;
                        temp.Port = netDevInfo.Port;
                        temp.ConnectionCode = netDevInfo.ConnectionCode;
                        temp.Host = netDevInfo.Host;
                        replacementDevice = new NetworkDeviceInfoModel(temp, Hal);
                    }
                }
            }
            else
            {
                // Non-network devices are searched on the missing device's own interface type.
                // Every entry is treated as a ULDeviceInfo, because the loop variable has that
                // type.
                IList<IHalDeviceInfo> availableInterfaces = _hal.DeviceManager.GetAvailableDevices(errorDevice.HalDevice.DeviceInfo.InterfaceType);
                var possibleReplacements = new List<DeviceInfoModel>();
                foreach (ULDeviceInfo device in availableInterfaces)
                {
                    if (StaticDeviceCaps.GetBaseMappedPid(device.ProductId) == 
                        StaticDeviceCaps.GetBaseMappedPid(errorDevice.HalDevice.DeviceInfo.ProductId)
                        && !configuredDevices.Any(deviceToCheck => deviceToCheck.HalDevice.DeviceInfo.IsSamePhysicalDevice(device)))
                    {
                        possibleReplacements.Add(new DeviceInfoModel(device, Hal));
                    }
                }

                // Only subst any replacements if there are any, otherwise pass through to error message.
                if (possibleReplacements.Count > 0)
                {
                    replacementDevice = SelectReplacementDeviceUsingDialog(errorDevice, possibleReplacements);
                }
                else
                {
                    ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_DeviceOffline, LocalizedErrorMessages.Solution_DeviceOffline);
                    return false;
                }
            }

            // Replace!
            if (replacementDevice != null)
            {
                // If SwapDeviceInfo throws, the device is reported offline and the replacement
                // stays in the detected list.
                try
                {
                    errorDevice.SwapDeviceInfo(replacementDevice.HalDeviceInfo);
                }
                catch(Exception)
                {
                    ShowBoardErrorMessage(boardNum, LocalizedErrorMessages.Error_DeviceOffline, LocalizedErrorMessages.Solution_DeviceOffline);    
                    return false;
                }
                // After a successful swap the replacement is taken off the detected-device list,
                // so it cannot be offered again.
                App.Services.DeviceManager.RemoveDetectedDevice(replacementDevice);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a device name and board number prefix only when boardNum is a valid index and at
        /// least two devices are configured. With a single device the plain message is shown.
        /// </summary>
        private void ShowBoardErrorMessage(int boardNum, string message, string solution = null)
        {
            var devices = App.Services.DeviceManager.ConfiguredDevices;
            // Out-of-range board numbers, and setups with fewer than two devices, fall back to the
            // message without a prefix.
            if (boardNum < 0 || boardNum >= devices.Count || devices.Count < 2)
            {
                ErrorDialog.Show(message, solution);
                return;
            }

            DeviceModel device = devices[boardNum];
            try
            {
                string messagePrefix =
                    String.Format(LocalizedErrorMessages.DeviceSpecificErrorPrefix, device.Name, boardNum);
                string fullMessage = messagePrefix + Environment.NewLine + message;
                ErrorDialog.Show(fullMessage, solution);
            }
            catch (FormatException)
            {
                // Used if the localized prefix format string cannot be formatted with the device
                // name and board number; e.g. boardNum 1 gives "Device 1 error:" followed by a new
                // line and the message.
                ErrorDialog.Show(String.Format("Device {0} error:{1}{2}", boardNum, Environment.NewLine, message), solution);
            }
        }

        /// <summary>
        /// Shows the replacement dialog modally over the main window. It returns the selected
        /// replacement only when the dialog result is true, and null when it is false or null.
        /// </summary>
        private DeviceInfoModel SelectReplacementDeviceUsingDialog(DeviceModel missingDevice,
            IList<DeviceInfoModel> replacements)
        {
            var dialogViewModel = new ReplaceDeviceDialogViewModel(missingDevice, replacements);
            // The main window's DataContext is passed to the dialog manager together with the
            // dialog view model.
            bool? result = DialogManager.ShowDialog<ReplaceDeviceDialog>(Application.Current.MainWindow.DataContext, dialogViewModel);

            // substitute device with replacement
            if (result ?? false)
            {
                return dialogViewModel.SelectedReplacement;
            }
            return null;
        }

        #endregion

        #region IForgeViewModel Members

        /// <summary>
        /// Requests a stop only while a token source exists, that is, while StartAllAcquisitions is
        /// running. The state moves to Idle later, when that method finishes.
        /// </summary>
        public void StopAllAcquisitions()
        {
            if (_acqCancelSignal != null)
            {
                // StopRequested is set before cancelling, so listeners see the request ahead of
                // the Idle transition.
                if (State != ScanStatus.Idle)
                    SetState(ScanStatus.StopRequested);

                // Cancelling the shared source makes the retry loop in StartAllAcquisitions exit
                // through its OperationCanceledException branch.
                _acqCancelSignal.Cancel();
            }
        }

        /// <summary>
        /// Setting the Hal, including from the constructor, resets the state to Idle on the UI
        /// thread.
        /// </summary>
        public HalBase Hal
        {
            get
            {
                return _hal;
            }
            set
            {
                _hal = value;

                // Send priority runs the reset ahead of other queued dispatcher work, so State is
                // updated before any of it runs.
                Util.InvokeOnUIThread(() => SetState(ScanStatus.Idle), DispatcherPriority.Send);
            }
        }

        #endregion
    }
}
