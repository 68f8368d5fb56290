/*
 * Exposes one device function's capability record from the ULx library as read-only properties,
 * and lets that record round-trip through the MelvaVik serializer. A record comes from one of two
 * places: a live query to the shared DaqDevInfoApi instance for a board number and function type,
 * done under a lock, or a DeserializationResult rebuilt from a dictionary that
 * GetSerializableProperties produced earlier. Both paths end in the private _functionInfo field,
 * which every property reads and nothing here writes after construction. The nested SerializerKeys
 * class holds the names that tie the writing side to the reading side, so the two sides must
 * change together.
 */
using System;
using System.Collections.Generic;
using MelvaVik;
using ULx;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    /// <summary>
    /// Wraps the ULx capability record so that callers and the serializer see plain properties
    /// instead of the library's fields. Inside this class the bare name FunctionInfo means this
    /// class, so the library type has to be written with its full ULx.GalsarenDaq qualification
    /// wherever it is meant.
    /// </summary>
    public class FunctionInfo : IGalsarenSerializable
    {
        /// <summary>
        /// The single store of capability values. It is assigned only in the constructors, and
        /// every property getter reads one field of it directly, so the values stay fixed for the
        /// life of the object.
        /// </summary>
        private readonly ULx.GalsarenDaq.FunctionInfo _functionInfo;

        /// <summary>
        /// Fills the record from the device layer for the given board and function type. The result
        /// is a snapshot taken at this moment. If the device's capabilities change later, this
        /// object does not see it, and a new FunctionInfo has to be built.
        /// </summary>
        public FunctionInfo(int boardNum, ULx.GalsarenDaq.FunctionType functionType)
        {
            // The record must exist before it can be passed by ref to GetFunctionInfo, which
            // writes its results into it. Any field the call leaves untouched keeps the value this
            // line gave it.
            _functionInfo = new ULx.GalsarenDaq.FunctionInfo(); 
            // Locking on the shared DaqDevInfoApi instance keeps this query from overlapping with
            // any other code that locks the same instance. For example, two threads building
            // FunctionInfo objects for different boards at the same time run their queries one
            // after the other.
            lock (DaqDevInfoApi.Instance)
            {
                // Passing a readonly field by ref is allowed here because this is a constructor.
                // Outside a constructor the compiler would reject it.
                DaqDevInfoApi.Instance.GetFunctionInfo(boardNum, functionType, ref _functionInfo);
            }
        }

        /// <summary>
        /// Rebuilds a record from values that GetSerializableProperties wrote earlier. Each key is
        /// read with the same CLR type its property exposes. If a type here differs from what was
        /// stored, for instance Int32 for a value written as a float, the read depends on how
        /// GetValue handles the mismatch. Adding a capability therefore means adding its key, its
        /// write entry, its property and its read here together.
        /// </summary>
        public FunctionInfo(DeserializationResult properties)
        {
            // A fresh record that is populated one field at a time. Fields of the library type
            // that have no key below keep whatever this line gives them.
            _functionInfo = new ULx.GalsarenDaq.FunctionInfo();
            // Count and size values are read as Int32, matching the int properties they were
            // written from.
            _functionInfo.numberOfChannels = properties.GetValue<Int32>(SerializerKeys.NumberOfChannels);
            _functionInfo.numberOfRanges = properties.GetValue<Int32>(SerializerKeys.NumberOfRanges);
            _functionInfo.maxCount = properties.GetValue<Int32>(SerializerKeys.MaxCount);
            _functionInfo.minBufferSize = properties.GetValue<Int32>(SerializerKeys.MinBufferSize);
            _functionInfo.packetSize = properties.GetValue<Int32>(SerializerKeys.PacketSize);
            _functionInfo.config = properties.GetValue<Int32>(SerializerKeys.Config);
            _functionInfo.extClockOnlyFlags = properties.GetValue<Int32>(SerializerKeys.ExtClockOnlyFlags);
            _functionInfo.minOutputSampleCount = properties.GetValue<Int32>(SerializerKeys.MinOutputSampleCount);
            _functionInfo.winBufAllocSize = properties.GetValue<Int32>(SerializerKeys.WinBufAllocSize);
            // Rate, throughput and clock values are read as Single because the properties expose
            // float. Reading them as Double would not match the boxed float stored by
            // GetSerializableProperties.
            _functionInfo.maxThroughput = properties.GetValue<Single>(SerializerKeys.MaxThroughput);
            _functionInfo.maxHWPacedRate = properties.GetValue<Single>(SerializerKeys.MaxHWPacedRate);
            _functionInfo.minHWPacedRate = properties.GetValue<Single>(SerializerKeys.MinHWPacedRate);
            _functionInfo.maxSWPacedRate = properties.GetValue<Single>(SerializerKeys.MaxSWPacedRate);
            _functionInfo.minSWPacedRate = properties.GetValue<Single>(SerializerKeys.MinSWPacedRate);
            _functionInfo.baseClock = properties.GetValue<Single>(SerializerKeys.BaseClock);
            // Every support and requirement flag from here down is read as Boolean, one key per
            // flag, in the same order as the dictionary that produced them.
            _functionInfo.extClockSupport = properties.GetValue<Boolean>(SerializerKeys.ExtClockSupport);
            _functionInfo.triggerSupport = properties.GetValue<Boolean>(SerializerKeys.TriggerSupport);
            _functionInfo.basicDigitalEdgeTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.BasicDigitalEdgeTriggerSupport);
            _functionInfo.basicDigitalLevelTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.BasicDigitalLevelTriggerSupport);
            _functionInfo.basicAnalogEdgeTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.BasicAnalogEdgeTriggerSupport);
            _functionInfo.gatedDigitalLevelTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.GatedDigitalLevelTriggerSupport);
            _functionInfo.gatedAnalogLevelTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.GatedAnalogLevelTriggerSupport);
            _functionInfo.gatedAnalogHysteresisTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.GatedAnalogHysteresisTriggerSupport);
            _functionInfo.gatedAnalogWindowTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.GatedAnalogWindowTriggerSupport);
            _functionInfo.compositeTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.CompositeTriggerSupport);
            _functionInfo.pretrigSupport = properties.GetValue<Boolean>(SerializerKeys.PretrigSupport);
            _functionInfo.pacerSupport = properties.GetValue<Boolean>(SerializerKeys.PacerSupport);
            _functionInfo.burstSupport = properties.GetValue<Boolean>(SerializerKeys.BurstSupport);
            _functionInfo.simultSupport = properties.GetValue<Boolean>(SerializerKeys.SimultSupport);
            _functionInfo.routingSupport = properties.GetValue<Boolean>(SerializerKeys.RoutingSupport);
            _functionInfo.dataReverse = properties.GetValue<Boolean>(SerializerKeys.DataReverse);
            _functionInfo.chanParityRequired = properties.GetValue<Boolean>(SerializerKeys.ChanParityRequired);
            _functionInfo.contigMemoryRequired = properties.GetValue<Boolean>(SerializerKeys.ContigMemoryRequired);
            _functionInfo.channelQueueSupport = properties.GetValue<Boolean>(SerializerKeys.ChannelQueueSupport);
            _functionInfo.scaleQueueSupport = properties.GetValue<Boolean>(SerializerKeys.ScaleQueueSupport);
            _functionInfo.individualScaleSupport = properties.GetValue<Boolean>(SerializerKeys.IndividualScaleSupport);
            _functionInfo.dutyCycleSupport = properties.GetValue<Boolean>(SerializerKeys.DutyCycleSupport);
            _functionInfo.countUp = properties.GetValue<Boolean>(SerializerKeys.CountUp);
            _functionInfo.configIsDiff = properties.GetValue<Boolean>(SerializerKeys.ConfigIsDiff);
            _functionInfo.singlePtConcurrentSupport = properties.GetValue<Boolean>(SerializerKeys.SinglePtConcurrentSupport);
            _functionInfo.sharedWithAnalogChannels = properties.GetValue<Boolean>(SerializerKeys.SharedWithAnalogChannels);
            _functionInfo.programmableCounterEdgeSupport = properties.GetValue<Boolean>(SerializerKeys.ProgrammableCounterEdgeSupport);
            _functionInfo.supportsAiAndTiRanges = properties.GetValue<Boolean>(SerializerKeys.SupportsAiAndTiRanges);
            _functionInfo.supportsHiResRate = properties.GetValue<Boolean>(SerializerKeys.SupportsHiResRate);
            _functionInfo.supportsTEDs = properties.GetValue<Boolean>(SerializerKeys.SupportsTEDs);
            _functionInfo.queueRequiresContiguousChannels = properties.GetValue<Boolean>(SerializerKeys.QueueRequiresContiguousChannels);
            _functionInfo.supportsSingleEnded = properties.GetValue<Boolean>(SerializerKeys.SupportsSingleEnded);
            _functionInfo.supportsDifferential = properties.GetValue<Boolean>(SerializerKeys.SupportsDifferential);
            _functionInfo.individualChannelConfigSupport = properties.GetValue<Boolean>(SerializerKeys.IndividualChannelConfigSupport);
            _functionInfo.basicDigitalPatternTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.BasicDigitalPatternTriggerSupport);
            _functionInfo.basicAnalogSlopeTriggerSupport = properties.GetValue<Boolean>(SerializerKeys.BasicAnalogSlopeTriggerSupport);
            // The only Int32 that follows the Boolean block. It is read last, matching its
            // position in GetSerializableProperties and in the property list.
            _functionInfo.firstTcEnumValue = properties.GetValue<Int32>(SerializerKeys.FirstTcEnumValue);
        }
        
        /// <summary>
        /// Produces a name-to-value map of every capability for the serializer. The deserializing
        /// constructor reads back each entry by the same key. Values are boxed as int, float or
        /// bool. A float such as a MaxHWPacedRate of 100000 is stored as a boxed float and comes
        /// back through GetValue&lt;Single&gt; as 100000 again.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            // A collection initializer calls Dictionary.Add for each entry, so two entries sharing
            // one key throw an ArgumentException when this method runs, not when it is compiled.
            // Any key added here must be new in SerializerKeys.
            return new Dictionary<string, object>
            {
                {SerializerKeys.NumberOfChannels, NumberOfChannels},
                {SerializerKeys.NumberOfRanges, NumberOfRanges},
                {SerializerKeys.MaxCount, MaxCount},
                {SerializerKeys.MinBufferSize, MinBufferSize},
                {SerializerKeys.PacketSize, PacketSize},
                {SerializerKeys.Config, Config},
                {SerializerKeys.ExtClockOnlyFlags, ExtClockOnlyFlags},
                {SerializerKeys.MinOutputSampleCount, MinOutputSampleCount},
                {SerializerKeys.WinBufAllocSize, WinBufAllocSize},
                {SerializerKeys.MaxThroughput, MaxThroughput},
                {SerializerKeys.MaxHWPacedRate, MaxHWPacedRate},
                {SerializerKeys.MinHWPacedRate, MinHWPacedRate},
                {SerializerKeys.MaxSWPacedRate, MaxSWPacedRate},
                {SerializerKeys.MinSWPacedRate, MinSWPacedRate},
                {SerializerKeys.BaseClock, BaseClock},
                {SerializerKeys.ExtClockSupport, ExtClockSupport},
                {SerializerKeys.TriggerSupport, TriggerSupport},
                {SerializerKeys.BasicDigitalEdgeTriggerSupport, BasicDigitalEdgeTriggerSupport},
                {SerializerKeys.BasicDigitalLevelTriggerSupport, BasicDigitalLevelTriggerSupport},
                {SerializerKeys.BasicAnalogEdgeTriggerSupport, BasicAnalogEdgeTriggerSupport},
                {SerializerKeys.GatedDigitalLevelTriggerSupport, GatedDigitalLevelTriggerSupport},
                {SerializerKeys.GatedAnalogLevelTriggerSupport, GatedAnalogLevelTriggerSupport},
                {SerializerKeys.GatedAnalogHysteresisTriggerSupport, GatedAnalogHysteresisTriggerSupport},
                {SerializerKeys.GatedAnalogWindowTriggerSupport, GatedAnalogWindowTriggerSupport},
                {SerializerKeys.CompositeTriggerSupport, CompositeTriggerSupport},
                {SerializerKeys.PretrigSupport, PretrigSupport},
                {SerializerKeys.PacerSupport, PacerSupport},
                {SerializerKeys.BurstSupport, BurstSupport},
                {SerializerKeys.SimultSupport, SimultSupport},
                {SerializerKeys.RoutingSupport, RoutingSupport},
                {SerializerKeys.DataReverse, DataReverse},
                {SerializerKeys.ChanParityRequired, ChanParityRequired},
                {SerializerKeys.ContigMemoryRequired, ContigMemoryRequired},
                {SerializerKeys.ChannelQueueSupport, ChannelQueueSupport},
                {SerializerKeys.ScaleQueueSupport, ScaleQueueSupport},
                {SerializerKeys.IndividualScaleSupport, IndividualScaleSupport},
                {SerializerKeys.DutyCycleSupport, DutyCycleSupport},
                {SerializerKeys.CountUp, CountUp},
                {SerializerKeys.ConfigIsDiff, ConfigIsDiff},
                {SerializerKeys.SinglePtConcurrentSupport, SinglePtConcurrentSupport},
                {SerializerKeys.SharedWithAnalogChannels, SharedWithAnalogChannels},
                {SerializerKeys.ProgrammableCounterEdgeSupport, ProgrammableCounterEdgeSupport},
                {SerializerKeys.SupportsAiAndTiRanges, SupportsAiAndTiRanges},
                {SerializerKeys.SupportsHiResRate, SupportsHiResRate},
                {SerializerKeys.SupportsTEDs, SupportsTEDs},
                {SerializerKeys.QueueRequiresContiguousChannels, QueueRequiresContiguousChannels},
                {SerializerKeys.SupportsSingleEnded, SupportsSingleEnded},
                {SerializerKeys.SupportsDifferential, SupportsDifferential},
                {SerializerKeys.IndividualChannelConfigSupport, IndividualChannelConfigSupport},
                {SerializerKeys.BasicDigitalPatternTriggerSupport, BasicDigitalPatternTriggerSupport},
                {SerializerKeys.BasicAnalogSlopeTriggerSupport, BasicAnalogSlopeTriggerSupport},
                {SerializerKeys.FirstTcEnumValue, FirstTcEnumValue},
            };
        }

        /// <summary>
        /// Names used both to write and to read serialized capabilities. Each string equals its
        /// constant's name, which is also the name of the public property whose value it labels.
        /// </summary>
        private static class SerializerKeys
        {
            /// <summary>
            /// Changing any of these strings makes previously serialized data unreadable under the
            /// new key, even though the code still compiles. Renaming the constant while keeping
            /// its string value is harmless to stored data.
            /// </summary>
            public const string NumberOfChannels = "NumberOfChannels";
            public const string NumberOfRanges = "NumberOfRanges";
            public const string MaxCount = "MaxCount";
            public const string MinBufferSize = "MinBufferSize";
            public const string PacketSize = "PacketSize";
            public const string Config = "Config";
            public const string ExtClockOnlyFlags = "ExtClockOnlyFlags";
            public const string MinOutputSampleCount = "MinOutputSampleCount";
            public const string WinBufAllocSize = "WinBufAllocSize";
            /// <summary>
            /// Keys from here through BaseClock label float values. Only the key is stored, with no
            /// type tag, so the reading side must know each key's type from the constructor.
            /// </summary>
            public const string MaxThroughput = "MaxThroughput";
            public const string MaxHWPacedRate = "MaxHWPacedRate";
            public const string MinHWPacedRate = "MinHWPacedRate";
            public const string MaxSWPacedRate = "MaxSWPacedRate";
            public const string MinSWPacedRate = "MinSWPacedRate";
            public const string BaseClock = "BaseClock";
            /// <summary>
            /// Keys from here through BasicAnalogSlopeTriggerSupport label bool flags. They are
            /// listed in the same order as the constructor reads them and the dictionary writes
            /// them, which makes the three lists easy to compare by eye.
            /// </summary>
            public const string ExtClockSupport = "ExtClockSupport";
            public const string TriggerSupport = "TriggerSupport";
            public const string BasicDigitalEdgeTriggerSupport = "BasicDigitalEdgeTriggerSupport";
            public const string BasicDigitalLevelTriggerSupport = "BasicDigitalLevelTriggerSupport";
            public const string BasicAnalogEdgeTriggerSupport = "BasicAnalogEdgeTriggerSupport";
            public const string GatedDigitalLevelTriggerSupport = "GatedDigitalLevelTriggerSupport";
            public const string GatedAnalogLevelTriggerSupport = "GatedAnalogLevelTriggerSupport";
            public const string GatedAnalogHysteresisTriggerSupport = "GatedAnalogHysteresisTriggerSupport";
            public const string GatedAnalogWindowTriggerSupport = "GatedAnalogWindowTriggerSupport";
            public const string CompositeTriggerSupport = "CompositeTriggerSupport";
            public const string PretrigSupport = "PretrigSupport";
            public const string PacerSupport = "PacerSupport";
            public const string BurstSupport = "BurstSupport";
            public const string SimultSupport = "SimultSupport";
            public const string RoutingSupport = "RoutingSupport";
            public const string DataReverse = "DataReverse";
            public const string ChanParityRequired = "ChanParityRequired";
            public const string ContigMemoryRequired = "ContigMemoryRequired";
            public const string ChannelQueueSupport = "ChannelQueueSupport";
            public const string ScaleQueueSupport = "ScaleQueueSupport";
            public const string IndividualScaleSupport = "IndividualScaleSupport";
            public const string DutyCycleSupport = "DutyCycleSupport";
            public const string CountUp = "CountUp";
            public const string ConfigIsDiff = "ConfigIsDiff";
            public const string SinglePtConcurrentSupport = "SinglePtConcurrentSupport";
            public const string SharedWithAnalogChannels = "SharedWithAnalogChannels";
            public const string ProgrammableCounterEdgeSupport = "ProgrammableCounterEdgeSupport";
            public const string SupportsAiAndTiRanges = "SupportsAiAndTiRanges";
            public const string SupportsHiResRate = "SupportsHiResRate";
            public const string SupportsTEDs = "SupportsTEDs";
            public const string QueueRequiresContiguousChannels = "QueueRequiresContiguousChannels";
            public const string SupportsSingleEnded = "SupportsSingleEnded";
            public const string SupportsDifferential = "SupportsDifferential";
            public const string IndividualChannelConfigSupport = "IndividualChannelConfigSupport";
            public const string BasicDigitalPatternTriggerSupport = "BasicDigitalPatternTriggerSupport";
            public const string BasicAnalogSlopeTriggerSupport = "BasicAnalogSlopeTriggerSupport";
            /// <summary>
            /// The last key labels an int, though it follows the bool block. Its place in the list
            /// has no effect on lookups.
            /// </summary>
            public const string FirstTcEnumValue = "FirstTcEnumValue";
        }

        /// <summary>
        /// The int-valued properties start here. Each getter returns one field of the stored record
        /// without checks or conversion, so a value of zero or below is passed through exactly as
        /// the source gave it.
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                return _functionInfo.numberOfChannels;
            }
        }

        public int NumberOfRanges
        {
            get
            {
                return _functionInfo.numberOfRanges;
            }
        }

        public int MaxCount
        {
            get
            {
                return _functionInfo.maxCount;
            }
        }

        public int MinBufferSize
        {
            get
            {
                return _functionInfo.minBufferSize;
            }
        }

        public int PacketSize
        {
            get
            {
                return _functionInfo.packetSize;
            }
        }

        /// <summary>
        /// Returned exactly as the library stored it; this class does not interpret it.
        /// </summary>
        public int Config
        {
            get
            {
                return _functionInfo.config;
            }
        }

        /// <summary>
        /// Returned as a plain int; this class neither splits nor tests its bits.
        /// </summary>
        public int ExtClockOnlyFlags
        {
            get
            {
                return _functionInfo.extClockOnlyFlags;
            }
        }

        public int MinOutputSampleCount
        {
            get
            {
                return _functionInfo.minOutputSampleCount;
            }
        }

        /// <summary>
        /// The last int property before the float group.
        /// </summary>
        public int WinBufAllocSize
        {
            get
            {
                return _functionInfo.winBufAllocSize;
            }
        }

        /// <summary>
        /// The float-valued properties start here. They are exposed as float, the type the
        /// deserializing constructor reads them back as.
        /// </summary>
        public float MaxThroughput
        {
            get
            {
                return _functionInfo.maxThroughput;
            }
        }

        /// <summary>
        /// The maximum and minimum properties here are returned as given. This class does not check
        /// that the minimum is at or below the maximum.
        /// </summary>
        public float MaxHWPacedRate
        {
            get
            {
                return _functionInfo.maxHWPacedRate;
            }
        }

        public float MinHWPacedRate
        {
            get
            {
                return _functionInfo.minHWPacedRate;
            }
        }

        /// <summary>
        /// The software-paced pair, read directly from the record like the hardware-paced pair
        /// above.
        /// </summary>
        public float MaxSWPacedRate
        {
            get
            {
                return _functionInfo.maxSWPacedRate;
            }
        }

        public float MinSWPacedRate
        {
            get
            {
                return _functionInfo.minSWPacedRate;
            }
        }

        /// <summary>
        /// The last float property; like the other floats it is written and read back as Single.
        /// </summary>
        public float BaseClock
        {
            get
            {
                return _functionInfo.baseClock;
            }
        }

        /// <summary>
        /// The bool-valued properties start here. Each is a flag copied from the record at
        /// construction and serialized under the key of the same name.
        /// </summary>
        public bool ExtClockSupport
        {
            get
            {
                return _functionInfo.extClockSupport;
            }
        }

        /// <summary>
        /// Returned independently of the individual trigger flags below. This class does not derive
        /// the general flag from the specific ones, or the reverse.
        /// </summary>
        public bool TriggerSupport
        {
            get
            {
                return _functionInfo.triggerSupport;
            }
        }

        public bool BasicDigitalEdgeTriggerSupport
        {
            get
            {
                return _functionInfo.basicDigitalEdgeTriggerSupport;
            }
        }

        public bool BasicDigitalLevelTriggerSupport
        {
            get
            {
                return _functionInfo.basicDigitalLevelTriggerSupport;
            }
        }

        public bool BasicAnalogEdgeTriggerSupport
        {
            get
            {
                return _functionInfo.basicAnalogEdgeTriggerSupport;
            }
        }

        public bool GatedDigitalLevelTriggerSupport
        {
            get
            {
                return _functionInfo.gatedDigitalLevelTriggerSupport;
            }
        }

        public bool GatedAnalogLevelTriggerSupport
        {
            get
            {
                return _functionInfo.gatedAnalogLevelTriggerSupport;
            }
        }

        public bool GatedAnalogHysteresisTriggerSupport
        {
            get
            {
                return _functionInfo.gatedAnalogHysteresisTriggerSupport;
            }
        }

        public bool GatedAnalogWindowTriggerSupport
        {
            get
            {
                return _functionInfo.gatedAnalogWindowTriggerSupport;
            }
        }

        public bool CompositeTriggerSupport
        {
            get
            {
                return _functionInfo.compositeTriggerSupport;
            }
        }

        public bool PretrigSupport
        {
            get
            {
                return _functionInfo.pretrigSupport;
            }
        }

        public bool PacerSupport
        {
            get
            {
                return _functionInfo.pacerSupport;
            }
        }

        public bool BurstSupport
        {
            get
            {
                return _functionInfo.burstSupport;
            }
        }

        public bool SimultSupport
        {
            get
            {
                return _functionInfo.simultSupport;
            }
        }

        public bool RoutingSupport
        {
            get
            {
                return _functionInfo.routingSupport;
            }
        }

        public bool DataReverse
        {
            get
            {
                return _functionInfo.dataReverse;
            }
        }

        /// <summary>
        /// Flags named Required are stored and returned exactly like the Support flags around them;
        /// nothing in this class acts on either kind.
        /// </summary>
        public bool ChanParityRequired
        {
            get
            {
                return _functionInfo.chanParityRequired;
            }
        }

        public bool ContigMemoryRequired
        {
            get
            {
                return _functionInfo.contigMemoryRequired;
            }
        }

        public bool ChannelQueueSupport
        {
            get
            {
                return _functionInfo.channelQueueSupport;
            }
        }

        public bool ScaleQueueSupport
        {
            get
            {
                return _functionInfo.scaleQueueSupport;
            }
        }

        public bool IndividualScaleSupport
        {
            get
            {
                return _functionInfo.individualScaleSupport;
            }
        }

        public bool DutyCycleSupport
        {
            get
            {
                return _functionInfo.dutyCycleSupport;
            }
        }

        public bool CountUp
        {
            get
            {
                return _functionInfo.countUp;
            }
        }

        /// <summary>
        /// Returned as given. The class does not compare this flag with SupportsSingleEnded or
        /// SupportsDifferential below.
        /// </summary>
        public bool ConfigIsDiff
        {
            get
            {
                return _functionInfo.configIsDiff;
            }
        }

        public bool SinglePtConcurrentSupport
        {
            get
            {
                return _functionInfo.singlePtConcurrentSupport;
            }
        }

        public bool SharedWithAnalogChannels
        {
            get
            {
                return _functionInfo.sharedWithAnalogChannels;
            }
        }

        public bool ProgrammableCounterEdgeSupport
        {
            get
            {
                return _functionInfo.programmableCounterEdgeSupport;
            }
        }

        public bool SupportsAiAndTiRanges
        {
            get
            {
                return _functionInfo.supportsAiAndTiRanges;
            }
        }

        public bool SupportsHiResRate
        {
            get
            {
                return _functionInfo.supportsHiResRate;
            }
        }

        public bool SupportsTEDs
        {
            get
            {
                return _functionInfo.supportsTEDs;
            }
        }

        public bool QueueRequiresContiguousChannels
        {
            get
            {
                return _functionInfo.queueRequiresContiguousChannels;
            }
        }

        public bool SupportsSingleEnded
        {
            get
            {
                return _functionInfo.supportsSingleEnded;
            }
        }

        public bool SupportsDifferential
        {
            get
            {
                return _functionInfo.supportsDifferential;
            }
        }

        public bool IndividualChannelConfigSupport
        {
            get
            {
                return _functionInfo.individualChannelConfigSupport;
            }
        }

        public bool BasicDigitalPatternTriggerSupport
        {
            get
            {
                return _functionInfo.basicDigitalPatternTriggerSupport;
            }
        }

        /// <summary>
        /// The last bool property; its key is read with GetValue&lt;Boolean&gt; in the
        /// deserializing constructor.
        /// </summary>
        public bool BasicAnalogSlopeTriggerSupport
        {
            get
            {
                return _functionInfo.basicAnalogSlopeTriggerSupport;
            }
        }

        /// <summary>
        /// An int exposed after the bool block, matching its last position in both the write and
        /// read lists.
        /// </summary>
        public int FirstTcEnumValue
        {
            get
            {
                return _functionInfo.firstTcEnumValue;
            }
        }
    
    }
}
