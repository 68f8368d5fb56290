/*
 * Plain records that carry channel settings, groups and board capabilities between callers, the
 * board queries and the controllers. A ChannelInfo is filled by the caller and handed to a
 * controller's AddChannel, which sets its DataIndex; its counter and analog settings travel in the
 * two extended records. The FunctionInfo and ResourceInfo structs are filled by the board queries
 * and read by the controllers' checks.
 */
using System;

namespace ULx
{
   public static partial class GalsarenDaq
   {
      /// <summary>
      /// One channel handed to a controller. The extended records are created with it, so callers
      /// can fill them right after construction.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public class ChannelInfo
      {
         /// <summary>
         /// Both extended records are created here, so a new channel's counter settings start from
         /// the ExtendedCiInfo defaults and its analog limits start at zero.
         /// </summary>
         public ChannelInfo()
         {
            ExtendedCiInfo = new ExtendedCiInfo();
            ExtendedAioInfo = new ExtendedAioInfo();
         }

         public string Name { get; set; }
         /// <summary>
         /// For a port the port code, for a single bit the code of the bit's port; the resource
         /// lookup compares it with ResourceInfo.code, and the duplicate check compares it between
         /// channels.
         /// </summary>
         public int Channel { get; set; }
         public int DeviceID { get; set; }
         public int GroupNumber { get; set; }
         /// <summary>
         /// For a bit channel one set bit names the line: Mask 0x08 gives bit 3, and 0 makes the
         /// bit invalid. The digital pattern trigger check also uses it as the allowed pattern
         /// bits, taking 0xFF when it is 0.
         /// </summary>
         public int Mask { get; set; }
         public int Scale { get; set; }
         /// <summary>
         /// Set by AddCheckedChannel to the channel's position in the list when it is accepted;
         /// reads and writes use it as the row or slot of the caller's data arrays.
         /// </summary>
         public int DataIndex { get; set; }
         public bool Valid { get; set; }
         public ResourceType Type { get; set; }
         public GalsarenDaqController ControllerRef { get; set; }
         public ExtendedCiInfo ExtendedCiInfo { get; set; }
         public ExtendedAioInfo ExtendedAioInfo { get; set; }
      }

      /// <summary>
      /// Counter settings of a channel.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public class ExtendedCiInfo
      {
         /// <summary>
         /// Defaults describe a rising-edge up counter that counts edges, with time values in
         /// seconds, encoder values in ticks and a one-second measurement time.
         /// </summary>
         public ExtendedCiInfo()
         {
            MeasurementType = CounterMeasurement.CountEdges;
            EdgeDetection = CounterEdgeDetection.RisingEdge;
            CountDirection = CountDirection.CountUp;
            FrequencyUnits = FrequencyUnits.Hz;
            PeriodUnits = PeriodUnits.Seconds;
            PulseWidthUnits = PulseWidthUnits.Seconds;
            TimingModeUnits = TimingModeUnits.Seconds;
            EncoderUnits = EncoderUnits.Ticks;
            MeasurementTime = 1.0;
         }

         public CounterMeasurement MeasurementType { get; set; }
         public FrequencyUnits FrequencyUnits { get; set; }
         public PeriodUnits PeriodUnits { get; set; }
         public PulseWidthUnits PulseWidthUnits { get; set; }
         public TimingModeUnits TimingModeUnits { get; set; }
         public EncoderUnits EncoderUnits { get; set; }
         /// <summary>Measurement time in seconds.</summary>
         public double MeasurementTime { get; set; }
         /// <summary>
         /// Loaded into an encoder counter after a cast to uint, so only its low 32 bits are used.
         /// </summary>
         public long InitialCount { get; set; }
         public bool Configured { get; set; }
         public bool OutputOn { get; set; }
         public bool Recycle { get; set; }
         public bool RangeLimitOn { get; set; }
         public bool ClearOnRead { get; set; }
         public bool InvertGate { get; set; }
         public ulong MaxLimitReg { get; set; }
         public ulong MinLimitReg { get; set; }
         public ulong OutputVal0Reg { get; set; }
         public ulong OutputVal1Reg { get; set; }
         public CounterDebounceTime DebounceTime { get; set; }
         public CounterDebounceMode DebounceMode { get; set; }
         public CounterEdgeDetection EdgeDetection { get; set; }
         public MeasurementTickSizes MeasurementTickSize { get; set; }
         public int MapChannel { get; set; }
         public QuadratureDecodingType DecodingType { get; set; }
         public ZIndexMode ZIndexMode { get; set; }
         /// <summary>
         /// Used to turn counts into angles; zero or a negative value is treated as one pulse per
         /// revolution.
         /// </summary>
         public int PulsesPerRevolution { get; set; }
         public CountDirection CountDirection { get; set; }
         public GateFunction GateFunction { get; set; }
         public FrequencyGateFunction FrequencyGateFunction { get; set; }
         public PeriodGateFunction PeriodGateFunction { get; set; }
         public PulseWidthGateFunction PulseWidthGateFunction { get; set; }
      }

      /// <summary>
      /// Analog settings of a channel.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public class ExtendedAioInfo
      {
         public AnalogMeasurementType MeasurementType { get; set; }
         /// <summary>
         /// The level of a composite analog trigger must lie between these two limits of its
         /// trigger channel, limits included.
         /// </summary>
         public float RequestedLowerLimit { get; set; }
         public float RequestedUpperLimit { get; set; }
      }

      /// <summary>
      /// A channel group of a counter controller and the measurement its channels make.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public class GroupInfo
      {
         public GroupInfo(int groupNumber, CounterMeasurement measurement)
         {
            GroupNumber = groupNumber;
            Measurement = measurement;
         }

         public int GroupNumber { get; private set; }
         public CounterMeasurement Measurement { get; private set; }
      }

      /// <summary>
      /// Capabilities of one subsystem of a board.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public struct FunctionInfo
      {
         /// <summary>
         /// A subsystem counts as supported when this is above zero.
         /// </summary>
         public int numberOfChannels;
         public int numberOfRanges;
         /// <summary>
         /// Highest raw count of the subsystem's counter, read as unsigned, so the count range is
         /// maxCount + 1.
         /// </summary>
         public int maxCount;
         public int minBufferSize;
         public int packetSize;
         public int config;
         public int extClockOnlyFlags;
         public int minOutputSampleCount;
         public int winBufAllocSize;
         public int firstTcEnumValue;
         public float maxThroughput;
         public float maxHWPacedRate;
         public float minHWPacedRate;
         public float maxSWPacedRate;
         public float minSWPacedRate;
         public float baseClock;
         public bool extClockSupport;
         public bool triggerSupport;
         public bool basicDigitalEdgeTriggerSupport;
         public bool basicDigitalLevelTriggerSupport;
         public bool basicAnalogEdgeTriggerSupport;
         public bool gatedDigitalLevelTriggerSupport;
         public bool gatedAnalogLevelTriggerSupport;
         public bool gatedAnalogHysteresisTriggerSupport;
         public bool gatedAnalogWindowTriggerSupport;
         /// <summary>
         /// Without it, every composite start or stop trigger type except None is rejected.
         /// </summary>
         public bool compositeTriggerSupport;
         public bool pretrigSupport;
         /// <summary>
         /// When set, the hardware-paced rate limits become the controller's scan-rate limits;
         /// otherwise the software-paced limits are used.
         /// </summary>
         public bool pacerSupport;
         public bool burstSupport;
         public bool simultSupport;
         public bool routingSupport;
         public bool dataReverse;
         public bool chanParityRequired;
         public bool contigMemoryRequired;
         public bool channelQueueSupport;
         public bool scaleQueueSupport;
         public bool individualScaleSupport;
         public bool dutyCycleSupport;
         /// <summary>
         /// Decides in which direction the difference between two raw counts is taken when virtual
         /// counts are built.
         /// </summary>
         public bool countUp;
         public bool configIsDiff;
         public bool singlePtConcurrentSupport;
         public bool sharedWithAnalogChannels;
         public bool programmableCounterEdgeSupport;
         public bool supportsAiAndTiRanges;
         public bool supportsHiResRate;
         public bool supportsTEDs;
         public bool queueRequiresContiguousChannels;
         public bool supportsSingleEnded;
         public bool supportsDifferential;
         public bool individualChannelConfigSupport;
         public bool basicDigitalPatternTriggerSupport;
         public bool basicAnalogSlopeTriggerSupport;
      }

      /// <summary>
      /// One resource (channel, port, range) of a board.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public struct ResourceInfo
      {
         public int deviceID;
         /// <summary>
         /// Compared with ChannelInfo.Channel, together with deviceID and type, to decide whether a
         /// channel exists on the board.
         /// </summary>
         public int code;
         public int mask;
         public ResourceType type;
         public string name;
         public float lowerLimit;
         public float upperLimit;
         public bool bitwiseConfigurable;
         public bool compositeChannel;
         public bool compositeTrigger;
         public bool extClock;
      }

      /// <summary>
      /// Clock limits of the counter outputs of a board, per channel.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
      public struct CounterOutputClockInfo
      {
         public float[] coBaseClock;
         public float[] coMinHWPacedRate;
         public float[] coMaxHWPacedRate;
      }
   }
}
