/*
 * Groups the digital channels of a set of ports into one channel group and keeps its input and
 * output scan-rate limits in step with the channels' state. Each channel's DirectionChanged and
 * IsActiveChanged events, and any change to a non-null Device, lead to UpdateScanInfo.
 * UpdateScanInfo recomputes the input limits from the number of active ports and the output limits
 * from the active output channels. The output pass also derives BufferEntryCount,
 * ActiveOutputPorts and HardwarePacedOutputScanPossible, and announces changes to the last through
 * HardwarePacedOutputScanPossibleChanged. The ports are stored under a single serializer key and
 * reloaded by the deserialization constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    public class ULDigitalChannelGroup : ULChannelGroup, IPortBasedChannelGroup
    {
        /// <summary>
        /// The default scan rate to use when the scan rate needs to be initialized.
        /// </summary>
        private const int DEFAULT_SCAN_RATE = 10;

        /// <summary>
        /// Starts with an empty handler so the HardwarePacedOutputScanPossible setter can raise it
        /// without a null check.
        /// </summary>
        public event EventHandler<EventArgs> HardwarePacedOutputScanPossibleChanged =
            delegate { };

        /// <summary>
        /// Source ports; the group's channels are the flattened channels of these ports.
        /// </summary>
        private readonly IList<IDigitalPort> _ports;
        /// <summary>
        /// Number of entries an output scan writes: one per port driven as a whole, plus one per
        /// active output channel in a mixed port. UpdateOutputScanInfo rebuilds it.
        /// </summary>
        private int _bufferEntryCount;
        /// <summary>
        /// Ports with at least one active output channel, rebuilt on every output update; it stays
        /// null until the first update that runs with a device and ports.
        /// </summary>
        private IDigitalPort[] _activeOutputPorts;
        private bool _hardwarePacedOutputScanPossible;
        /// <summary>
        /// When true, UpdateOutputScanInfo leaves each channel's MaxOutputScanRate untouched but
        /// still updates the group's output limits.
        /// </summary>
        private bool _suppressMaxOutputRateSettings;

        /// <summary>
        /// Channels are flattened from the ports before the base is built. The handlers are
        /// attached so that later direction or activity changes recompute the limits.
        /// </summary>
        public ULDigitalChannelGroup(IList<IDigitalPort> ports, ULDevice device)
            : base(ChannelGroupType.DigitalIn, GetAllChannels(ports), device)
        {
            _ports = ports;

            foreach (IHalChannel channel in this)
            {
                ((IHalInputOutputChannel)channel).DirectionChanged += OnChannelDirectionChanged;
                channel.IsActiveChanged += OnChannelIsActiveChanged;
            }

            // Limits are computed once up front, since no change event has fired yet to trigger
            // the computation.
            UpdateScanInfo();
            RequestedInputScanRate = DEFAULT_SCAN_RATE;
        }

        /// <summary>
        /// Restores the ports and reattaches the change handlers; unlike the other constructor, it
        /// neither computes limits nor sets a requested input rate.
        /// </summary>
        public ULDigitalChannelGroup(DeserializationResult properties)
            : base(properties)
        {
            _ports = properties.GetValue<IList<IDigitalPort>>(SerializerKeys.Ports);

            foreach (IHalChannel channel in this)
            {
                ((IHalInputOutputChannel)channel).DirectionChanged += OnChannelDirectionChanged;
                channel.IsActiveChanged += OnChannelIsActiveChanged;
            }
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> dic = base.GetSerializableProperties();
            // The same key is read back by the deserialization constructor.
            dic.Add(SerializerKeys.Ports, _ports);

            return dic;
        }

        public override ULDevice Device
        {
            get { return base.Device; }
            // Only a real change to a non-null device triggers a recompute, because the limits
            // come from that device's capabilities. Setting null leaves the last limits in place.
            protected set
            {
                if (Device != value)
                {
                    base.Device = value;
                    if (value != null)
                    {
                        UpdateScanInfo();
                    }
                }
            }
        }

        #region Event Handlers

        private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
        {
            UpdateScanInfo();
        }

        private void OnChannelDirectionChanged(object sender, EventArgs e)
        {
            UpdateScanInfo();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets all the channels in a list of ports
        /// </summary>
        private static IList<IHalChannel> GetAllChannels(IList<IDigitalPort> ports)
        {
            // Order follows the ports, then each port's channels, so the channels of one port stay
            // contiguous in the group.
            var channels = new List<IHalChannel>();
            foreach (IDigitalPort port in ports)
            {
                foreach (IDigitalChannel channel in port)
                {
                    channels.Add(channel);
                }
            }

            return channels;
        }

        #endregion

        public IList<IDigitalPort> Ports
        {
            get { return _ports; }
        }

        /// <summary>
        /// Updates the scan info (e.g. min/max scan rates)
        /// </summary>
        private void UpdateScanInfo()
        {
            UpdateInputScanRateLimits();
            UpdateOutputScanInfo();
        }

        /// <summary>
        /// Updates the input scan rate limits according the number of ports active.
        /// </summary>
        private void UpdateInputScanRateLimits()
        {
            if (Device != null)
            {
                DiCapsSubsystem diCaps = Device.Caps.Di;
                int numPortsActive = GetActivePortCount();

                double max = diCaps.MaxHardwarePacedScanRate;
                // Software pacing is shared among active ports: a software maximum of 100 with 3
                // active ports gives (int)100 / 3 = 33. With no active port the divisor is clamped
                // to 1, and the result never falls below 1.
                int maxSoftwarePaced = Math.Max(1, (int)diCaps.MaxSoftwarePacedScanRate / Math.Max(1, numPortsActive));
                // With a pacer, the overall maximum is the larger of the hardware rate and the
                // per-port software rate; without a pacer, only the software rate applies.
                double maxHardwarePaced = diCaps.IsPacerSupported ? Math.Max(max, maxSoftwarePaced) : maxSoftwarePaced;

                // Arguments form three min/max pairs: an overall range, the software-paced range,
                // and the device's hardware-paced range unchanged.
                SetInputScanRateLimits(diCaps.MinSoftwarePacedScanRate, 
                                       maxHardwarePaced, 
                                       diCaps.MinSoftwarePacedScanRate, maxSoftwarePaced,
                                       diCaps.MinHardwarePacedScanRate, max);
            }
        }

        private void UpdateOutputScanInfo()
        {
            // Ports is null while _ports is unassigned, so this check skips the work until the
            // ports are known.
            if (Device != null && Ports != null)
            {
                DeviceCaps caps = Device.Caps;
                // The count is rebuilt from zero on every call rather than adjusted.
                _bufferEntryCount = 0;

                _activeOutputPorts = Ports
                    .Where(port => port.Any(
                        channel => channel.IsActive && channel.Direction == IODirection.Output))
                    .ToArray();

                int digItemsDefined = _activeOutputPorts.Count();
                for (int p = 0; p < digItemsDefined; p++)
                {
                    IDigitalPort port = _activeOutputPorts[p];
                    // Example: a port with 8 active outputs and no active inputs adds 1, and a
                    // port with 2 active outputs and 1 active input adds 2, for a total of 3.
                    if (UsePortIO(port))
                    {
                        _bufferEntryCount++; //port as a whole
                    }
                    else
                    {
                        _bufferEntryCount +=
                            port.Count(channel => channel.IsActive && channel.Direction == IODirection.Output);
                    }
                }

                // Hardware pacing needs a DO pacer and every active output port driven as a whole;
                // a single mixed port forces software pacing.
                bool hardwarePacedPossible = caps.Do.IsPacerSupported;
                if (hardwarePacedPossible)
                {
                    if (_activeOutputPorts.Any(value => !UsePortIO(value)))
                    {
                        hardwarePacedPossible = false;
                    }
                }
                // Set before the limits below, so a HardwarePacedOutputScanPossibleChanged
                // listener runs while the output limits still hold their previous values.
                HardwarePacedOutputScanPossible = hardwarePacedPossible;
                // Under software pacing the rate is split across buffer entries: a software
                // maximum of 300 with 3 entries gives 100.
                double maxScanRate = hardwarePacedPossible
                                        ? caps.Do.MaxHardwarePacedScanRate
                                        : caps.Do.MaxSoftwarePacedScanRate / _bufferEntryCount;

                if (!SuppressMaxOutputRateSettings)
                {
                    // Every channel in the group, whatever its direction, receives the same
                    // maximum.
                    foreach (IHalOutputChannel channel in this)
                    {
                        channel.MaxOutputScanRate = maxScanRate;
                    }
                }

                SetOutputScanRateLimits(caps.Do.MinSoftwarePacedScanRate,
                                        maxScanRate);
            }
        }

        /// <summary>
        /// Gets or sets whether the group should suppress updates to the max output rate setting on channels.
        /// </summary>
        internal bool SuppressMaxOutputRateSettings
        {
            get { return _suppressMaxOutputRateSettings; }
            set
            {
                if (_suppressMaxOutputRateSettings != value)
                {
                    _suppressMaxOutputRateSettings = value;
                    // Only switching suppression off triggers a recompute, so channels pick up the
                    // current maximum they missed while suppressed. Switching it on changes
                    // nothing immediately.
                    if (!value)
                    {
                        UpdateOutputScanInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of individual digital channels impacted by an output scan when initialized using software pacing.
        ///
        /// Divide the Max scan rate by the BufferEntryCount to get the appropriate RateAsDouble to pass to 
        /// IDigitalIO.OutputScan).
        /// </summary>
        public int BufferEntryCount
        {
            get
            {
                return _bufferEntryCount;
            }
        }

        public bool HardwarePacedOutputScanPossible
        {
            get { return _hardwarePacedOutputScanPossible; }
            private set
            {
                // The event fires only on an actual change, not on every recompute.
                if (_hardwarePacedOutputScanPossible != value)
                {
                    _hardwarePacedOutputScanPossible = value;
                    HardwarePacedOutputScanPossibleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns array of ports with at least one active Out channel (the only ports impacted by output scan)
        /// </summary>
        public IList<IDigitalPort> ActiveOutputPorts
        {
            get
            {
                return _activeOutputPorts;
            }
        }

        /// <summary>
        /// Returns true if the user has selected the specified port for IO as a byte rather than discrete bits
        /// </summary>
        public bool UsePortIO(IDigitalPort port)
        {
            // Inactive channels are ignored. A port qualifies when all its active channels are
            // outputs, even if some inactive channels are set as inputs, and a port with no active
            // output channel never qualifies.
            bool hasOutChannels = port.Any(channel => channel.IsActive && channel.Direction == IODirection.Output);
            bool hasInChannels = port.Any(channel => channel.IsActive && channel.Direction == IODirection.Input);
            return hasOutChannels && !hasInChannels;
        }

        private int GetActivePortCount()
        {
            int numPortsActive = 0;
            // A null port list counts as zero, which UpdateInputScanRateLimits turns into a
            // divisor of 1.
            if (_ports != null)
            {
                foreach (IDigitalPort port in _ports)
                {
                    // Uses the port's own IsActive flag rather than the flags of its channels.
                    if (port.IsActive)
                    {
                        numPortsActive++;
                    }
                }
            }
            return numPortsActive;
        }

        public override void UpdateHardwareSettings()
        {
            // Ports are updated before the base group; the loop's cast requires each port to be a
            // ULDigitalPort.
            foreach (ULDigitalPort port in _ports)
            {
                port.UpdateHardwareSettings();
            }
            base.UpdateHardwareSettings();
        }

        #region Serializer

        private static class SerializerKeys
        {
            public const string Ports = "Ports";
        }

        #endregion
    }
}
