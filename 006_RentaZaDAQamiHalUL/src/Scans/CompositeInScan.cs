/*
 * Builds and runs multifunction input scans that mix analog, counter and digital input channels on
 * one device. The constructor gathers the active channels from the three optional subgroups and
 * passes them to the base InputScan. AddChannelsToController walks the same subgroups in the same
 * order. It turns each channel into a controller ChannelInfo through CreateMccDaqChannelInfo,
 * checks for errors after each add and ends with ProcessChannels. Data is read either as blocks
 * with one row per channel (GetNextScanBlock) or as one reading per channel (GetSingleIO). An
 * external digital start trigger can be mapped onto the controller's composite trigger settings.
 */
namespace RentaZa.DAQami.Hal.UL.Scans
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RentaZa.DAQami.Hal.Channels;
    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.ChannelGroups;
    using RentaZa.DAQami.Hal.UL.Channels;
    using RentaZa.DAQami.Hal.UL.Exceptions;
    using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
    using RentaZa.DAQami.Hal.Triggers;
    using ULx;

    #region Class CompositeInScan
    /// <summary>
    /// A class that’s specific to multifunction input scans.
    /// </summary>
    internal class CompositeInScan : InputScan
    {
        #region Fields
        /// <summary>
        /// Shared timeout value. It is written as MeasurementTime for frequency, period, pulse and
        /// timing counters, and GetSingleIO passes it multiplied by 1000 (5 gives 5000) to
        /// SingleIO.
        /// </summary>
        const int DEFAULT_MEASUREMENT_TIMEOUT = 5;
        #endregion

        #region CompositeInScan
        /// <summary>
        /// The active channel list is computed by a static helper so it can be handed to the base
        /// constructor before any instance state exists.
        /// </summary>
        public CompositeInScan(CompositeInChannelGroup channelGroup,
                               TimedOperationManager softwareTimer,
                               ScanManager scanManager)
            : base(channelGroup, softwareTimer, GetActiveChannels(channelGroup), scanManager, false)
        {
        }

        /// <summary>
        /// Collects channels in the fixed order analog, counter, digital, which is the same order
        /// AddChannelsToController adds them to the controller. A null subgroup is skipped, so a
        /// group with all three null yields an empty list.
        /// </summary>
        static IEnumerable<IHalChannel> GetActiveChannels(CompositeInChannelGroup channelGroup)
        {
            List<IHalChannel> activeChannels = new List<IHalChannel>();

            if (channelGroup.AiChannelGroup != null)
            {
                activeChannels.AddRange(from channel in channelGroup.AiChannelGroup
                                        where channel.IsActive == true
                                        select channel);
            }

            if (channelGroup.CiChannelGroup != null)
            {
                activeChannels.AddRange(from channel in channelGroup.CiChannelGroup
                                        where channel.IsActive == true
                                        select channel);
            }

            if (channelGroup.DigitalChannelGroup != null)
            {
                // A digital port counts only if it is active and at least one of its bits is
                // configured as input. An active port whose bits are all outputs is left out here
                // and is also never added to the controller.
                activeChannels.AddRange(from port in channelGroup.DigitalChannelGroup.Ports
                                        where port.IsActive == true &&
                                        port.Any(channel => channel.Direction == IODirection.Input)
                                        select port as IHalChannel);
            }

            return activeChannels;
        }
        #endregion

        #region Overrides

        protected override double GetMinHWRate()
        {
            // The minimum comes from the composite input capabilities rather than the analog ones,
            // because this scan can contain several channel kinds at once.
            return Device.Caps.Compi.MinHardwarePacedScanRate;
        }

        CompositeInChannelGroup CompositeInChannelGroup
        {
            // Typed view of the base ChannelGroup, which the constructor always fills with a
            // CompositeInChannelGroup.
            get { return (CompositeInChannelGroup)ChannelGroup; }
        }

        protected override bool RequiresContiguousChannels
        {
            // Channels from different subsystems are mixed in one scan, so no contiguous channel
            // range is required.
            get { return false; }
        }

        /// <summary>
        /// Each channel number travels in its own ChannelInfo.Channel field instead, as set in
        /// CreateMccDaqChannelInfo.
        /// </summary>
        protected override int GetHighChan(HalChannelGroup channelGroup)
        {
            //Return 0 as required for composite scans
            return 0;
        }

        protected override int GetLowChan(HalChannelGroup channelGroup)
        {
            //Return 0 as required for composite scans
            return 0;
        }

        protected override bool SupportsPrebufferring
        {
            // Only ActiveChannels is checked, so an inactive counter in the group does not turn
            // prebuffering off.
            get
            {
                //Counter types do not support prebufferring, so for a Composite Scan to support prebufferring, there must not be any counters active
                if (ActiveChannels.Any(channel => channel is ULCiChannel))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Adds each active channel as its own ChannelInfo. Errors are checked right after every
        /// AddChannel, so a failure is raised at the channel that caused it rather than after the
        /// whole list is built.
        /// </summary>
        protected override void AddChannelsToController(ULx.GalsarenDaqController controller, bool isSoftwarePaced)
        {
            //Add ANALOG INPUT Channels in the group
            if (CompositeInChannelGroup.AiChannelGroup != null)
            {
                foreach (ULInputChannel channel in CompositeInChannelGroup.AiChannelGroup)
                {
                    if (channel.IsActive)
                    {
                        controller.AddChannel(CreateMccDaqChannelInfo(channel, controller));
                        Scan.CheckError(controller, false);
                    }
                }
            }

            //Add COUNTER INPUT Channels in the group
            if (CompositeInChannelGroup.CiChannelGroup != null)
            {
                foreach (ULInputChannel channel in CompositeInChannelGroup.CiChannelGroup)
                {
                    if (channel.IsActive == true)
                    {
                        // The ChannelInfo is kept in a local so its range-limit fields can be set
                        // after it has been added.
                        ULx.GalsarenDaq.ChannelInfo chanInfo = CreateMccDaqChannelInfo(channel, controller);
                        controller.AddChannel(chanInfo);
                        Scan.CheckError(controller, false);

                        //Set up range-limited options per channel
                        if (chanInfo.ExtendedCiInfo.RangeLimitOn)
                        {
                            ULEventCounterMeasurementSettings eventSettings = ((ULCiChannel)channel).EventCounterMeasurementSettings;

                            chanInfo.ExtendedCiInfo.MaxLimitReg = eventSettings.RangeMaximum;
                            chanInfo.ExtendedCiInfo.MinLimitReg = eventSettings.RangeMinimum;
                        }

                        Scan.CheckError(controller, false);
                    }
                }
            }

            //Add DIGITAL INPUT Channels in the group
            if (CompositeInChannelGroup.DigitalChannelGroup != null)
            {
                foreach (IDigitalPort port in CompositeInChannelGroup.DigitalChannelGroup.Ports)
                {
                    if (port.IsActive)
                    {
                        //Composite does not support port-based scanning. Only add Input channels
                        if (port.Any(channel => channel.Direction == IODirection.Input))
                        {
                            controller.AddChannel(CreateMccDaqChannelInfo((ULDigitalPort)port, controller));
                            Scan.CheckError(controller, false);
                        }
                    }
                }
            }

            //Total up the number of input channels. There must be at least one
            controller.ProcessChannels();

            Scan.CheckError(controller, false);
        }

        /// <summary>
        /// Builds the controller description in two passes. The first switch fills identity fields
        /// shared by each measurement family. The second replaces the provisional COMPOSITE
        /// resource type with a specific one and fills the type-specific extended info. For a
        /// digital port, for example, Name, Channel and Mask come from InputChannelInfo, Scale is 1
        /// and Type becomes SINGLE_BIT_DIO.
        /// </summary>
        private ULx.GalsarenDaq.ChannelInfo CreateMccDaqChannelInfo(ULInputChannel channel, ULx.GalsarenDaqController controller)
        {
            ULx.GalsarenDaq.ChannelInfo channelInfo = new ULx.GalsarenDaq.ChannelInfo();
            ULDevice device = Device;

            // Placeholder type. Every measurement type accepted by the first switch overwrites it
            // in the second switch.
            channelInfo.Type = ULx.GalsarenDaq.ResourceType.COMPOSITE;
            channelInfo.Valid = true;
            channelInfo.ControllerRef = controller;

            //Set common measurement type properties
            switch (channel.SelectedMeasurementType)
            {
                case MeasurementType.Voltage:
                case MeasurementType.Temperature:
                case MeasurementType.Counter:
                    channelInfo.Name = channel.InternalName;
                    channelInfo.Channel = channel.ChannelNumber;
                    channelInfo.DeviceID = device.BoardNum;
                    channelInfo.GroupNumber = 0;    //Effectively what determines composite scans
                    channelInfo.Mask = 0;   //Not used for analog or counter types
                    // NOSCALE is passed as its integer value because Scale is an int field.
                    channelInfo.Scale = Convert.ToInt32(TIUnits.NOSCALE);
                    break;
                case MeasurementType.Digital:
                    ULDigitalPort port = (ULDigitalPort)channel;
                    channelInfo.Name = port.InputChannelInfo.Name;
                    channelInfo.Channel = port.InputChannelInfo.Code;
                    channelInfo.DeviceID = Device.BoardNum;
                    channelInfo.GroupNumber = 0;    //Effectively what determines composite scans
                    channelInfo.Mask = (int)port.InputChannelInfo.Mask;
                    channelInfo.Scale = 1;  //Requred for digital types
                    break;
                default:
                    // An unknown measurement type throws here, before any type-specific setup
                    // runs.
                    throw new InvalidOperationException("Unknown Measurement Type");
            }

            //Set specific requirements per measurement type
            switch (channel.SelectedMeasurementType)
            {
                case MeasurementType.Temperature:
                    channelInfo.Type = ULx.GalsarenDaq.ResourceType.SINGLE_CHANNEL_TC;
                    channelInfo.ExtendedAioInfo.MeasurementType = AnalogMeasurementType.Temperature;
                    break;
                case MeasurementType.Voltage:
                    channelInfo.Type = ULx.GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI;
                    // The requested limits come from the channel's selected voltage range and are
                    // narrowed from the range's values to float.
                    IVoltageInChannel voltageInChannel = channel as IVoltageInChannel;
                    Range range = voltageInChannel.SelectedRange;
                    channelInfo.ExtendedAioInfo.RequestedLowerLimit = Convert.ToSingle(range.Min);
                    channelInfo.ExtendedAioInfo.RequestedUpperLimit = Convert.ToSingle(range.Max);

                    //cbAInScanEx does not support per-channel ranges on USB1808X devices, so use the USB3101's method of calibrating temperature 
                    //noting that during a CompositeScan, all AI channels use the same range
                    int controllerTempChannel = 0;
                    // The temperature path is taken only when both conditions hold: the device
                    // lacks per-channel scaling and the controller reports this channel number as
                    // a temperature channel. Otherwise the channel is a plain voltage measurement.
                    if (device.Caps.Ai.IndividualScaleSupport == false && controller.IsAiControllerTempChannel(channel.ChannelNumber, ref controllerTempChannel))
                        channelInfo.ExtendedAioInfo.MeasurementType = AnalogMeasurementType.Temperature;
                    else
                        channelInfo.ExtendedAioInfo.MeasurementType = AnalogMeasurementType.Voltage;
                    break;
                case MeasurementType.Counter:
                    channelInfo.Type = ULx.GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI;
                    ULCiChannel ciChannel = (ULCiChannel)channel;
                    ULCiChannelGroup ciChannelGroup = CompositeInChannelGroup.CiChannelGroup;

                    // The ULx measurement type is set for every counter subtype before the
                    // subtype-specific switch runs.
                    channelInfo.ExtendedCiInfo.MeasurementType = ULTypeConverter.ConvertToULxMeasurementType(ciChannel.SelectedCounterMeasurementSubType);

                    #region Set properties depending on measurement type
                    // This switch has no default. A subtype not listed here keeps only the
                    // MeasurementType set above.
                    switch (ciChannel.SelectedCounterMeasurementSubType)
                    {
                        #region SPECIFIC TO EVENT COUNTING
                        case CounterMeasurementSubType.Events:
                            // Count direction and initial count are set even when the counter
                            // group is not a composite-scan counter. Unlike the other subtypes,
                            // event counting does not throw in that case; it only skips the extra
                            // settings.
                            ULEventCounterMeasurementSettings eventSettings = ciChannel.EventCounterMeasurementSettings;

                            channelInfo.ExtendedCiInfo.CountDirection = ULTypeConverter.ConvertToULxCountDirection(eventSettings.CountDirection);
                            channelInfo.ExtendedCiInfo.InitialCount = (long)eventSettings.InitialCount;

                            if (ciChannelGroup != null && ciChannelGroup.IsCompositeScanCounter)//Only set these properties if this CI channel is part of a Composite Scan
                            {
                                channelInfo.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(eventSettings.StartingEdge);
                                channelInfo.ExtendedCiInfo.ClearOnRead = eventSettings.ClearOnRead;
                                channelInfo.ExtendedCiInfo.Recycle = eventSettings.Recycle;
                                channelInfo.ExtendedCiInfo.GateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<GateFunction>(eventSettings.GateFunction);
                                channelInfo.ExtendedCiInfo.InvertGate = eventSettings.GateInvert;

                                //From the channel
                                channelInfo.ExtendedCiInfo.RangeLimitOn = eventSettings.RangeLimit;
                            }
                            break;
                        #endregion
                        #region SPECIFIC TO FREQUENCY MEASUREMENT
                        // Frequency, period, pulse and timing all require a composite-scan counter
                        // group and throw InvalidOperationException without one.
                        case CounterMeasurementSubType.Frequency:
                            ULFrequencyCounterMeasurementSettings frequencySettings = ciChannel.FrequencyCounterMeasurementSettings;
                            if (ciChannelGroup != null && ciChannelGroup.IsCompositeScanCounter)    //Only set these properties if this CI channel is part of a Composite Scan
                            {
                                channelInfo.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(frequencySettings.StartingEdge);

                                // Units of None fall back to Hertz. Any other unit goes through
                                // the type converter.
                                if (frequencySettings.SelectedUnits == Hal.Enums.Units.None)
                                    channelInfo.ExtendedCiInfo.FrequencyUnits = FrequencyUnits.Hertz;
                                else
                                    channelInfo.ExtendedCiInfo.FrequencyUnits = ULTypeConverter.ConvertToULxFrequencyUnits(frequencySettings.SelectedUnits);

                                channelInfo.ExtendedCiInfo.FrequencyGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<FrequencyGateFunction>(frequencySettings.GateFunction);
                                channelInfo.ExtendedCiInfo.InvertGate = frequencySettings.GateInvert;
                                // All timed counter measurements share the same fixed measurement
                                // time constant.
                                channelInfo.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
                            }
                            else
                                throw new InvalidOperationException("Measurement type not supported by this device");
                            break;
                        #endregion
                        #region SPECIFIC TO PERIOD MEASUREMENT
                        case CounterMeasurementSubType.Period:
                            ULPeriodCounterMeasurementSettings periodSettings = ciChannel.PeriodCounterMeasurementSettings;
                            if (ciChannelGroup != null && ciChannelGroup.IsCompositeScanCounter)    //Only set these properties if this CI channel is part of a Composite Scan
                            {
                                channelInfo.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(periodSettings.StartingEdge);

                                // Units of None fall back to counter ticks. The same default is
                                // used for pulse width and timing mode below.
                                if (periodSettings.SelectedUnits == Hal.Enums.Units.None)
                                    channelInfo.ExtendedCiInfo.PeriodUnits = PeriodUnits.CounterTicks;
                                else
                                    channelInfo.ExtendedCiInfo.PeriodUnits = ULTypeConverter.ConvertToULxPeriodUnits(periodSettings.SelectedUnits);

                                channelInfo.ExtendedCiInfo.PeriodGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<PeriodGateFunction>(periodSettings.GateFunction);
                                channelInfo.ExtendedCiInfo.InvertGate = periodSettings.GateInvert;
                                channelInfo.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
                            }
                            else
                                throw new InvalidOperationException("Measurement type not supported by this device");
                            break;
                        #endregion
                        #region SPECIFIC TO PULSE WIDTH MEASUREMENT
                        case CounterMeasurementSubType.Pulse:
                            ULPulseCounterMeasurementSettings pulseCounterSettings = ciChannel.PulseCounterMeasurementSettings;
                            if (ciChannelGroup != null && ciChannelGroup.IsCompositeScanCounter)    //Only set these properties if this CI channel is part of a Composite Scan
                            {
                                channelInfo.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(pulseCounterSettings.StartingEdge);

                                if (pulseCounterSettings.SelectedUnits == Hal.Enums.Units.None)
                                    channelInfo.ExtendedCiInfo.PulseWidthUnits = PulseWidthUnits.CounterTicks;
                                else
                                    channelInfo.ExtendedCiInfo.PulseWidthUnits = ULTypeConverter.ConvertToULxPulseWidthUnits(pulseCounterSettings.SelectedUnits);

                                channelInfo.ExtendedCiInfo.PulseWidthGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<PulseWidthGateFunction>(pulseCounterSettings.GateFunction);
                                channelInfo.ExtendedCiInfo.InvertGate = pulseCounterSettings.GateInvert;
                                channelInfo.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
                            }
                            else
                                throw new InvalidOperationException("Measurement type not supported by this device");
                            break;
                        #endregion
                        #region SPECIFIC TO TIMING MODE
                        // Timing mode sets edge, units, gate inversion and measurement time, but
                        // unlike the other timed subtypes it sets no gate function.
                        case CounterMeasurementSubType.Timing:
                            ULTimingCounterMeasurementSettings timingSettings = ciChannel.TimingCounterMeasurementSettings;
                            if (ciChannelGroup != null && ciChannelGroup.IsCompositeScanCounter)    //Only set these properties if this CI channel is part of a Composite Scan
                            {
                                channelInfo.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(timingSettings.StartingEdge);

                                if (timingSettings.SelectedUnits == Hal.Enums.Units.None)
                                    channelInfo.ExtendedCiInfo.TimingModeUnits = TimingModeUnits.CounterTicks;
                                else
                                    channelInfo.ExtendedCiInfo.TimingModeUnits = ULTypeConverter.ConvertToULxTimingModeUnits(timingSettings.SelectedUnits);

                                channelInfo.ExtendedCiInfo.InvertGate = timingSettings.GateInvert;
                                channelInfo.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
                            }
                            else
                                throw new InvalidOperationException("Measurement type not supported by this device");
                            break;
                        #endregion
                    }
                    #endregion
                    break;
                // Digital ports need only the resource type here. Name, code, mask and scale were
                // set in the first switch.
                case MeasurementType.Digital:
                    channelInfo.Type = ULx.GalsarenDaq.ResourceType.SINGLE_BIT_DIO;
                    break;
                default:
                    throw new InvalidOperationException("Unknown Measurement Type");
            }

            return channelInfo;
        }

        /// <summary>
        /// The controller is constructed while holding a lock on the shared DaqDevInfoApi instance.
        /// This serializes construction with any other code that locks the same instance.
        /// </summary>
        protected override GalsarenDaqController CreateController()
        {
            GalsarenDaqController controller;
            DaqDevInfoApi daqDevInfo = DaqDevInfoApi.Instance;

            lock (daqDevInfo)
            {
                controller = new CompiDaqController(Device.BoardNum);
            }
            return controller;
        }

        /// <summary>
        /// The buffer is channels by samples, sized from the controller's ChannelInfoList. For
        /// example, 3 channels and countToGet 100 give a [3,100] array that ToJagged turns into
        /// three rows of 100. bufferOverrun starts false and is only changed by the controller
        /// call.
        /// </summary>
        protected override double[][] GetNextScanBlock(int countToGet, ULx.GalsarenDaqController controller, out bool bufferOverrun)
        {
            bufferOverrun = false;
            double[,] data = new double[controller.ChannelInfoList.Count, countToGet];
            controller.GetNextScanBlock(data, countToGet, ref bufferOverrun);
            return ToJagged(data);
        }

        protected override double[] GetSingleIO(ULx.GalsarenDaqController controller)
        {
            // One float slot per channel in the controller's list, in the order the channels were
            // added.
            float[] singleData = new float[controller.ChannelInfoList.Count];
            bool timedOut;

            controller.SingleIO(singleData, DEFAULT_MEASUREMENT_TIMEOUT * 1000, out timedOut);
            // A timeout throws before the error check, so a timed-out read is reported as
            // TimeoutException rather than a controller error.
            if (timedOut)
                throw new TimeoutException();

            Scan.CheckError(controller, true);

            // Widens each float reading to double to match the return type of the base scan.
            double[] scanData = new double[singleData.Length];
            for (int i = 0; i < singleData.Length; i++)
            {
                scanData[i] = singleData[i];
            }

            return scanData;
        }

        protected override bool SetupHardwareStartTrigger(ScanTrigger startTrigger, GalsarenDaqController controller)
        {
            ULDevice device = Device;
            // The rate check runs before the trigger type is examined. A scan below the composite
            // minimum rate throws ScanRateTooLowForTriggerException even when the trigger is not
            // digital.
            double minRate = device.Caps.Compi.MinHardwarePacedScanRate;

            if (_scanRate < minRate)
                throw new ScanRateTooLowForTriggerException(ChannelGroup, minRate, device.BoardNum);

            // Only digital triggers are handled. Any other trigger returns false and leaves the
            // controller unchanged.
            if (startTrigger.Trigger is DigitalTrigger)
            {
                DigitalTrigger digitalTrigger = (DigitalTrigger)(startTrigger.Trigger);

                controller.TriggerMode = ULx.TriggerMode.EXT_TTL_TRIG_ANY;

                CompositeTriggerStart startSettings = controller.CompositeTrigger.Start;
                startSettings.Type = CompositeStartTriggerType.EXTERNAL;

                // Edge modes map to rising or falling edge sense, and High and Low map to above-
                // or below-level sense. Any other mode throws after TriggerMode and the start type
                // have already been set.
                switch (digitalTrigger.SelectedMode)
                {
                    case DigitalTriggerMode.PositiveEdge:
                        startSettings.ExtTTLTriggerSense = ExtTTLTriggerSense.RISING_EDGE;
                        break;
                    case DigitalTriggerMode.NegativeEdge:
                        startSettings.ExtTTLTriggerSense = ExtTTLTriggerSense.FALLING_EDGE;
                        break;
                    case DigitalTriggerMode.High:
                        startSettings.ExtTTLTriggerSense = ExtTTLTriggerSense.ABOVE_LEVEL;
                        break;
                    case DigitalTriggerMode.Low:
                        startSettings.ExtTTLTriggerSense = ExtTTLTriggerSense.BELOW_LEVEL;
                        break;
                    default:
                        throw new InvalidOperationException("Unsupported digital trigger mode");
                }
                return true;
            }
            return false;
        }
        #endregion
    }
    #endregion
}
