using System;

namespace ULx
{
   /// <summary>
   /// Device-level entry points and the records and codes shared by all controllers.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public static partial class GalsarenDaq
   {
      /// <summary>
      /// True when the board is known to the driver and reports composite (DAQ) input.
      /// </summary>
      public static bool IsCompositeInputDevice(int deviceID)
      {
         return DaqDevInfoApi.Instance.HasCompositeInput(deviceID);
      }

      /// <summary>
      /// True when the driver knows a board at this number. With refresh the board table is read
      /// again from the driver first.
      /// </summary>
      public static bool DeviceDetected(int deviceID, bool refresh)
      {
         return DaqDevInfoApi.Instance.GetProductId(deviceID, refresh) != 0;
      }

      /// <summary>
      /// The subsystem a controller drives; the values are the driver's I/O function codes where
      /// one exists (status and stop calls take them).
      /// </summary>
      public enum FunctionType
      {
         AiFunction = 1,
         FT_DAC = 2,
         DiFunction = 3,
         DoFunction = 4,
         Ctr = 5,
         Ci = Ctr,
         Compi = 6,
         Compo = 7,
         FT_TRIGINPUT = 8,
         Tmr = 9
      }

      /// <summary>
      /// Resource kinds; single-bit values kept member for member with 006's ULResourceType.
      /// Names used by different callers for one meaning share a value.
      /// </summary>
      public enum ResourceType
      {
         Device = 1,
         TriggerSource = 2,
         TrigRange = 4,
         AD_RANGE = 8,
         ATRIG_RANGE = 16,
         DA_RANGE = 32,
         AD_CHAN = 512,
         TeAnalog = AD_CHAN,
         ATRIG_CHAN = 1024,
         TeTemperature = ATRIG_CHAN,
         DI_CHAN = 2048,
         CEVENTCOUNTER = 4096,
         CiChannel = CEVENTCOUNTER,
         CounterInput = CEVENTCOUNTER,
         AO_CHAN = 8192,
         AoChannel = AO_CHAN,
         AnalogOutput = AO_CHAN,
         DIO_CHAN = 16384,
         DigitalBit = DIO_CHAN,
         CCOUNTER_CHAN = 32768,
         DI_PORT = 65536,
         DIO_PORT = 131072,
         Dout = DIO_PORT,
         DioPort = DIO_PORT,
         COMPOSITE = 262144,
         // Kinds of the members of a composite (DAQ) scan; they never appear in the resource table.
         SINGLE_CHANNEL_AI = 0x100000,
         SINGLE_CHANNEL_TC = 0x200000,
         SINGLE_CHANNEL_CI = 0x400000,
         SINGLE_BIT_DIO = 0x800000
      }

      /// <summary>
      /// Background status, with the driver's values (-1 error, 0 idle, 1 running).
      /// </summary>
      public enum Status
      {
         Error = -1,
         Idle = 0,
         Running = 1
      }

      /// <summary>
      /// Scan option bits passed to the driver.
      /// </summary>
      public static class Options
      {
         public const int Background = 0x1;
         public const int Continuous = 0x2;
         public const int ExtClock = 0x4;
         public const int NoClear = 0x8;
         public const int Ctr32Bit = 0x10;
         public const int ExtTrigger = 0x20;
      }

      /// <summary>
      /// Masks of the subsystems a board supports, tested with FunctionSupported.
      /// </summary>
      public static class SupportMask
      {
         public const int AiSupport = 0x1;
         public const int AoSupport = 0x2;
         public const int DiSupport = 0x4;
         public const int DoSupport = 0x8;
         public const int CiSupport = 0x10;
      }

      /// <summary>
      /// Digital trigger events passed to the driver's trigger set-up.
      /// </summary>
      public static class DigitalTriggerEvent
      {
         public const int DigitalBitAboveThreshold = 0;
         public const int DigitalBitBelowThreshold = 1;
         public const int DigitalBitRisingEdge = 6;
         public const int DigitalBitFallingEdge = 7;
      }

      /// <summary>
      /// Error codes of the controllers. Driver codes (below 3000) pass through unchanged; the
      /// library's own codes follow 006's ULxErrorCode numbering.
      /// </summary>
      public static class ErrorInfo
      {
         public static class ErrorCode
         {
            public const int NoErrors = 0;
            public const int BoardNumberInvalid = 1;
            public const int DeviceNotDetected = 3000;
            public const int ChannelListIsEmpty = 3001;
            public const int ChannelAlreadyAdded = 3002;
            public const int InvalidChannel = 3006;
            public const int BadConfigurationInfo = 3007;
            public const int NotImplementedForDeviceType = 3008;
            public const int MaxScanRateExceeded = 3010;
            public const int BadGroup = 3025;
            public const int PreTrigNotSupported = 3029;
            public const int InvalidMeasurementType = 3066;
            public const int InvalidFrequencyUnits = 3079;
            public const int InvalidPeriodUnits = 3080;
            public const int InvalidPulseWidthUnits = 3080;
            public const int InvalidTimingModeUnits = 3080;
            public const int UsbCtrGroup1OnlyInEncoderMode = 3082;
            public const int InvalidTriggerType = 3015;
            public const int InvalidValueForTriggerChannel = 3044;
            public const int TriggerChannelNotInChannelList = 3045;
            public const int InvalidValueForAnalogHWTriggerSense = 3036;
            public const int InvalidValueForAnalogSWTriggerSense = 3037;
            public const int InvalidValueForExtTTLTriggerSense = 3038;
            public const int InvalidValueForDigitalPatternTriggerSense = 3039;
            public const int InvalidValueForCounterChannelTriggerSense = 3040;
            public const int TriggerLevelGreaterThanChannelUpperLimit = 3054;
            public const int TriggerLevelLessThanChannelLowerLimit = 3055;
            public const int InvalidValueForCounterTriggerLevel = 3128;
            public const int CompositeTriggerNotSupportedByDevice = 3097;
            public const int DataUnderRunOccurred = 3098;
            public const int OutputBufferIsNullOrEmpty = 3101;
            public const int MeasurementTimeTooShort = 3106;
            public const int AnalogSingleNotSupported = 3109;
            public const int PrematureStop = 3115;
            public const int TimedOut = 187;
            public const int TimedOut_LoadCounter = 3115;
            public const int DataOverrun = 3123;
            public const int FunctionNotSupported = 3137;
         }
      }
   }
}
