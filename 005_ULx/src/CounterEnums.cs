namespace ULx
{
   // Counter settings. Where 005 and 006 spell one meaning differently, the second spelling is a
   // second name for the same value.

   /// <summary>Counter measurement kinds, in the order the controllers' range tests rely on.</summary>
   public enum CounterMeasurement
   {
      CountEdges = 0,
      Event = CountEdges,
      Frequency = 1,
      Period = 2,
      PulseWidth = 3,
      Encoder = 4,
      Timing = 5,
      TimingMode = Timing
   }

   public enum FrequencyUnits
   {
      Hz = 0,
      Hertz = Hz,
      KHz = 1,
      kHz = KHz,
      MHz = 2,
      Ticks = 3
   }

   public enum PeriodUnits
   {
      Seconds = 0,
      MilliSeconds = 1,
      ms = MilliSeconds,
      MicroSeconds = 2,
      us = MicroSeconds,
      Ticks = 3,
      CounterTicks = Ticks
   }

   public enum PulseWidthUnits
   {
      Seconds = 0,
      MilliSeconds = 1,
      ms = MilliSeconds,
      MicroSeconds = 2,
      us = MicroSeconds,
      Ticks = 3,
      CounterTicks = Ticks
   }

   public enum TimingModeUnits
   {
      Seconds = 0,
      MilliSeconds = 1,
      ms = MilliSeconds,
      MicroSeconds = 2,
      us = MicroSeconds,
      Ticks = 3,
      CounterTicks = Ticks
   }

   /// <summary>Encoder output: raw ticks, or the angle in degrees.</summary>
   public enum EncoderUnits
   {
      Ticks = 0,
      Degrees = 1
   }

   public enum CountDirection
   {
      CountUp = 0,
      Up = CountUp,
      CountDown = 1,
      Down = CountDown
   }

   public enum CounterEdgeDetection
   {
      RisingEdge = 0,
      Rising = RisingEdge,
      FallingEdge = 1,
      Falling = FallingEdge
   }

   public enum GateFunction
   {
      None = 0,
      Disabled = None,
      TriggerHigh = 1,
      TriggerLow = 2,
      TriggerPositiveEdge = 3,
      TriggerNegativeEdge = 4,
      Ctr0 = 5,
      Ctr1 = 6,
      Ctr2 = 7,
      Ctr3 = 8
   }

   public enum FrequencyGateFunction
   {
      None = 0,
      Disabled = None,
      TriggerHigh = 1,
      Ctr0 = 2
   }

   public enum PeriodGateFunction
   {
      None = 0,
      Disabled = None,
      TriggerHigh = 1,
      Ctr0 = 2
   }

   public enum PulseWidthGateFunction
   {
      None = 0,
      Disabled = None,
      TriggerHigh = 1,
      Ctr0 = 2
   }

   /// <summary>Gating of a timing measurement; High counts while the gate is high.</summary>
   public enum TimingModeGatingMode
   {
      Low = 0,
      High = 1,
      WhileTriggerHigh = High,
      StopOnTriggerEdge = 2
   }

   /// <summary>Counter tick sizes, passed to the driver as their int value.</summary>
   public enum MeasurementTickSizes
   {
      CtrTick20Pt83ns = 0,
      CtrTick208Pt3ns = 1,
      CtrTick2083Pt3ns = 2,
      CtrTick20833Pt3ns = 3,
      CtrTick20ns = 11,
      CtrTick200ns = 12,
      CtrTick2000ns = 13
   }

   /// <summary>Size in bits of the virtual count kept across counter rollovers.</summary>
   public enum VirtualCounterSize
   {
      SixteenBits = 16,
      TwentyFourBits = 24,
      ThirtyTwoBits = 32
   }

   public enum ZIndexMode
   {
      Ignore = 0,
      LatchCounter = 1,
      ResetCounter = 2
   }

   public enum EncoderAngleReference
   {
      FromZero = 0,
      FromMaxCount = 1
   }

   /// <summary>Quadrature decoding; the controller passes 2 to the power of the value (1, 2, 4).</summary>
   public enum QuadratureDecodingType
   {
      X1 = 0,
      X2 = 1,
      X4 = 2
   }

   /// <summary>Debounce time of a scan counter, passed to the driver as its int value.</summary>
   public enum CounterDebounceTime
   {
      DebounceNone = 0
   }

   /// <summary>Debounce mode of a scan counter, passed to the driver as its int value.</summary>
   public enum CounterDebounceMode
   {
      TriggerAfterStable = 0
   }
}
