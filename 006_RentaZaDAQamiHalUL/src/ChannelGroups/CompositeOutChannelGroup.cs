/*
 * Combines an analog-output sub-group and a digital sub-group into one composite output channel
 * group and keeps its output scan-rate limits in step with channel state. Both constructors
 * subscribe to IsActiveChanged on every channel, and to DirectionChanged on channels that can
 * switch direction. Each of these events reruns UpdateScanRateLimits, which decides whether the
 * sub-groups' own max-output-rate settings give way to the composite hardware-paced rate. The
 * time-window setters pass each changed value down to both sub-groups.
 */
namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    #region Using

    using System.Collections.Generic;

    using MelvaVik;

    using RentaZa.DAQami.Hal.Channels;
    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.Channels;
    using System;
    using System.Linq;

    #endregion //Using

    /// <summary>
    /// A composite output channel group
    /// </summary>
    public class CompositeOutChannelGroup : ULChannelGroup
    {
        #region Fields

        /// <summary>
        /// Kept alongside the flattened channel list so UpdateScanRateLimits can check active
        /// channels per kind and set each sub-group's suppression flag.
        /// </summary>
        private ULAoChannelGroup _aoChannelGroup;
        private ULDigitalChannelGroup _digitalChannelGroup;

        /// <summary>
        /// Keys shared by GetSerializableProperties and the deserializing constructor.
        /// </summary>
        private static class SerializerKeys
        {
            #region String Fields
            public const string AoChannelGroup = "AoChannelGroup";
            public const string DigitalChannelGroup = "DigitalChannelGroup";
            #endregion
        }
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeOutChannelGroup"/> class.
        /// </summary>
        /// <param name="aoChannelGroup">The ao channel group.</param>
        /// <param name="digitalChannelGroup">The digital channel group.</param>
        /// <param name="device">The device.</param>
        public CompositeOutChannelGroup(ULAoChannelGroup aoChannelGroup, ULDigitalChannelGroup digitalChannelGroup, ULDevice device)
            : base(ChannelGroupType.CompositeOut, GetChannels(aoChannelGroup, digitalChannelGroup), device)
        {
            this._aoChannelGroup = aoChannelGroup;
            this._digitalChannelGroup = digitalChannelGroup;

            // The base list holds AO channels first, then digital ones. Only channels implementing
            // IHalInputOutputChannel can change direction, so only those get the DirectionChanged
            // handler.
            foreach (var channel in this)
            {
                channel.IsActiveChanged += OnChannelIsActiveChanged;
                if (channel is IHalInputOutputChannel)
                {
                    ((IHalInputOutputChannel)channel).DirectionChanged += OnChannelDirectionChanged;
                }
            }

            // Applies the suppression rule to the initial channel states once both sub-group
            // fields are set.
            this.UpdateScanRateLimits();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeOutChannelGroup"/>
        /// class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public CompositeOutChannelGroup(DeserializationResult properties)
            : base(properties)
        {
            // Both sub-groups are restored before the loop and the UpdateScanRateLimits call
            // below, which read them.
            this._aoChannelGroup = properties.GetValue<ULAoChannelGroup>(SerializerKeys.AoChannelGroup);
            this._digitalChannelGroup = properties.GetValue<ULDigitalChannelGroup>(SerializerKeys.DigitalChannelGroup);

            foreach (var channel in this)
            {
                channel.IsActiveChanged += OnChannelIsActiveChanged;
                if (channel is IHalInputOutputChannel)
                {
                    ((IHalInputOutputChannel)channel).DirectionChanged += OnChannelDirectionChanged;
                }
            }

            // ULChannelGroup's deserializing constructor does not assign Device, so this call
            // returns without changes. The limits are next evaluated when a channel's active state
            // or direction changes.
            this.UpdateScanRateLimits();
        }
        #endregion //Constructors

        #region IGalsarenSerializable Implementation
        /// <summary>
        /// Returns a dictionary of properties that are to be serialized.
        /// </summary>
        /// <returns>
        /// Returns a dictionary of properties that are to be serialized.
        /// </returns>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            var properties = base.GetSerializableProperties();
            // Stores both sub-group references under the keys the deserializing constructor reads.
            properties.Add(SerializerKeys.AoChannelGroup, this.AoChannelGroup);
            properties.Add(SerializerKeys.DigitalChannelGroup, this.DigitalChannelGroup);
            return properties;
        }
        #endregion

        #region Events
        /// <summary>
        /// Direction changes matter because the rule depends on whether the active digital channels
        /// are inputs or outputs.
        /// </summary>
        private void OnChannelDirectionChanged(object sender, EventArgs e)
        {
            this.UpdateScanRateLimits();
        }

        private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
        {
            this.UpdateScanRateLimits();
        }

        /// <summary>
        /// The composite hardware-paced rate is applied only when at least one AO channel is
        /// active, at least one active digital channel is an output, and no active digital channel
        /// is an input. Example: one active AO channel plus one active digital output gives
        /// suppression, and activating a digital input clears it. In every early-return case the
        /// flags are cleared and SetOutputScanRateLimits is not called, so the previously set
        /// output limits stay as they were.
        /// </summary>
        private void UpdateScanRateLimits()
        {
            // With no device there are no caps to read, so nothing changes.
            var device = this.Device;
            if (device != null)
            {

                int aoActiveChannelCount = this.AoChannelGroup.Count(channel => channel.IsActive);
                if (aoActiveChannelCount < 1)
                {
                    this.AoChannelGroup.SuppressMaxOutputRateSettings = false;
                    this.DigitalChannelGroup.SuppressMaxOutputRateSettings = false;
                    return;
                }

                bool hasDigOutChannels = this.DigitalChannelGroup.Any(
                    channel => (channel.IsActive && ((IHalInputOutputChannel)channel).Direction == IODirection.Output));

                if (!hasDigOutChannels)
                {
                    this.AoChannelGroup.SuppressMaxOutputRateSettings = false;
                    this.DigitalChannelGroup.SuppressMaxOutputRateSettings = false;
                    return;
                }

                bool hasDigInChannels = this.DigitalChannelGroup.Any(
                    channel => (channel.IsActive && ((IHalInputOutputChannel)channel).Direction == IODirection.Input));

                if (hasDigInChannels)
                {
                    this.AoChannelGroup.SuppressMaxOutputRateSettings = false;
                    this.DigitalChannelGroup.SuppressMaxOutputRateSettings = false;
                    return;
                }

                // Suppression is set on both sub-groups before each channel's MaxOutputScanRate is
                // overwritten with the composite hardware-paced maximum.
                this.AoChannelGroup.SuppressMaxOutputRateSettings = true;
                this.DigitalChannelGroup.SuppressMaxOutputRateSettings = true;

                double maxScanRate = device.Caps.Compo.MaxHardwarePacedScanRate;

                // The typed foreach casts each channel to IHalOutputChannel, so every channel in
                // the group, including inactive ones, gets the same maximum.
                foreach (IHalOutputChannel channel in this)
                {
                    channel.MaxOutputScanRate = maxScanRate;
                }

                // The group's output range becomes the composite software-paced minimum up to the
                // composite hardware-paced maximum.
                this.SetOutputScanRateLimits(device.Caps.Compo.MinSoftwarePacedScanRate, maxScanRate);
            }
        }
        #endregion //Events

        #region Protected Methods
        /// <summary>
        /// Adds AO channels first, then digital ones; a null sub-group is skipped.
        /// </summary>
        private static IEnumerable<IHalChannel> GetChannels(ULAoChannelGroup aoChannelGroup, ULDigitalChannelGroup digitalChannelGroup)
        {
            var channels = new List<IHalChannel>();

            if (aoChannelGroup != null) channels.AddRange(aoChannelGroup);
            if (digitalChannelGroup != null) channels.AddRange(digitalChannelGroup);

            return channels;
        }
        #endregion //Protected Methods

        #region Properties
        /// <summary>
        /// Gets the AO channel group.
        /// </summary>
        /// <value>
        /// The AO channel group.
        /// </value>
        public ULAoChannelGroup AoChannelGroup
        {
            get
            {
                return this._aoChannelGroup;
            }
        }

        /// <summary>
        /// Gets the digital channel group.
        /// </summary>
        /// <value>
        /// The digital channel group.
        /// </value>
        public ULDigitalChannelGroup DigitalChannelGroup
        {
            get
            {
                return this._digitalChannelGroup;
            }
        }

        /// <summary>
        /// Gets the input end time.
        /// </summary>
        /// <value>
        /// The input end time.
        /// </value>
        public override DateTime InputEndTime
        {
            get { return base.InputEndTime; }
            set
            {
                // Uses change-only propagation: an unchanged value is ignored. Otherwise the base
                // is set first and both sub-groups receive the same value.
                if (this.InputEndTime != value)
                {
                    base.InputEndTime = value;
                    this.AoChannelGroup.InputEndTime = value;
                    this.DigitalChannelGroup.InputEndTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the input start time.
        /// </summary>
        /// <value>
        /// The input start time.
        /// </value>
        public override DateTime InputStartTime
        {
            get { return base.InputStartTime; }
            set
            {
                // Uses the same change-only propagation as InputEndTime.
                if (this.InputStartTime != value)
                {
                    base.InputStartTime = value;
                    this.AoChannelGroup.InputStartTime = value;
                    this.DigitalChannelGroup.InputStartTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the output end time.
        /// </summary>
        /// <value>
        /// The output end time.
        /// </value>
        public override DateTime OutputEndTime
        {
            get { return base.OutputEndTime; }
            set
            {
                // Uses the same change-only propagation as InputEndTime.
                if (this.OutputEndTime != value)
                {
                    base.OutputEndTime = value;
                    this.AoChannelGroup.OutputEndTime = value;
                    this.DigitalChannelGroup.OutputEndTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the output start time.
        /// </summary>
        /// <value>
        /// The output start time.
        /// </value>
        public override DateTime OutputStartTime
        {
            get { return base.OutputStartTime; }
            set
            {
                // Uses the same change-only propagation as InputEndTime.
                if (this.OutputStartTime != value)
                {
                    base.OutputStartTime = value;
                    this.AoChannelGroup.OutputStartTime = value;
                    this.DigitalChannelGroup.OutputStartTime = value;
                }
            }
        }

        #endregion //Properties
    }
}
