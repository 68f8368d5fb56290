/*
 * Presents a device's AI, counter-input and digital sub-groups as one composite input channel
 * group. The constructor flattens the sub-groups' channels into the base group and keeps the
 * sub-group references. The time-window and actual-scan-rate setters copy each new value down to
 * every sub-group that is present. Assigning Device builds a CompositeInputScanRateCalculator over
 * this group and the device caps, copies its six limits into the group, and copies them again
 * whenever the calculator raises LimitsChanged. The pacer type and the sub-group references are
 * serialized so the deserializing constructor can restore them.
 */
namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    #region Using

    using System;
    using System.Collections.Generic;

    using MelvaVik;

    using RentaZa.DAQami.Hal.Channels;
    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.Channels;
    using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;
    using RentaZa.DAQami.Hal.UL.Enums;

    #endregion //Using

    /// <summary>
    /// Composite subsystem channel group.
    /// </summary>
    public class CompositeInChannelGroup : ULChannelGroup
    {
        #region Fields
        /// <summary>
        /// Rebuilt on every Device assignment. Its LimitsChanged handler is moved from the old
        /// instance to the new one, so this group only takes limits from the current calculator.
        /// </summary>
        private CompositeInputScanRateCalculator _scanRateCalculator;
        /// <summary>
        /// Any of the three sub-groups may be null. Members that dereference them check for null
        /// first, and GetChannels skips a null one.
        /// </summary>
        private ULAiChannelGroup _aiChannelGroup;
        private ULDigitalChannelGroup _digitalChannelGroup;
        private ULCiChannelGroup _ciChannelGroup;

        /// <summary>
        /// Keys shared by GetSerializableProperties and the deserializing constructor. Renaming one
        /// means data written under the old key is no longer read back.
        /// </summary>
        private static class SerializerKeys
        {
            #region String Fields
            public const string PacerType = "PacerType";
            public const string AiChannelGroup = "AiChannelGroup";
            public const string CiChannelGroup = "CiChannelGroup";
            public const string DigitalChannelGroup = "DigitalChannelGroup";
            public const string HardwarePacedSubsystem = "HardwarePacedSubsystem";
            #endregion // String Fields
        }
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeInChannelGroup"/> class.
        /// </summary>
        /// <param name="aiChannelGroup">The AI channel group.</param>
        /// <param name="digitalChannelGroup">The digital channel group.</param>
        /// <param name="ciChannelGroup">The CI channel group.</param>
        /// <param name="device">The device.</param>
        public CompositeInChannelGroup(ULAiChannelGroup aiChannelGroup, ULDigitalChannelGroup digitalChannelGroup, ULCiChannelGroup ciChannelGroup, ULDevice device)
            : base(ChannelGroupType.CompositeIn, GetChannels(aiChannelGroup, ciChannelGroup, digitalChannelGroup), device)
        {
            // The ULChannelGroup constructor has already assigned Device at this point. The
            // calculator was therefore built before these fields were set, and its first limits
            // were computed with no sub-groups visible. Later channel IsActiveChanged events
            // recompute the limits with the fields in place.
            this._aiChannelGroup = aiChannelGroup;
            if (this._aiChannelGroup != null)
            {
                // Only the AI sub-group's list changes are observed. When that list changes, the
                // composite's channel list is rebuilt from all three sub-groups.
                this._aiChannelGroup.ChannelsListChanged += OnAiChannelGroupChannelsListChanged;
            }

            this._digitalChannelGroup = digitalChannelGroup;
            this._ciChannelGroup = ciChannelGroup;

            // A new group starts with the composite pacer and a requested rate of 1000. The
            // deserializing constructor reads the pacer type from the stored properties instead
            // and does not set the requested rate here.
            this.PacerType = InputPacerType.Composite;
            this.RequestedInputScanRate = 1000.0;
        }

        private void OnAiChannelGroupChannelsListChanged(object sender, EventArgs e)
        {
            // Builds a fresh list in AI, CI, digital order and passes it to ResetChannelsInternal,
            // so the composite view follows the AI group's current channels.
            this.ResetChannelsInternal(GetChannels(this._aiChannelGroup, this._ciChannelGroup, this._digitalChannelGroup));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeInChannelGroup"/>
        /// class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public CompositeInChannelGroup(DeserializationResult properties)
            : base(properties)
        {
            // Device is not assigned on this path. ParentNodeDeserializationComplete in
            // ULChannelGroup sets it once the parent ULDevice has been read, and that assignment
            // creates the scan-rate calculator.
            this.PacerType = properties.GetValue<InputPacerType>(SerializerKeys.PacerType);

            this._aiChannelGroup = properties.GetValue<ULAiChannelGroup>(SerializerKeys.AiChannelGroup);
            if (this._aiChannelGroup != null)
            {
                // The restored AI sub-group gets the same list-change subscription as in the other
                // constructor, so both creation paths keep the composite list in step.
                this._aiChannelGroup.ChannelsListChanged += OnAiChannelGroupChannelsListChanged;
            }
            this._ciChannelGroup = properties.GetValue<ULCiChannelGroup>(SerializerKeys.CiChannelGroup);
            this._digitalChannelGroup = properties.GetValue<ULDigitalChannelGroup>(SerializerKeys.DigitalChannelGroup);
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
            // Adds the four keys the deserializing constructor reads back. A null sub-group is
            // added with a null value.
            var properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.PacerType, this.PacerType);
            properties.Add(SerializerKeys.AiChannelGroup, this.AiChannelGroup);
            properties.Add(SerializerKeys.CiChannelGroup, this.CiChannelGroup);
            properties.Add(SerializerKeys.DigitalChannelGroup, this.DigitalChannelGroup);
            return properties;
        }
        #endregion

        #region Properties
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
                // The equality check stops a repeated assignment of the same time from being
                // pushed to the sub-groups again. When the value differs, the base is updated
                // first and then each present sub-group receives the same value.
                if (this.InputEndTime != value)
                {
                    base.InputEndTime = value;
                    if (this.AiChannelGroup != null)
                    {
                        this.AiChannelGroup.InputEndTime = value;
                    }
                    if (this.DigitalChannelGroup != null)
                    {
                        this.DigitalChannelGroup.InputEndTime = value;
                    }
                    if (this.CiChannelGroup != null)
                    {
                        this.CiChannelGroup.InputEndTime = value;
                    }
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
                    if (this.AiChannelGroup != null)
                    {
                        this.AiChannelGroup.InputStartTime = value;
                    }
                    if (this.DigitalChannelGroup != null)
                    {
                        this.DigitalChannelGroup.InputStartTime = value;
                    }
                    if (this.CiChannelGroup != null)
                    {
                        this.CiChannelGroup.InputStartTime = value;
                    }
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
                    if (this.AiChannelGroup != null)
                    {
                        this.AiChannelGroup.OutputEndTime = value;
                    }
                    if (this.DigitalChannelGroup != null)
                    {
                        this.DigitalChannelGroup.OutputEndTime = value;
                    }
                    if (this.CiChannelGroup != null)
                    {
                        this.CiChannelGroup.OutputEndTime = value;
                    }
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
                    if (this.AiChannelGroup != null)
                    {
                        this.AiChannelGroup.OutputStartTime = value;
                    }
                    if (this.DigitalChannelGroup != null)
                    {
                        this.DigitalChannelGroup.OutputStartTime = value;
                    }
                    if (this.CiChannelGroup != null)
                    {
                        this.CiChannelGroup.OutputStartTime = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the actual input scan rate.
        /// </summary>
        /// <value>
        /// The actual input scan rate.
        /// </value>
        public override double? ActualInputScanRate
        {
            get { return base.ActualInputScanRate; }
            set
            {
                // The values are compared as nullable doubles: null to null counts as unchanged,
                // and null to a number counts as a change. A change is stored in the base and
                // copied to each present sub-group, so all of them report the same actual rate.
                if (base.ActualInputScanRate != value)
                {
                    base.ActualInputScanRate = value;

                    if (this.AiChannelGroup != null)
                    {
                        this.AiChannelGroup.ActualInputScanRate = value;
                    }
                    if (this.DigitalChannelGroup != null)
                    {
                        this.DigitalChannelGroup.ActualInputScanRate = value;
                    }
                    if (this.CiChannelGroup != null)
                    {
                        this.CiChannelGroup.ActualInputScanRate = value;
                    }

                }
            }
        }

        /// <summary>
        /// The order is AI, then CI, then digital. Null groups are skipped, so if all three are
        /// null the result is an empty list.
        /// </summary>
        private static IEnumerable<IHalChannel> GetChannels(ULAiChannelGroup aiChannelGroup, ULCiChannelGroup ciChannelGroup, ULDigitalChannelGroup digitalChannelGroup)
        {
            var channels = new List<IHalChannel>();

            if (aiChannelGroup != null) channels.AddRange(aiChannelGroup);
            if (ciChannelGroup != null) channels.AddRange(ciChannelGroup);
            if (digitalChannelGroup != null) channels.AddRange(digitalChannelGroup);

            return channels;
        }

        /// <summary>
        /// Gets or sets the type of the pacer.
        /// </summary>
        /// <value>
        /// The type of the pacer.
        /// </value>
        public InputPacerType PacerType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the AI channel group.
        /// </summary>
        /// <value>
        /// The AI channel group.
        /// </value>
        public ULAiChannelGroup AiChannelGroup 
        { 
            get
            {
                return this._aiChannelGroup;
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
        /// Gets the CI channel group.
        /// </summary>
        /// <value>
        /// The CI channel group.
        /// </value>
        public ULCiChannelGroup CiChannelGroup 
        { 
            get
            {
                return this._ciChannelGroup;
            }
        }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public override ULDevice Device
        {
            get
            {
                return base.Device;
            }
            protected set
            {
                // Runs on every assignment, including the one made by the ULChannelGroup
                // constructor and the one in ParentNodeDeserializationComplete. The handler is
                // detached from the previous calculator before it is replaced. The new limits are
                // copied into the group before the handler is attached, so the group holds current
                // limits straight away.
                base.Device = value;

                if (this._scanRateCalculator != null)
                {
                    this._scanRateCalculator.LimitsChanged -= OnScanRateCalculatorLimitsChanged;
                }

                // CreateScanRateCalculator reads value.Caps, so the device assigned here must not
                // be null.
                this._scanRateCalculator = this.CreateScanRateCalculator(value);
                if (this._scanRateCalculator != null)
                {
                    this.SetInputScanRateLimits(
                        this._scanRateCalculator.MinScanRate,
                        this._scanRateCalculator.MaxScanRate,
                        this._scanRateCalculator.MinSWPacedScanRate,
                        this._scanRateCalculator.MaxSWPacedScanRate,
                        this._scanRateCalculator.MinHWPacedScanRate,
                        this._scanRateCalculator.MaxHWPacedScanRate);
                    this._scanRateCalculator.LimitsChanged += OnScanRateCalculatorLimitsChanged;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is AI single point emulated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [emulated AI single point]; otherwise, <c>false</c>.
        /// </value>
        public bool EmulatedAiSinglePoint
        {
            get
            {
                // Reads the current Device's caps, so Device must already be assigned.
                return this.Device.Caps.Compi.EmulatedAiSinglePoint;
            }
        }

        private void OnScanRateCalculatorLimitsChanged(object sender, EventArgs e)
        {
            // Copies all six limits from the calculator each time it raises LimitsChanged, keeping
            // the group's limits equal to the calculator's.
            this.SetInputScanRateLimits(
                        this._scanRateCalculator.MinScanRate,
                        this._scanRateCalculator.MaxScanRate,
                        this._scanRateCalculator.MinSWPacedScanRate,
                        this._scanRateCalculator.MaxSWPacedScanRate,
                        this._scanRateCalculator.MinHWPacedScanRate,
                        this._scanRateCalculator.MaxHWPacedScanRate);

        }

        private CompositeInputScanRateCalculator CreateScanRateCalculator(ULDevice device)
        {
            // Passes this group so the calculator can read the sub-groups and subscribe to the
            // composite's channels.
            return new CompositeInputScanRateCalculator(this, device.Caps);
        }
        #endregion //Properties

    }
}
