/*
 * Describes the counter-input capabilities of one board, either by querying the device or by
 * restoring them from a saved property set, and writes them back out for saving. The device
 * constructor fetches the composite input type first and turns it into IsCompositeScanCounter.
 * Every later capability is derived from that flag and the product id, so the order of those calls
 * matters. Measurement modes, recycle, clear-on-read and gate lists all widen when the counter is
 * composite, and gate lists stay empty unless SupportsGating holds. Trigger types are not stored;
 * both constructors rebuild them from the product id.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using MelvaVik;
using ULx;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    public class CiCapsSubsystem : CapsSubsystem
    {
        /// <summary>
        /// Channel list supplied by the caller, exposed through ChannelInfo and written out
        /// unchanged by GetSerializableProperties.
        /// </summary>
        private readonly IList<ULChannelInfo> _channelInfo;
        /// <summary>
        /// Range resources kept only so that they round-trip through the saved property set.
        /// </summary>
        private readonly IList<ULResourceInfo> _rangeInfo;
        /// <summary>
        /// When true, MaxSoftwarePacedScanRate reports half of the function's software-paced rate.
        /// </summary>
        private readonly bool _diChannelsExist;
        /// <summary>
        /// Raw composite input type from the device-info service; any nonzero value makes
        /// IsCompositeScanCounter true.
        /// </summary>
        private int _compositeInputType;

        public CiCapsSubsystem(int boardNum, uint pid,
            IList<ULChannelInfo> channelInfo, IList<ULResourceInfo> rangeInfo, bool diChannelsExist)
            : base(boardNum, pid, GalsarenDaq.FunctionType.Ctr)
        {
            _channelInfo = channelInfo;
            _rangeInfo = rangeInfo;
            _diChannelsExist = diChannelsExist;

            // Informational
            _compositeInputType = GetCompositeInputTypeFromDevice(pid);
            // Must stay ahead of the Configurable block. The mode, recycle and clear-on-read
            // getters read IsCompositeScanCounter, and the gate getters read it through
            // SupportsGating, so moving this line later would leave it false while they run.
            IsCompositeScanCounter = GetIsCompositeScanCounterFromDevice(boardNum, _compositeInputType);

            // Configurable
            SupportedCounterMeasurementSubTypes = GetSupportedCounterModesFromDevice(boardNum);
            SupportedCounterEdgeDetections = GetSupportedCounterEdgeDetectionsFromDevice(boardNum);
            SupportedCounterDirections = GetSupportedCounterDirectionsFromDevice(boardNum);
            CounterRecycle = GetCounterRecycleFromDevice(boardNum);
            CounterClearOnRead = GetCounterClearOnReadFromDevice(boardNum);
            SupportedEventGateFunctions = GetSupportedEventCounterGateFunctionsFromDevice(boardNum);
            SupportedFrequencyGateFunctions = GetSupportedFrequencyCounterGateFunctionsFromDevice(boardNum);
            SupportedPeriodGateFunctions = GetSupportedPeriodCounterGateFunctionsFromDevice(boardNum);
            SupportedPulseWidthGateFunctions = GetSupportedPulseWidthCounterGateFunctionsFromDevice(boardNum);
            SupportedTimingModeGatingModes = GetSupportedTimingModeGatingModesFromDevice(boardNum);
            // Trigger types depend only on ProductId, so this can run last.
            BuildSupportedTriggerTypesList();
        }

        /// <summary>
        /// Restores the subsystem from saved properties without querying the device, so the values
        /// reflect the device as it was when the set was saved.
        /// </summary>
        public CiCapsSubsystem(DeserializationResult properties) : base(properties)
        {
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            _rangeInfo = properties.GetValue<IList<ULResourceInfo>>(SerializerKeys.RangeInfo);
            _diChannelsExist = properties.GetValue<bool>(SerializerKeys.DiChannelsExist);

            // Informational
            IsCompositeScanCounter = properties.GetValue<bool>(SerializerKeys.IsCompositeScanCounter);

            // Configurable
            SupportedCounterMeasurementSubTypes =
                properties.GetValue<IList<CounterMeasurementSubType>>(SerializerKeys
                    .SupportedCounterMeasurementSubTypes);
            SupportedCounterEdgeDetections =
                properties.GetValue<IList<CounterStartEdgeDetection>>(SerializerKeys
                    .SupportedCounterEdgeDetections);
            SupportedCounterDirections =
                properties.GetValue<IList<CounterCountDirection>>(SerializerKeys
                    .SupportedCounterDirections);
            // TryGetValue falls back to 0, the value that GetIsCompositeScanCounterFromDevice
            // turns into a non-composite counter, when the key is absent.
            _compositeInputType = properties.TryGetValue<int>(SerializerKeys.CompositeInputType, 0);
            CounterRecycle = properties.GetValue<bool>(SerializerKeys.CounterRecycle);
            CounterClearOnRead = properties.GetValue<bool>(SerializerKeys.CounterClearOnRead);

            SupportedEventGateFunctions =
                properties.GetValue<IList<CounterGateFunction>>(SerializerKeys.SupportedEventGateFunctions);
            SupportedFrequencyGateFunctions =
                properties.GetValue<IList<CounterGateFunction>>(SerializerKeys.SupportedFrequencyGateFunctions);
            SupportedPeriodGateFunctions =
                properties.GetValue<IList<CounterGateFunction>>(SerializerKeys.SupportedPeriodGateFunctions);
            SupportedPulseWidthGateFunctions =
                properties.GetValue<IList<CounterGateFunction>>(SerializerKeys.SupportedPulseWidthGateFunctions);
            SupportedTimingModeGatingModes =
                properties.GetValue<IList<CounterTimingModeGatingMode>>(SerializerKeys
                    .SupportedTimingModeGatingModes);
            // Trigger types are not among the saved keys, so they are rebuilt from ProductId here,
            // just as in the device constructor.
            BuildSupportedTriggerTypesList();
        }

        /// <summary>
        /// Extends the base property set with this subsystem's keys. IDictionary.Add rejects a key
        /// that is already present, so none of these keys may also be written by the base. The
        /// DeserializationResult constructor reads the same keys back.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            props.Add(SerializerKeys.ChannelInfo, _channelInfo);
            props.Add(SerializerKeys.RangeInfo, _rangeInfo);
            props.Add(SerializerKeys.DiChannelsExist, _diChannelsExist);

            // Informational
            props.Add(SerializerKeys.IsCompositeScanCounter, IsCompositeScanCounter);

            // Configurable
            props.Add(SerializerKeys.SupportedCounterMeasurementSubTypes,
                SupportedCounterMeasurementSubTypes);
            props.Add(SerializerKeys.SupportedCounterEdgeDetections,
                SupportedCounterEdgeDetections);
            props.Add(SerializerKeys.SupportedCounterDirections,
                SupportedCounterDirections);
            props.Add(SerializerKeys.CounterRecycle, CounterRecycle);
            props.Add(SerializerKeys.CounterClearOnRead, CounterClearOnRead);

            props.Add(SerializerKeys.SupportedEventGateFunctions,
                        SupportedEventGateFunctions);
            props.Add(SerializerKeys.SupportedFrequencyGateFunctions,
                        SupportedFrequencyGateFunctions);
            props.Add(SerializerKeys.SupportedPeriodGateFunctions,
                        SupportedPeriodGateFunctions);
            props.Add(SerializerKeys.SupportedPulseWidthGateFunctions,
                        SupportedPulseWidthGateFunctions);
            props.Add(SerializerKeys.SupportedTimingModeGatingModes,
                        SupportedTimingModeGatingModes);
            return props;
        }

        #region Serializer Keys
        /// <summary>
        /// Key names shared by GetSerializableProperties and the restoring constructor; renaming
        /// one stops saved sets that use the old name from being read under the new key.
        /// </summary>
        private static class SerializerKeys
        {
            public const string ChannelInfo = "ChannelInfo";
            public const string RangeInfo = "RangeInfo";
            public const string DiChannelsExist = "DiChannelsExist";

            // Configurable Props
            public const string SupportedCounterMeasurementSubTypes = "SupportedCounterMeasurementSubTypes";
            public const string IsCompositeScanCounter = "IsCompositeScanCounter";
            public const string SupportedCounterEdgeDetections = "SupportedCounterEdgeDetections";
            public const string SupportedCounterDirections = "SupportedCounterDirections";
            public const string CompositeInputType = "CompositeInputType";
            public const string CounterRecycle = "CounterRecycle";
            public const string CounterClearOnRead = "CounterClearOnRead";

            public const string SupportedEventGateFunctions = "SupportedEventGateFunctions";
            public const string SupportedFrequencyGateFunctions = "SupportedFrequencyGateFunctions";
            public const string SupportedPeriodGateFunctions = "SupportedPeriodGateFunctions";
            public const string SupportedPulseWidthGateFunctions = "SupportedPulseWidthGateFunctions";
            public const string SupportedTimingModeGatingModes = "SupportedTimingModeGatingModes";
        }
        #endregion

        public IList<ULChannelInfo> ChannelInfo => _channelInfo;

        public override bool IsPacerSupported => FunctionInfo.PacerSupport;

        public override double MaxSoftwarePacedScanRate 
        {
            get
            {
                // Example: a MaxSWPacedRate of 1000 is reported as 500 when DI channels exist; the
                // division is done in floating point and returned as double.
                if (_diChannelsExist)               return FunctionInfo.MaxSWPacedRate / 2f;

                return FunctionInfo.MaxSWPacedRate;
            }
        }

        /// <summary>
        /// True only for products 317 and 318 and channel numbers above 1. For example, channel 2
        /// on product 317 gives true, and channels 0 and 1 give false on any product.
        /// </summary>
        public bool IsDedicatedEncoderChannel(int channelNum)
        {
            return (ProductId == 317u || ProductId == 318u) && (channelNum > 1);
        }

        public bool IsCompositeScanCounter { get; private set; }

        public IList<CounterMeasurementSubType> SupportedCounterMeasurementSubTypes { get; private set; }

        public IList<CounterStartEdgeDetection> SupportedCounterEdgeDetections { get; private set; }

        public IList<CounterCountDirection> SupportedCounterDirections { get; private set; }
        
        public bool CounterRecycle { get; private set; }

        public bool CounterClearOnRead { get; private set; }

        public IList<CounterGateFunction> SupportedEventGateFunctions { get; private set; }

        public IList<CounterGateFunction> SupportedPeriodGateFunctions { get; private set; }

        public IList<CounterGateFunction> SupportedFrequencyGateFunctions { get; private set; }

        public IList<CounterGateFunction> SupportedPulseWidthGateFunctions { get; private set; }

        public IList<CounterTimingModeGatingMode> SupportedTimingModeGatingModes { get; private set; }

        public ulong MaxCounterValue { get { return Convert.ToUInt64((uint)FunctionInfo.MaxCount); } } // typecast to bypass const warning

        /// <summary>
        /// The result depends only on compositeInputType: any nonzero value gives true and 0 gives
        /// false.
        /// </summary>
        private bool GetIsCompositeScanCounterFromDevice(int boardNum, int compositeInputType)
        {
            UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, boardNum, 0,
                1);
            return Convert.ToBoolean(compositeInputType);
        }

        /// <summary>
        /// Locks the shared DaqDevInfoApi instance, the same object CompiCapsSubsystem locks, so
        /// that queries made through it do not overlap.
        /// </summary>
        private int GetCompositeInputTypeFromDevice(uint pid)
        {
            lock (DaqDevInfoApi.Instance)
            {
                return DaqDevInfoApi.Instance.GetCompositeInputType((int) pid);
            }
        }

        public bool SupportsGating
        {
            // Requires a composite counter and excludes products 317 and 318. Every gate-function
            // and gating-mode list below is empty when this is false.
            get { return IsCompositeScanCounter && ProductId != 317u && ProductId != 318u; }
        }

        public IList<UlApi.TriggerTypes> SupportedTriggerTypes { get; private set; }

        private UlApi.TriggerTypes[] GetSupportedTriggerTypesFromDevice(int boardNum)
        {
            return UlApi.GetConfigEnumArray<UlApi.TriggerTypes>(UlApi.InfoType.BOARDINFO, boardNum,
                318, 319);
        }

        /// <summary>
        /// Events is always present. A composite counter adds Timing, Frequency and Pulse, and adds
        /// Period unless the product is 317 or 318. Example: a composite counter on product 317
        /// yields four modes, on another product five, and a non-composite counter only Events.
        /// </summary>
        private IList<CounterMeasurementSubType> GetSupportedCounterModesFromDevice(int boardNum)
        {
            List<CounterMeasurementSubType> modes = new List<CounterMeasurementSubType> { CounterMeasurementSubType.Events }; // Always CtrEvent
            if (IsCompositeScanCounter)
            {
                modes.Add(CounterMeasurementSubType.Timing);
                modes.Add(CounterMeasurementSubType.Frequency);
                modes.Add(CounterMeasurementSubType.Pulse);

                if(ProductId != 317u && ProductId != 318u)
                    modes.Add(CounterMeasurementSubType.Period);
            }
            return modes;
        }

        /// <summary>
        /// Fixed list of rising and falling edges mapped to this layer's enum; the board is not
        /// queried and boardNum is not read.
        /// </summary>
        private IList<CounterStartEdgeDetection> GetSupportedCounterEdgeDetectionsFromDevice(int boardNum)
        {
            return new List<CounterStartEdgeDetection>
                             {
                                 ULTypeConverter.ConvertFromULxCounterEdgeDetection(CounterEdgeDetection.RisingEdge),
                                 ULTypeConverter.ConvertFromULxCounterEdgeDetection(CounterEdgeDetection.FallingEdge)
                             };
        }

        /// <summary>
        /// Fixed list of both count directions mapped to this layer's enum, the same for every
        /// board.
        /// </summary>
        private IList<CounterCountDirection> GetSupportedCounterDirectionsFromDevice(int boardNum)
        {
            return new List<CounterCountDirection>
                             {
                                 ULTypeConverter.ConvertFromULxCountDirection(CountDirection.CountDown),
                                 ULTypeConverter.ConvertFromULxCountDirection(CountDirection.CountUp)
                             };
        }

        /// <summary>
        /// Recycle and clear-on-read are not queried from the board; both simply follow
        /// IsCompositeScanCounter.
        /// </summary>
        private bool GetCounterRecycleFromDevice(int boardNum)
        {
            return IsCompositeScanCounter; // All composite devices support recycle.
        }

        private bool GetCounterClearOnReadFromDevice(int boardNum)
        {
            return IsCompositeScanCounter; // All composite devices support counter clear on read.
        }

        /// <summary>
        /// Returns five gate functions when SupportsGating holds, and otherwise an empty list
        /// rather than null, so callers get a list either way.
        /// </summary>
        private IList<CounterGateFunction> GetSupportedEventCounterGateFunctionsFromDevice(int boardNum)
        {
            List<CounterGateFunction> functions = new List<CounterGateFunction>();
            if (SupportsGating)
            {
                functions.Add(ULTypeConverter.ConvertFromULxEventGateFunction(GateFunction.None));
                functions.Add(ULTypeConverter.ConvertFromULxEventGateFunction(GateFunction.TriggerHigh));
                functions.Add(ULTypeConverter.ConvertFromULxEventGateFunction(GateFunction.TriggerLow));
                functions.Add(ULTypeConverter.ConvertFromULxEventGateFunction(GateFunction.TriggerPositiveEdge));
                functions.Add(ULTypeConverter.ConvertFromULxEventGateFunction(GateFunction.TriggerNegativeEdge));
            }
            return functions;
        }
        /// <summary>
        /// The frequency, period and pulse-width getters follow the same pattern as the event
        /// getter but offer only None and TriggerHigh.
        /// </summary>
        private IList<CounterGateFunction> GetSupportedFrequencyCounterGateFunctionsFromDevice(int boardNum)
        {
            List<CounterGateFunction> functions = new List<CounterGateFunction>();
            if (SupportsGating)
            {
                functions.Add(ULTypeConverter.ConvertFromULxFrequencyGateFunction(FrequencyGateFunction.None));
                functions.Add(ULTypeConverter.ConvertFromULxFrequencyGateFunction(FrequencyGateFunction.TriggerHigh));
            }
            return functions;
        }
        private IList<CounterGateFunction> GetSupportedPeriodCounterGateFunctionsFromDevice(int boardNum)
        {
            List<CounterGateFunction> functions = new List<CounterGateFunction>();
            if (SupportsGating)
            {
                functions.Add(ULTypeConverter.ConvertFromULxPeriodGateFunction(PeriodGateFunction.None));
                functions.Add(ULTypeConverter.ConvertFromULxPeriodGateFunction(PeriodGateFunction.TriggerHigh));
            }
            return functions;
        }
        private IList<CounterGateFunction> GetSupportedPulseWidthCounterGateFunctionsFromDevice(int boardNum)
        {
            List<CounterGateFunction> functions = new List<CounterGateFunction>();
            if (SupportsGating)
            {
                functions.Add(ULTypeConverter.ConvertFromULxPulseWidthGateFunction(PulseWidthGateFunction.None));
                functions.Add(ULTypeConverter.ConvertFromULxPulseWidthGateFunction(PulseWidthGateFunction.TriggerHigh));
            }
            return functions;
        }
        /// <summary>
        /// Returns two gating modes when SupportsGating holds, otherwise an empty list.
        /// </summary>
        private IList<CounterTimingModeGatingMode> GetSupportedTimingModeGatingModesFromDevice(int boardNum)
        {
            List<CounterTimingModeGatingMode> functions = new List<CounterTimingModeGatingMode>();
            if (SupportsGating)
            {
                functions.Add(ULTypeConverter.ConvertFromULxTimingModeGatingMode(TimingModeGatingMode.WhileTriggerHigh));
                functions.Add(ULTypeConverter.ConvertFromULxTimingModeGatingMode(TimingModeGatingMode.StopOnTriggerEdge));
            }
            return functions;
        }

        /// <summary>
        /// Products 302 and 295 get four trigger types (high, low, rising edge, falling edge).
        /// Every other product gets an empty array, not null.
        /// </summary>
        private void BuildSupportedTriggerTypesList()
        {
            if (ProductId == 302u || ProductId == 295u)
            {
                SupportedTriggerTypes = new[]
                {
                    UlApi.TriggerTypes.TRIG_HIGH,
                    UlApi.TriggerTypes.TRIG_LOW,
                    UlApi.TriggerTypes.TRIG_POS_EDGE,
                    UlApi.TriggerTypes.TRIG_NEG_EDGE
                };
            }
            else
            {
                SupportedTriggerTypes = new UlApi.TriggerTypes[0];
            }
        }
    }
}
