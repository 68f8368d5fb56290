/*
 * Turns each device's active channel groups into scans, prepares them with hardware settings and
 * triggers, and then starts them. PrepScans must finish before StartScans, because it fills
 * _scans, the input and output subsets and the cancellation source that StartScans reads.
 * CreateScans picks scan types per device. Which types it picks depends on whether composite input
 * or output groups exist and on the composite pacer type. A background task then pushes settings,
 * checks expansion boards, resets channel-group timing and builds start and stop trigger maps
 * keyed by scan. Each scan's Prep then runs with its own entries from both maps.
 */
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ULx;

namespace RentaZa.DAQami.Hal.UL.Scans
{
    /// <summary>
    /// Object that creates and manages all the scans that are used in
    /// an acquisition.
    /// </summary>
    /// <remarks>
    /// This object encapsulates the creation and management of the individual
    /// scans used in an acquisition.   Scans are created based on the state of
    /// the devices in the system.
    /// </remarks>
    internal class ScanManager
    {
        /// <summary>
        /// Config item passed with BOARDINFO in CheckExpansions to read the board's current analog
        /// input channel count.
        /// </summary>
        private const int BoardInfoNumAiChannels = UlApi.ConfigItem.BINUMADCHANS;
        /// <summary>
        /// Config item passed with BOARDINFO in CheckExpansions to read the board's current
        /// expansion temperature channel count.
        /// </summary>
        private const int BoardInfoNumExpTempChannels = UlApi.ConfigItem.BINUMTEMPCHANS;

        /// <summary>
        /// Every scan built by CreateScans for the current run, in device order; it is null until
        /// PrepScans runs.
        /// </summary>
        private IList<Scan> _scans;
        /// <summary>
        /// Subset of _scans that are InputScan, built before the triggers are prepared, because
        /// PrepStartTriggers and GetInputScan search it.
        /// </summary>
        private IList<Scan> _inputScans;
        /// <summary>
        /// Scans that are OutputScan or CompositeOutScan; when input scans also exist, their start
        /// trigger is replaced by an InputOutputLinkedScanTrigger.
        /// </summary>
        private IList<Scan> _outputScans;
        /// <summary>
        /// Devices whose channel groups become scans; their order sets the order of _scans and so
        /// which scan First or FirstOrDefault finds.
        /// </summary>
        private IList<ULDevice> _devices;   // HAL devices (NOT the same as _boardCfgs)
        /// <summary>
        /// Stored by PrepScans; its token is passed to the background prep task and to every scan's
        /// Prep, and the source itself is handed to WhenAllCancelOnException in PrepScans and
        /// StartScans.
        /// </summary>
        private CancellationTokenSource _acqCancelSignal;
        /// <summary>
        /// A single timer instance created per manager and passed to every AiScan, DiScan, CiScan
        /// and CompositeInScan built here, across all devices.
        /// </summary>
        private TimedOperationManager _softwareTimer;

        /// <summary>
        /// Gets the list of all the scans configured for this run.
        /// </summary>
        public IList<Scan> Scans
        {
            // Returns the live list, not a copy, and null before the first PrepScans.
            get { return _scans; }
        }

        /// <summary>
        /// Holds the caller's list by reference, so devices added or removed before PrepScans
        /// change which scans are built.
        /// </summary>
        public ScanManager(IList<ULDevice> devices)
        {
            _devices = devices;
            _softwareTimer = new TimedOperationManager();
        }

        /// <summary>
        /// Configures the ScanManager with the channel groups of the specified ULDevice.
        /// </summary>
        /// <param name="progress">
        /// Object that receives progress update notifications as the scans prepare
        /// for the acquisition.
        /// </param>
        /// <param name="acqCancelSignal">
        /// Object used to set signal to cancel all of the tasks that have been created
        /// and any tasks they create.
        /// </param>
        /// <param name="startTrigger">
        /// The trigger used to start the acquisition.
        /// </param>
        /// <param name="stopTrigger">
        /// The trigger used to stop the acquisition.
        /// </param>
        internal async Task PrepScans(IProgress<ScanProgress> progress, CancellationTokenSource acqCancelSignal, Trigger startTrigger, Trigger stopTrigger)
        {
            // Scans are rebuilt on every call, so a second PrepScans replaces the scans of the
            // earlier run.
            this._scans = CreateScans();
            _acqCancelSignal = acqCancelSignal;

            IDictionary<Scan, ScanTrigger> startTriggers = null;
            IDictionary<Scan, ScanTrigger> stopTriggers = null;

            // Runs on the calling thread before the background work that reads board information
            // through UlApi and sets channel modes.
            foreach (ULDevice device in _devices)
                device.AddToUL();

            // If the token is already cancelled when Task.Run is called, the delegate never runs
            // and this await throws TaskCanceledException.
            await Task.Run(() =>
            {
                _inputScans = _scans.Where(scan => scan is InputScan).ToList();
                // CompositeOutScan is named explicitly, so input-to-output trigger linking also
                // covers it.
                _outputScans = _scans.Where(scan => scan is OutputScan || scan is CompositeOutScan).ToList();

                foreach (Scan scan in _scans)
                    scan.UpdateHardwareSettings();

                foreach (ULDevice device in _devices)
                {
                    // A board-wide mode is set only when the device offers more than one mode and
                    // cannot set modes per channel; a device with two modes and no per-channel
                    // support gets SelectedChannelMode applied to the whole board.
                    if (device.SupportedChannelModes.Count > 1 && !device.Caps.Ai.SupportsIndividualChannelModeConfig)
                        ULUtils.SetAiChannelMode(device.BoardNum, device.SelectedChannelMode);
                }

                // Comes after the channel mode is applied, because the expected analog input
                // channel count is looked up for SelectedChannelMode.
                CheckExpansions();

                // Calls on the shared DaqDevInfoApi singleton are serialized by locking on the
                // instance itself.
                lock (DaqDevInfoApi.Instance)
                    DaqDevInfoApi.Instance.GetNumberOfResources(true);

                foreach (ULDevice device in _devices)
                {
                    // A device with no scan at all, because none of its groups has an active
                    // channel in the needed direction, fails the whole preparation.
                    if (!_scans.Any(scan => scan.Device == device))
                        throw new NoActiveChannelsException(device.BoardNum);

                    foreach (var item in device.ChannelGroups)
                    {
                        var channelGroup = item.Value;
                        if (channelGroup != null)
                        {
                            // Clears timing left from a previous run: the measured rate goes back
                            // to null, start times to MinValue and end times to MaxValue.
                            channelGroup.ActualInputScanRate = null;
                            channelGroup.InputStartTime = DateTime.MinValue;
                            channelGroup.OutputStartTime = DateTime.MinValue;
                            channelGroup.InputEndTime = DateTime.MaxValue;
                            channelGroup.OutputEndTime = DateTime.MaxValue;
                        }
                    }
                }

                // Built last, because both methods read _scans, _inputScans and _outputScans. Each
                // map has an entry for every scan, which the indexer lookups below need; a missing
                // key would throw KeyNotFoundException.
                startTriggers = PrepStartTriggers(startTrigger);
                stopTriggers = PrepStopTriggers(stopTrigger);
            }, _acqCancelSignal.Token);

            // Every Prep call is started before any is awaited, so the scans prepare concurrently.
            var tasks = new List<Task>();
            foreach (var scan in _scans)
            {
                Task task = scan.Prep(progress, _acqCancelSignal.Token, startTriggers[scan], stopTriggers[scan]);
                tasks.Add(task);
            }

            // With ConfigureAwait(false), code after this await does not resume on the caller's
            // synchronization context.
            await TaskUtils.WhenAllCancelOnException(tasks, _acqCancelSignal).ConfigureAwait(false);
        }

        private void CheckExpansions()
        {
            // Checks devices in order and throws for the first one whose counts fall short, so
            // later devices go unchecked.
            foreach (ULDevice device in _devices)
            {
                // Info item BINUMADCHANS reports the number of AI channels the board has now. If
                // it is below the count the capabilities expect for the selected mode, an
                // expansion board has been removed.
                int boards = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, device.BoardNum, 0, BoardInfoNumAiChannels);

                // For example, if the caps expect 16 channels in the selected mode and the board
                // now reports 8, this throws with that board number.
                if (boards < device.Caps.Ai.GetNumAiChannels(device.SelectedChannelMode))
                    throw new ExpansionNoLongerConnectedException(device.BoardNum);

                // Info item BINUMTEMPCHANS reports the expansion temperature channel count. A
                // value below the capability count means a temperature expansion is gone.
                int numExpTempChan = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, device.BoardNum, 0, BoardInfoNumExpTempChannels);

                // if temperature channels were present earlier and their number is now less...
                if (numExpTempChan < device.Caps.Ai.NumTempChannels)
                {
                    throw new ExpansionNoLongerConnectedException(device.BoardNum);
                }
            }
        }

        /// <summary>
        /// Starts all the scans required to run the acquisition.
        /// </summary>
        internal async Task StartScans()
        {
            // Depends on state from PrepScans; before it, _scans is null and the foreach throws
            // NullReferenceException.
            var tasks = new List<Task>();
            foreach (var scan in _scans)
            {
                Task task = scan.Start();
                tasks.Add(task);
            }

            await TaskUtils.WhenAllCancelOnException(tasks, _acqCancelSignal).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a scan from each channel group configured in all of the
        /// specified <see cref="ULDevice" />'s and returns the scans in a list.
        /// </summary>
        /// <returns>
        /// The list of created scans.
        /// </returns>
        private List<Scan> CreateScans()

        {
            // Per device, scans are added in this order: inputs, then analog and digital outputs,
            // then counter output. A composite input or output group replaces the plain path for
            // that direction.
            List<Scan> result = new List<Scan>();
            foreach (ULDevice device in _devices)
            {
                ULDevice.ChannelGroupCollection subsystems = device.Subsystems;

                if (subsystems.CompositeIn != null)
                    AddCompositeDeviceInputScans(result, device, subsystems);
                else
                    AddInputScans(result, subsystems);

                if (subsystems.CompositeOut != null)
                    AddCompositeDeviceOutputScans(result, subsystems);
                else
                    AddAoDoScans(result, subsystems);

                // Counter output is handled the same way whether or not the device has composite
                // groups.
                AddCoScan(result, subsystems);
            }

            return result;
        }

        private static void AddCoScan(List<Scan> result, ULDevice.ChannelGroupCollection subsystems)
        {
            if (subsystems.CounterOut != null)
            {
                ULCoChannelGroup cos = subsystems.CounterOut;
                // A group with no active channel produces no scan, and a null group is skipped.
                if (cos.Any(channel => channel.IsActive))
                    result.Add(new CoScan(cos));
            }
        }

        private void AddAoDoScans(List<Scan> result, ULDevice.ChannelGroupCollection subsystems)
        {
            if (subsystems.AnalogOut != null)
            {
                ULAoChannelGroup aos = subsystems.AnalogOut;
                if (aos.Any(channel => channel.IsActive))
                    result.Add(new AoScan(aos));
            }

            if (subsystems.Digital != null)
            {
                ULDigitalChannelGroup digitals = subsystems.Digital;
                // The digital group serves both directions; only Output channels count here. The
                // same group can also yield a DiScan in AddInputScans, so one group may back two
                // scans.
                if (digitals.Any(d => d.IsActive && ((ULDigitalChannel)d).Direction == IODirection.Output))
                    result.Add(new DoScan(digitals));
            }
        }

        private void AddInputScans(List<Scan> scans, ULDevice.ChannelGroupCollection subsystems)
        {
            if (subsystems.AnalogIn != null)
            {
                ULAiChannelGroup ais = subsystems.AnalogIn;
                // All three scans here get false as the last argument. True is passed only to the
                // non-pacing scans built in AddCompositeDeviceInputScans.
                if (ais.Any(channel => channel.IsActive))
                    scans.Add(new AiScan(ais, _softwareTimer, this, false));
            }

            if (subsystems.Digital != null)
            {
                ULDigitalChannelGroup digitals = subsystems.Digital;
                if (digitals.Any(d => d.IsActive && ((ULDigitalChannel)d).Direction == IODirection.Input))
                    scans.Add(new DiScan(digitals, _softwareTimer, this, false));
            }

            if (subsystems.CounterIn != null)
            {
                ULCiChannelGroup cis = subsystems.CounterIn;
                if (cis.Any(channel => channel.IsActive))
                    scans.Add(new CiScan(cis, _softwareTimer, this, false));
            }
        }

        private void AddCompositeDeviceOutputScans(List<Scan> scans, ULDevice.ChannelGroupCollection subsystems)
        {
            ULAoChannelGroup aos = subsystems.CompositeOut.AoChannelGroup;
            ULDigitalChannelGroup digitals = subsystems.CompositeOut.DigitalChannelGroup;

            bool aoActive = aos != null && aos.Any(channel => channel.IsActive);
            bool digitalActive = digitals != null && digitals.Any(d => d.IsActive && ((ULInputOutputChannel)d).Direction == IODirection.Output);

            // Both AO and DO active with hardware-paced digital output gives one CompositeOutScan.
            // Both active without it gives a separate AoScan and DoScan. Only one active gives
            // that scan alone, and neither active gives no scan.
            if (aoActive)
            {
                if (digitalActive)
                {
                    // See if this board supports pacing the digital subsystem off the AO.
                    if (digitals.HardwarePacedOutputScanPossible)
                        scans.Add(new CompositeOutScan(subsystems.CompositeOut));
                    else
                    {
                        scans.Add(new AoScan(aos));
                        scans.Add(new DoScan(digitals));
                    }
                }
                else
                    scans.Add(new AoScan(aos));
            }
            else if (digitalActive)
                scans.Add(new DoScan(digitals));
        }

        private void AddCompositeDeviceInputScans(List<Scan> scans, ULDevice device, ULDevice.ChannelGroupCollection subsystems)
        {
            CompositeInChannelGroup composite = subsystems.CompositeIn;
            InputPacerType pacerType = composite.PacerType;

            bool aiActive = subsystems.AnalogIn != null && subsystems.AnalogIn.Any(channel => channel.IsActive);
            bool diActive = subsystems.Digital != null && subsystems.Digital.Any(channel => channel.IsActive && ((ULDigitalChannel)channel).Direction == IODirection.Input);
            bool ciActive = subsystems.CounterIn != null && subsystems.CounterIn.Any(channel => channel.IsActive);

            // With no active input channel, nothing is added and the pacer type is not checked at
            // all.
            if (aiActive || diActive || ciActive)
            {
                // The scan of the pacing subsystem is added first with false, and the others
                // follow with true. For example, DigitalHardware pacing with AI and DI active adds
                // DiScan(false), then AiScan(true).
                switch (pacerType)
                {
                    case InputPacerType.Composite:
                        // One CompositeInScan built from the composite group takes the place of
                        // separate AI, DI and CI scans.
                        scans.Add(new CompositeInScan(composite, _softwareTimer, this));
                        break;
                    case InputPacerType.AnalogHardware:
                        // The chosen pacer subsystem must have an active channel; otherwise the
                        // pacer type is rejected for this board.
                        if (!aiActive)
                            throw new InvalidPacerTypeException(device.BoardNum, pacerType);

                        scans.Add(new AiScan(subsystems.AnalogIn, _softwareTimer, this, false));
                        if (diActive)
                            scans.Add(new DiScan(subsystems.Digital, _softwareTimer, this, true));

                        if (ciActive)
                            scans.Add(new CiScan(subsystems.CounterIn, _softwareTimer, this, true));
                        break;
                    case InputPacerType.DigitalHardware:
                        if (!diActive)
                            throw new InvalidPacerTypeException(device.BoardNum, pacerType);

                        scans.Add(new DiScan(subsystems.Digital, _softwareTimer, this, false));
                        if (aiActive)
                            scans.Add(new AiScan(subsystems.AnalogIn, _softwareTimer, this, true));

                        if (ciActive)
                            scans.Add(new CiScan(subsystems.CounterIn, _softwareTimer, this, true));
                        break;
                    case InputPacerType.CounterHardware:
                        if (!ciActive)
                            throw new InvalidPacerTypeException(device.BoardNum, pacerType);

                        scans.Add(new CiScan(subsystems.CounterIn, _softwareTimer, this, false));
                        if (aiActive)
                            scans.Add(new AiScan(subsystems.AnalogIn, _softwareTimer, this, true));

                        if (diActive)
                            scans.Add(new DiScan(subsystems.Digital, _softwareTimer, this, true));

                        break;
                    // With software pacing, every input scan gets true and none is added with
                    // false.
                    case InputPacerType.Software:
                        if (aiActive)
                            scans.Add(new AiScan(subsystems.AnalogIn, _softwareTimer, this, true));

                        if (diActive)
                            scans.Add(new DiScan(subsystems.Digital, _softwareTimer, this, true));

                        if (ciActive)
                            scans.Add(new CiScan(subsystems.CounterIn, _softwareTimer, this, true));

                        break;
                    default:
                        throw new InvalidOperationException("Unknown InputPacerType");
                }
            }
        }

        private IDictionary<Scan, ScanTrigger> PrepStartTriggers(Trigger startTrigger)
        {
            var triggers = new Dictionary<Scan, ScanTrigger>();

            // Each scan gets its own ScanTrigger object, all wrapping the same manual trigger.
            if (startTrigger is ManualTrigger)
            {
                // All scans gets a manual trigger
                foreach (Scan scan in this._scans)
                    triggers[scan] = new ScanTrigger(startTrigger);
            }
            else if ((startTrigger is AnalogTrigger) || (startTrigger is DigitalTrigger))
            {
                // The cast throws InvalidCastException if the trigger's device is not a ULDevice.
                ULDevice device = (ULDevice)((DeviceTrigger)startTrigger).Device;
                DeviceCaps caps = device.Caps;
                // Checked in order: composite input, AI pacer, CI pacer, DI pacer. The first
                // supported one picks the scan that receives the hardware trigger.
                if (caps.Compi.IsSupported)
                {
                    // Composite device, find corresponding analog or digital scan
                    Scan scanTriggerScan = null;

                    // Reads CompositeIn without a null check, so a device reporting composite
                    // support is expected to have that group.
                    InputPacerType pacerType = device.Subsystems.CompositeIn.PacerType;

                    switch (pacerType)
                    {
                        case InputPacerType.AnalogHardware:
                            // First throws InvalidOperationException when no matching scan exists,
                            // for example when the device has only output channels active.
                            scanTriggerScan = _scans.First(scan => (scan is AiScan) && (scan.Device == device));
                            break;
                        case InputPacerType.DigitalHardware:
                            scanTriggerScan = _scans.First(scan => (scan is DiScan) && (scan.Device == device));
                            break;
                        case InputPacerType.CounterHardware:
                            scanTriggerScan = _scans.First(scan => (scan is CiScan) && (scan.Device == device));
                            break;
                        case InputPacerType.Composite:
                            scanTriggerScan = _scans.First(scan => (scan is CompositeInScan) && (scan.Device == device));
                            break;
                        case InputPacerType.Software:
                        default:
                            throw new TriggerRequiresHardwarePacedSubsystemException();
                    }

                    // One ScanTrigger goes to the chosen scan. Every other scan, including scans
                    // of other devices, gets a SoftwareLinkedScanTrigger wrapping that same
                    // object.
                    var scanTrigger = new ScanTrigger(startTrigger);

                    foreach (Scan scan in _scans)
                    {
                        if (scan == scanTriggerScan)
                            triggers[scan] = scanTrigger;
                        else
                            triggers[scan] = new SoftwareLinkedScanTrigger(scanTrigger);
                    }
                }
                else if (caps.Ai.IsPacerSupported)
                {
                    // FirstOrDefault lets a missing AI scan become a specific exception carrying
                    // the board number instead of a generic one.
                    Scan aiScan = _scans.FirstOrDefault(scan => (scan is AiScan) && (scan.Device == device));
                    if (aiScan == null)
                        throw new TriggerRequiresAiChannelsEnabledException(device.BoardNum);

                    var scanTrigger = new ScanTrigger(startTrigger);
                    foreach (Scan scan in this._scans)
                    {
                        if (scan == aiScan)
                            triggers[scan] = scanTrigger;
                        else
                            triggers[scan] = new SoftwareLinkedScanTrigger(scanTrigger);
                    }
                }
                else if (caps.Ci.IsPacerSupported)
                {
                    Scan ciScan = _scans.FirstOrDefault(scan => (scan is CiScan) && (scan.Device == device));
                    if (ciScan == null)
                        throw new TriggerRequiresCiChannelsEnabledException(device.BoardNum);

                    var scanTrigger = new ScanTrigger(startTrigger);
                    foreach (Scan scan in this._scans)
                    {
                        if (scan == ciScan)
                            triggers[scan] = scanTrigger;
                        else
                            triggers[scan] = new SoftwareLinkedScanTrigger(scanTrigger);
                    }
                }
                else if (caps.Di.IsPacerSupported)
                {
                    Scan diScan = _scans.FirstOrDefault(scan => (scan is DiScan) && (scan.Device == device));
                    if (diScan == null)
                        throw new TriggerRequiresDiChannelsEnabledException(device.BoardNum);

                    var scanTrigger = new ScanTrigger(startTrigger);
                    foreach (Scan scan in this._scans)
                    {
                        if (scan == diScan)
                            triggers[scan] = scanTrigger;
                        else
                            triggers[scan] = new SoftwareLinkedScanTrigger(scanTrigger);
                    }
                }
                else
                    throw new TriggerRequiresAiChannelsEnabledException(device.BoardNum);
            }
            else
                throw new InvalidOperationException("Unknown start trigger selected");

            // Do link start trigger of Input to Output
            if ((_inputScans.Count > 0) && (_outputScans.Count > 0))
            {
                // This query is lazy, and ToList runs it once per output scan, so each output gets
                // its own list of the input scans' triggers. For example, two input scans and one
                // output scan give that output a linked trigger over two triggers.
                var inputTriggers = triggers.Where(kvp => kvp.Key is InputScan)
                                             .Select(kvp => kvp.Value);

                // Overwrites whatever trigger the loops above gave each output scan, including a
                // hardware ScanTrigger.
                foreach (Scan scan in _outputScans)
                    triggers[scan] = new InputOutputLinkedScanTrigger(inputTriggers.ToList());
            }

            return triggers;
        }

        private IDictionary<Scan, ScanTrigger> PrepStopTriggers(Trigger stopTrigger)
        {
            Dictionary<Scan, ScanTrigger> triggers = new Dictionary<Scan, ScanTrigger>();
            // Each scan gets its own ScanTrigger wrapping the same manual stop trigger.
            if (stopTrigger is ManualTrigger)
            {
                // All scans get a manual trigger
                foreach (Scan scan in this._scans)
                    triggers[scan] = new ScanTrigger(stopTrigger);
            }
            else if (stopTrigger is SampleCountStopTrigger)
            {

                SampleCountStopTrigger trigger = (SampleCountStopTrigger)stopTrigger;
                Scan inputScan;
                // Only the CompositeInScan of trigger.Device is used. The selected subsystem is
                // then checked against the active channels of that composite scan's device.
                Scan composite = _scans.FirstOrDefault(scan => (scan is CompositeInScan) && (scan.Device == trigger.Device));
                if (composite != null)
                {
                    // the input scan will have the trigger
                    inputScan = composite;
                    // Ensure subsystem selected is valid
                    ULDevice.ChannelGroupCollection subsystems = inputScan.Device.Subsystems;
                    // The selected subsystem must have at least one active channel on the
                    // composite scan's device. For DigitalIn, only Input-direction channels count,
                    // and any other subsystem type is rejected.
                    switch (trigger.Subsystem)
                    {
                        case ChannelGroupType.AnalogIn:
                            if (!(subsystems.AnalogIn != null && subsystems.AnalogIn.Any(channel => channel.IsActive)))
                                throw new InvalidTriggerSubsystemSelectedException();
                            break;
                        case ChannelGroupType.DigitalIn:
                            if (!(subsystems.Digital != null && subsystems.Digital.Any(channel => channel.IsActive && ((ULDigitalChannel)channel).Direction == IODirection.Input)))
                                throw new InvalidTriggerSubsystemSelectedException();
                            break;
                        case ChannelGroupType.CounterIn:
                            if (!(subsystems.CounterIn != null && subsystems.CounterIn.Any(channel => channel.IsActive)))
                                throw new InvalidTriggerSubsystemSelectedException();
                            break;
                        default:
                            throw new InvalidTriggerSubsystemSelectedException();
                    }
                }
                else
                {
                    // Validate subsytem of the Sample Count Stop Trigger
                    inputScan = GetInputScan(trigger.Device, trigger.Subsystem);
                    if (inputScan == null)
                        throw new InvalidTriggerSubsystemSelectedException();
                }
                // Now create corresponding stop triggers
                ScanTrigger scanTrigger = new ScanTrigger(stopTrigger);
                foreach (Scan scan in this._scans)
                {
                    if (scan == inputScan)
                        // This scan gets the one and only trigger
                        triggers[scan] = scanTrigger;
                    else
                        // Non-trigger scans get a software-linked version of the trigger
                        triggers[scan] = new SoftwareLinkedScanTrigger(scanTrigger);
                }
            }
            else
                throw new InvalidOperationException("Unknown stop trigger selected.");

            return triggers;
        }

        private Scan GetInputScan(IHalDevice device, ChannelGroupType channelGroupType)
        {
            // Searches only _inputScans, so this needs PrepScans to have built that list first.
            // Any channel group type other than the three input types returns null, which
            // PrepStopTriggers turns into InvalidTriggerSubsystemSelectedException.
            switch (channelGroupType)
            {
                case ChannelGroupType.AnalogIn:
                    return _inputScans.FirstOrDefault(scan => (scan is AiScan) && (scan.Device == device));
                case ChannelGroupType.DigitalIn:
                    return _inputScans.FirstOrDefault(scan => (scan is DiScan) && (scan.Device == device));
                case ChannelGroupType.CounterIn:
                    return _inputScans.FirstOrDefault(scan => (scan is CiScan) && (scan.Device == device));
                default:
                    return null;
            }
        }
    }
}
