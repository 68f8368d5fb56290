/*
 * Translates values between the hardware layer's own enums and types and those of the UlApi
 * interop layer and the ULx library, in both directions. Most conversions are switch statements.
 * Three are plain numeric casts between enums. The analog input range pair instead reads one
 * two-way table, which the static constructor fills once by running ConvertFromULRangeInternal
 * over every EnumADRanges value. Values that a method does not map are handled in one of three
 * ways: the two trigger-mode methods that return nullable results give null, several methods
 * throw, and the counter, thermocouple and unit methods fall back to a fixed default. Several
 * pairs are therefore not exact inverses, so a value can change on a round trip.
 */
namespace RentaZa.DAQami.Hal.UL
{
    using System;

    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.Enums;
    using static RentaZa.DAQami.Hal.UL.Interop.UlApi;
    using RentaZa.DAQami.Shared.Collections;

    using UlApi = RentaZa.DAQami.Hal.UL.Interop.UlApi;
    using TempSensorType = RentaZa.DAQami.Hal.Enums.TempSensorType;

    /// <summary>
    /// Stateless apart from the range table, which is written only during static construction and
    /// only read afterwards.
    /// </summary>
    public static class ULTypeConverter
    {
        /// <summary>
        /// Range table keyed both ways, from Range to EnumADRanges and back. ConvertToULRange and
        /// ConvertFromULRange both read it, so the two directions cannot drift apart.
        /// </summary>
        static TwoWayDictionary<Range, EnumADRanges> _rangeDictionary;

        /// <summary>
        /// Runs once, before any static member is first used. If ConvertFromULRangeInternal throws
        /// for some EnumADRanges value, the exception surfaces as a type initialization failure,
        /// and every conversion in this class then fails, not only the range conversions.
        /// </summary>
        static ULTypeConverter()
        {
            // The table must exist before BuildRangeDictionary adds to it; reversing these two
            // steps would dereference a null field.
            _rangeDictionary = new TwoWayDictionary<Range, EnumADRanges>();
            BuildRangeDictionary();
        }
        /// <summary>
        /// Builds the table from the switch in ConvertFromULRangeInternal, so that switch is the
        /// single place where range limits are defined.
        /// </summary>
        private static void BuildRangeDictionary()
        {
            // Enum.GetValues yields every declared member. Any member added to EnumADRanges
            // without a matching case reaches the default throw during construction.
            foreach (EnumADRanges ulRange in Enum.GetValues(typeof(EnumADRanges)))
            {
                // For example, UNI4V produces Range(0.0, 4.096, Volts), which is then stored
                // against UNI4V in both directions.
                Range range = ConvertFromULRangeInternal(ulRange);
                _rangeDictionary.Add(range, ulRange);
            }
        }

        /// <summary>
        /// Maps only the ten analog gate and trigger kinds. Any other TriggerTypes value, such as
        /// GATE_HIGH or TRIG_POS_EDGE, gives null rather than an exception, so a caller can test
        /// the result for null to see whether the trigger is an analog one.
        /// </summary>
        public static AnalogTriggerMode? ConvertToAnalogTriggerMode(TriggerTypes triggerMode)
        {
            switch (triggerMode)
            {
                case TriggerTypes.GATE_NEG_HYS:
                    return AnalogTriggerMode.GateNegHys;
                case TriggerTypes.GATE_POS_HYS:
                    return AnalogTriggerMode.GatePosHys;
                case TriggerTypes.GATE_ABOVE:
                    return AnalogTriggerMode.GateAbove;
                case TriggerTypes.GATE_BELOW:
                    return AnalogTriggerMode.GateBelow;
                case TriggerTypes.GATE_IN_WINDOW:
                    return AnalogTriggerMode.GateInWindow;
                case TriggerTypes.GATE_OUT_WINDOW:
                    return AnalogTriggerMode.GateOutWindow;
                case TriggerTypes.TRIGABOVE:
                    return AnalogTriggerMode.TrigAbove;
                case TriggerTypes.TRIGBELOW:
                    return AnalogTriggerMode.TrigBelow;
                case TriggerTypes.TRIG_RISING:
                    return AnalogTriggerMode.TrigRising;
                case TriggerTypes.TRIG_FALLING:
                    return AnalogTriggerMode.TrigFalling;
                default:
                    // The explicit cast is needed so the switch can return null as the nullable
                    // result type.
                    return (AnalogTriggerMode?)null;
            }
        }

        /// <summary>
        /// Exact inverse of ConvertToAnalogTriggerMode for all ten modes. A value outside them
        /// throws instead of returning a fallback.
        /// </summary>
        public static TriggerTypes ConvertFromAnalogTriggerMode(AnalogTriggerMode triggerMode)
        {
            switch (triggerMode)
            {
                case AnalogTriggerMode.GateNegHys:
                    return TriggerTypes.GATE_NEG_HYS;
                case AnalogTriggerMode.GatePosHys:
                    return TriggerTypes.GATE_POS_HYS;
                case AnalogTriggerMode.GateAbove:
                    return TriggerTypes.GATE_ABOVE;
                case AnalogTriggerMode.GateBelow:
                    return TriggerTypes.GATE_BELOW;
                case AnalogTriggerMode.GateInWindow:
                    return TriggerTypes.GATE_IN_WINDOW;
                case AnalogTriggerMode.GateOutWindow:
                    return TriggerTypes.GATE_OUT_WINDOW;
                case AnalogTriggerMode.TrigAbove:
                    return TriggerTypes.TRIGABOVE;
                case AnalogTriggerMode.TrigBelow:
                    return TriggerTypes.TRIGBELOW;
                case AnalogTriggerMode.TrigRising:
                    return TriggerTypes.TRIG_RISING;
                case AnalogTriggerMode.TrigFalling:
                    return TriggerTypes.TRIG_FALLING;
                default:
                    // Reached only by an AnalogTriggerMode value with no case above, for example a
                    // number cast into the enum.
                    throw new InvalidOperationException("Unknown AnalogTriggerMode");
            }
        }

        /// <summary>
        /// Covers the digital gate, level, edge and pattern kinds. Analog kinds such as TRIGABOVE
        /// give null, mirroring ConvertToAnalogTriggerMode.
        /// </summary>
        public static DigitalTriggerMode? ConvertToDigitalTriggerMode(TriggerTypes triggerMode)
        {
            switch (triggerMode)
            {
                case TriggerTypes.GATE_HIGH:
                    return DigitalTriggerMode.GateHigh;
                case TriggerTypes.GATE_LOW:
                    return DigitalTriggerMode.GateLow;
                case TriggerTypes.TRIG_HIGH:
                    return DigitalTriggerMode.High;
                case TriggerTypes.TRIG_LOW:
                    return DigitalTriggerMode.Low;
                case TriggerTypes.TRIG_POS_EDGE:
                    return DigitalTriggerMode.PositiveEdge;
                case TriggerTypes.TRIG_NEG_EDGE:
                    return DigitalTriggerMode.NegativeEdge;
                case TriggerTypes.TRIG_PATTERN_EQ:
                    return DigitalTriggerMode.PatternEquals;
                case TriggerTypes.TRIG_PATTERN_NE:
                    return DigitalTriggerMode.PatternNotEquals;
                case TriggerTypes.TRIG_PATTERN_ABOVE:
                    return DigitalTriggerMode.PatternAbove;
                case TriggerTypes.TRIG_PATTERN_BELOW:
                    return DigitalTriggerMode.PatternBelow;
                default:
                    // Null here means the TriggerTypes value is not one of the ten digital kinds
                    // listed.
                    return (DigitalTriggerMode?)null;
            }
        }

        /// <summary>
        /// Maps back only six of the ten modes that ConvertToDigitalTriggerMode can produce.
        /// PatternEquals, PatternNotEquals, PatternAbove and PatternBelow reach the default branch
        /// and throw.
        /// </summary>
        public static TriggerTypes ConvertFromDigitalTriggerMode(DigitalTriggerMode triggerMode)
        {
            switch (triggerMode)
            {
                case DigitalTriggerMode.PositiveEdge:
                    return TriggerTypes.TRIG_POS_EDGE;
                case DigitalTriggerMode.NegativeEdge:
                    return TriggerTypes.TRIG_NEG_EDGE;
                case DigitalTriggerMode.High:
                    return TriggerTypes.TRIG_HIGH;
                case DigitalTriggerMode.Low:
                    return TriggerTypes.TRIG_LOW;
                case DigitalTriggerMode.GateHigh:
                    return TriggerTypes.GATE_HIGH;
                case DigitalTriggerMode.GateLow:
                    return TriggerTypes.GATE_LOW;
                // Any mode without a case above, including the four pattern modes, ends here.
                default:
                    throw new InvalidOperationException("Unknown DigitalTriggerMode");
            }
        }

        /// <summary>
        /// Numeric cast with no check. The underlying value passes through unchanged, even when it
        /// names no member of InterfaceType.
        /// </summary>
        public static InterfaceType ConvertFromUlDaqDeviceInterface(DaqDeviceInterface type)
        {
            // C# permits this cast for any value, so an undefined number is returned as is rather
            // than rejected.
            return (InterfaceType)type;
        }
        /// <summary>
        /// Reverse numeric cast. It carries the same unchecked behaviour as
        /// ConvertFromUlDaqDeviceInterface.
        /// </summary>
        public static DaqDeviceInterface ConvertToUlDaqDeviceInterface(InterfaceType type)
        {
            return (DaqDeviceInterface)type;
        }
        /// <summary>
        /// Also a direct numeric cast. It works as a translation only where the two enums use the
        /// same numbers for the same meaning.
        /// </summary>
        public static ULResourceType ConvertFromMccDaqResourceType(ULx.GalsarenDaq.ResourceType resourceType)
        {
            return (ULResourceType)resourceType;
        }

        /// <summary>
        /// One-to-one mapping of the four sensor kinds. Any other value throws rather than picking
        /// a default.
        /// </summary>
        public static TempSensorType ConvertFromULTempSensorType(UlApi.TempSensorType sensorType)
        {
            switch (sensorType)
            {
                case UlApi.TempSensorType.RTD:
                    return TempSensorType.RTD;
                case UlApi.TempSensorType.THERMISTOR:
                    return TempSensorType.Thermistor;
                case UlApi.TempSensorType.THERMOCOUPLE:
                    return TempSensorType.Thermocouple;
                case UlApi.TempSensorType.SEMICONDUCTOR:
                    return TempSensorType.Semiconductor;
                default:
                    throw new InvalidOperationException("Unknown temp sensor type");
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULTempSensorType. The four kinds survive a round trip unchanged.
        /// </summary>
        public static UlApi.TempSensorType ConvertToULTempSensorType(TempSensorType sensorType)
        {
            switch (sensorType)
            {
                case TempSensorType.Thermocouple:
                    return UlApi.TempSensorType.THERMOCOUPLE;
                case TempSensorType.RTD:
                    return UlApi.TempSensorType.RTD;
                case TempSensorType.Thermistor:
                    return UlApi.TempSensorType.THERMISTOR;
                case TempSensorType.Semiconductor:
                    return UlApi.TempSensorType.SEMICONDUCTOR;
                default:
                    throw new InvalidOperationException("Unknown temp sensor type");
            }
        }


        /// <summary>
        /// Looks the Range up in the static table. It succeeds only if the table treats the
        /// argument as equal to a Range built in ConvertFromULRangeInternal, so the limits and unit
        /// must match. For example, (-10.0, 10.0, Volts) gives BIP10V.
        /// </summary>
        public static UlApi.EnumADRanges ConvertToULRange(Range range)
        {
            EnumADRanges ulRange;

            // TryGetValue keeps a missing key from throwing inside the table. The method raises
            // its own InvalidOperationException instead.
            if (_rangeDictionary.TryGetValue(range, out ulRange))
                return ulRange;
            else
                throw new InvalidOperationException("Unknown range");
        }

        /// <summary>
        /// Reverse lookup through the same table. It gives the Range that
        /// ConvertFromULRangeInternal built, for example BIP312PT5E_3V gives -0.3125 to 0.3125
        /// Volts.
        /// </summary>
        public static Range ConvertFromULRange(EnumADRanges ulRange)
        {
            Range range = default(Range);

            // A value missing from the table throws. This can only happen for a number that is not
            // a declared EnumADRanges member, because construction would already have failed on
            // any declared member without a case.
            if (_rangeDictionary.TryGetValue(ulRange, out range))
                return range;
            else
                throw new InvalidOperationException("Unknown range");
        }

        /// <summary>
        /// Source of every range limit in the table. Each case states the span as lower limit,
        /// upper limit and unit: bipolar voltage ranges run from -X to +X Volts, unipolar ones from
        /// 0 to X Volts, and the current ranges use MilliAmps. It is private because callers go
        /// through the table instead.
        /// </summary>
        private static Range ConvertFromULRangeInternal(EnumADRanges ulRange)
        {
            switch (ulRange)
            {
                case EnumADRanges.BIP5V:
                    return new Range(-5.0, 5.0, Units.Volts);
                case EnumADRanges.BIP10V:
                    return new Range(-10.0, 10.0, Units.Volts);
                case EnumADRanges.BIP2PT5V:
                    return new Range(-2.5, 2.5, Units.Volts);
                case EnumADRanges.BIP1PT25V:
                    return new Range(-1.25, 1.25, Units.Volts);
                case EnumADRanges.BIP1V:
                    return new Range(-1.0, 1.0, Units.Volts);
                // The member name encodes milli-volts, so 625.0E-3 V gives ±0.625 V. The
                // neighbouring BIPxxxPT0E_3V cases follow the same scaling.
                case EnumADRanges.BIP625PT0E_3V:
                    return new Range(-.625, .625, Units.Volts);
                case EnumADRanges.BIP500PT0E_3V:
                    return new Range(-.5, .5, Units.Volts);
                case EnumADRanges.BIP100PT0E_3V:
                    return new Range(-.1, .1, Units.Volts);
                case EnumADRanges.BIP50PT0E_3V:
                    return new Range(-.05, .05, Units.Volts);
                case EnumADRanges.BIP10PT0E_3V:
                    return new Range(-.01, .01, Units.Volts);
                case EnumADRanges.BIP5PT0E_3V:
                    return new Range(-.005, .005, Units.Volts);
                case EnumADRanges.BIP1PT67V:
                    return new Range(-1.67, 1.67, Units.Volts);
                case EnumADRanges.BIPPT25V:
                    return new Range(-.25, .25, Units.Volts);
                case EnumADRanges.BIP200PT0E_3V:
                    return new Range(-.2, .2, Units.Volts);
                case EnumADRanges.BIP2V:
                    return new Range(-2.0, 2.0, Units.Volts);
                case EnumADRanges.BIP20V:
                    return new Range(-20.0, 20.0, Units.Volts);
                case EnumADRanges.BIP4V:
                    return new Range(-4.0, 4.0, Units.Volts);
                case EnumADRanges.BIP312PT5E_3V:
                    return new Range(-.3125, .3125, Units.Volts);
                case EnumADRanges.BIP156PT25E_3V:
                    return new Range(-0.15625, 0.15625, Units.Volts);
                case EnumADRanges.BIP78PT125E_3V:
                    return new Range(-0.078125, 0.078125, Units.Volts);
                case EnumADRanges.BIP60V:
                    return new Range(-60, 60, Units.Volts);
                case EnumADRanges.BIP15V:
                    return new Range(-15, 15, Units.Volts);
                case EnumADRanges.BIP125PT0E_3V:
                    return new Range(-0.125, 0.125, Units.Volts);
                case EnumADRanges.BIP30V:
                    return new Range(-30, 30, Units.Volts);
                case EnumADRanges.UNI10V:
                    return new Range(0.0, 10.0, Units.Volts);
                case EnumADRanges.UNI5V:
                    return new Range(0.0, 5.0, Units.Volts);
                case EnumADRanges.UNI2PT5V:
                    return new Range(0.0, 2.5, Units.Volts);
                case EnumADRanges.UNI2V:
                    return new Range(0.0, 2.0, Units.Volts);
                case EnumADRanges.UNI1PT25V:
                    return new Range(0.0, 1.25, Units.Volts);
                case EnumADRanges.UNI1V:
                    return new Range(0.0, 1.0, Units.Volts);
                case EnumADRanges.UNIPT1V:
                    return new Range(0.0, .1, Units.Volts);
                case EnumADRanges.UNIPT01V:
                    return new Range(0.0, .01, Units.Volts);
                case EnumADRanges.UNIPT02V:
                    return new Range(0.0, .02, Units.Volts);
                case EnumADRanges.UNI1PT67V:
                    return new Range(0.0, 1.67, Units.Volts);
                case EnumADRanges.UNIPT5V:
                    return new Range(0.0, .5, Units.Volts);
                case EnumADRanges.UNIPT25V:
                    return new Range(0.0, .25, Units.Volts);
                case EnumADRanges.UNIPT2V:
                    return new Range(0.0, .2, Units.Volts);
                case EnumADRanges.UNIPT05V:
                    return new Range(0.0, .05, Units.Volts);
                case EnumADRanges.UNI4V:
                    // Unlike the other UNI cases, the upper limit here is 4.096 V rather than the
                    // whole number in the member name.
                    return new Range(0.0, 4.096, Units.Volts);
                case EnumADRanges.MA4TO20:
                    return new Range(4.0, 20.0, Units.MilliAmps);
                case EnumADRanges.MA2TO10:
                    return new Range(2.0, 10.0, Units.MilliAmps);
                case EnumADRanges.MA1TO5:
                    return new Range(1.0, 5.0, Units.MilliAmps);
                case EnumADRanges.MAPT5TO2PT5:
                    return new Range(.5, 2.5, Units.MilliAmps);
                case EnumADRanges.MA0TO20:
                    return new Range(0.0, 20.0, Units.MilliAmps);

                // BIPPT025AMPS is the only bipolar current range. Its limits are written here as
                // -25 to 25 in the MilliAmps unit.
                case EnumADRanges.BIPPT025AMPS:
                    return new Range(-25.0, 25.0, Units.MilliAmps);
                // Any EnumADRanges member without a case lands here. It throws during static
                // construction, so a new enum member needs a case above.
                default:
                    throw new InvalidOperationException("Unexpected range");
            }
        }


        /// <summary>
        /// Maps the ten thermocouple letters one to one. An unmapped value silently becomes J
        /// instead of throwing.
        /// </summary>
        public static ThermocoupleType ConvertFromULTcType(EnumThermocoupleTypes tcType)
        {
            switch (tcType)
            {
                case EnumThermocoupleTypes.J:
                    return ThermocoupleType.J;
                case EnumThermocoupleTypes.K:
                    return ThermocoupleType.K;
                case EnumThermocoupleTypes.T:
                    return ThermocoupleType.T;
                case EnumThermocoupleTypes.E:
                    return ThermocoupleType.E;
                case EnumThermocoupleTypes.R:
                    return ThermocoupleType.R;
                case EnumThermocoupleTypes.S:
                    return ThermocoupleType.S;
                case EnumThermocoupleTypes.B:
                    return ThermocoupleType.B;
                case EnumThermocoupleTypes.N:
                    return ThermocoupleType.N;
                case EnumThermocoupleTypes.N14:
                    return ThermocoupleType.N14;
                case EnumThermocoupleTypes.N28:
                    return ThermocoupleType.N28;
                default:
                    // Fallback to J, so bad input still produces a usable sensor type.
                    return ThermocoupleType.J;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULTcType. It falls back to J in the same way, so an unknown value
        /// in either direction comes out as J.
        /// </summary>
        public static EnumThermocoupleTypes ConvertToULTcType(ThermocoupleType tcType)
        {
            switch (tcType)
            {
                case ThermocoupleType.J:
                    return EnumThermocoupleTypes.J;
                case ThermocoupleType.K:
                    return EnumThermocoupleTypes.K;
                case ThermocoupleType.T:
                    return EnumThermocoupleTypes.T;
                case ThermocoupleType.E:
                    return EnumThermocoupleTypes.E;
                case ThermocoupleType.R:
                    return EnumThermocoupleTypes.R;
                case ThermocoupleType.S:
                    return EnumThermocoupleTypes.S;
                case ThermocoupleType.B:
                    return EnumThermocoupleTypes.B;
                case ThermocoupleType.N:
                    return EnumThermocoupleTypes.N;
                case ThermocoupleType.N14:
                    return EnumThermocoupleTypes.N14;
                case ThermocoupleType.N28:
                    return EnumThermocoupleTypes.N28;
                default:
                    return EnumThermocoupleTypes.J;
            }
        }

        /// <summary>
        /// Up and Down map directly. Any other value becomes CountUp, matching the fallback in
        /// ConvertToULxCountDirection.
        /// </summary>
        public static CounterCountDirection ConvertFromULxCountDirection(ULx.CountDirection direction)
        {
            switch (direction)
            {
                case ULx.CountDirection.Up:
                    return CounterCountDirection.CountUp;
                case ULx.CountDirection.Down:
                    return CounterCountDirection.CountDown;
                default:
                    return CounterCountDirection.CountUp;
            }
        }

        /// <summary>
        /// Both directions default to counting up, so an unmapped value stays consistent across a
        /// round trip.
        /// </summary>
        public static ULx.CountDirection ConvertToULxCountDirection(CounterCountDirection direction)
        {
            switch (direction)
            {
                case CounterCountDirection.CountUp:
                    return ULx.CountDirection.Up;
                case CounterCountDirection.CountDown:
                    return ULx.CountDirection.Down;
                default:
                    return ULx.CountDirection.Up;
            }
        }

        /// <summary>
        /// Falling is both a direct mapping and the fallback, so an unknown edge reads as Falling.
        /// </summary>
        public static CounterStartEdgeDetection ConvertFromULxCounterEdgeDetection(ULx.CounterEdgeDetection edge)
        {
            switch (edge)
            {
                case ULx.CounterEdgeDetection.Falling:
                    return CounterStartEdgeDetection.Falling;
                case ULx.CounterEdgeDetection.Rising:
                    return CounterStartEdgeDetection.Rising;
                default:
                    return CounterStartEdgeDetection.Falling;
            }
        }

        /// <summary>
        /// Mirror of ConvertFromULxCounterEdgeDetection, with the same Falling fallback.
        /// </summary>
        public static ULx.CounterEdgeDetection ConvertToULxCounterEdgeDetection(CounterStartEdgeDetection edge)
        {
            switch (edge)
            {
                case CounterStartEdgeDetection.Falling:
                    return ULx.CounterEdgeDetection.Falling;
                case CounterStartEdgeDetection.Rising:
                    return ULx.CounterEdgeDetection.Rising;
                default:
                    return ULx.CounterEdgeDetection.Falling;
            }
        }

        /// <summary>
        /// Gate polarity is renamed: ULx Low means NonInverted and High means Inverted. Any other
        /// value is treated as NonInverted.
        /// </summary>
        public static CounterTimingModeGatingMode ConvertFromULxTimingModeGatingMode(ULx.TimingModeGatingMode gateMode)
        {
            switch (gateMode)
            {
                case ULx.TimingModeGatingMode.Low:
                    return CounterTimingModeGatingMode.NonInverted;
                case ULx.TimingModeGatingMode.High:
                    return CounterTimingModeGatingMode.Inverted;
                default:
                    return CounterTimingModeGatingMode.NonInverted;
            }
        }

        /// <summary>
        /// Inverse mapping, NonInverted to Low and Inverted to High. The fallback is Low, which
        /// corresponds to NonInverted.
        /// </summary>
        public static ULx.TimingModeGatingMode ConvertToULxTimingModeGatingMode(CounterTimingModeGatingMode gateMode)
        {
            switch (gateMode)
            {
                case CounterTimingModeGatingMode.NonInverted:
                    return ULx.TimingModeGatingMode.Low;
                case CounterTimingModeGatingMode.Inverted:
                    return ULx.TimingModeGatingMode.High;
                default:
                    return ULx.TimingModeGatingMode.Low;
            }
        }

        /// <summary>
        /// Event gate has the widest set. Ctr0 to Ctr3 correspond in order to GateCounter,
        /// TriggerCounter, CountDirection and ClearCount, and anything else is Disabled.
        /// </summary>
        public static CounterGateFunction ConvertFromULxEventGateFunction(ULx.GateFunction edge)
        {
            switch (edge)
            {
                case ULx.GateFunction.Disabled:
                    return CounterGateFunction.Disabled;
                case ULx.GateFunction.Ctr0:
                    return CounterGateFunction.GateCounter;
                case ULx.GateFunction.Ctr1:
                    return CounterGateFunction.TriggerCounter;
                case ULx.GateFunction.Ctr2:
                    return CounterGateFunction.CountDirection;
                case ULx.GateFunction.Ctr3:
                    return CounterGateFunction.ClearCount;
                default:
                    return CounterGateFunction.Disabled;
            }
        }

        /// <summary>
        /// The frequency gate has only Disabled and Ctr0. Ctr0 becomes GateCounter, and any other
        /// value is Disabled.
        /// </summary>
        public static CounterGateFunction ConvertFromULxFrequencyGateFunction(ULx.FrequencyGateFunction frequency)
        {
            switch (frequency)
            {
                case ULx.FrequencyGateFunction.Disabled:
                    return CounterGateFunction.Disabled;
                case ULx.FrequencyGateFunction.Ctr0:
                    return CounterGateFunction.GateCounter;
                default:
                    return CounterGateFunction.Disabled;
            }
        }

        /// <summary>
        /// Same two-value scheme as the frequency gate: Ctr0 becomes GateCounter and everything
        /// else is Disabled.
        /// </summary>
        public static CounterGateFunction ConvertFromULxPeriodGateFunction(ULx.PeriodGateFunction period)
        {
            switch (period)
            {
                case ULx.PeriodGateFunction.Disabled:
                    return CounterGateFunction.Disabled;
                case ULx.PeriodGateFunction.Ctr0:
                    return CounterGateFunction.GateCounter;
                default:
                    return CounterGateFunction.Disabled;
            }
        }

        /// <summary>
        /// Same two-value scheme again, for the pulse width gate.
        /// </summary>
        public static CounterGateFunction ConvertFromULxPulseWidthGateFunction(ULx.PulseWidthGateFunction pulseWidth)
        {
            switch (pulseWidth)
            {
                case ULx.PulseWidthGateFunction.Disabled:
                    return CounterGateFunction.Disabled;
                case ULx.PulseWidthGateFunction.Ctr0:
                    return CounterGateFunction.GateCounter;
                default:
                    return CounterGateFunction.Disabled;
            }
        }

        /// <summary>
        /// Single reverse conversion for all four gate enums, chosen by T at run time. Each branch
        /// stores a value whose runtime type is exactly T, so the final unboxing cast succeeds. For
        /// example, with T as ULx.PeriodGateFunction, ClearCount has no case and returns
        /// PeriodGateFunction.Disabled.
        /// </summary>
        public static T ConvertToULxCounterGateFunction<T>(CounterGateFunction gateFunction) where T : struct, IConvertible
        {
            Type enumType = typeof(T);
            // Object holds whichever of the four enum types the chosen branch produces until it is
            // cast back to T.
            object retVal = null;

            // Type is compared with exact equality, so only these four ULx types are accepted.
            if (enumType == typeof(ULx.GateFunction))
            {
                // Only the event gate accepts all five CounterGateFunction values.
                switch (gateFunction)
                {
                    case CounterGateFunction.Disabled:
                        retVal = ULx.GateFunction.Disabled;
                        break;
                    case CounterGateFunction.GateCounter:
                        retVal = ULx.GateFunction.Ctr0;
                        break;
                    case CounterGateFunction.TriggerCounter:
                        retVal = ULx.GateFunction.Ctr1;
                        break;
                    case CounterGateFunction.CountDirection:
                        retVal = ULx.GateFunction.Ctr2;
                        break;
                    case CounterGateFunction.ClearCount:
                        retVal = ULx.GateFunction.Ctr3;
                        break;
                    default:
                        retVal = ULx.GateFunction.Disabled;
                        break;
                }
            }
            else if (enumType == typeof(ULx.FrequencyGateFunction))
            {
                // Only Disabled and GateCounter have frequency counterparts. TriggerCounter,
                // CountDirection and ClearCount fall back to Disabled.
                switch (gateFunction)
                {
                    case CounterGateFunction.Disabled:
                        retVal = ULx.FrequencyGateFunction.Disabled;
                        break;
                    case CounterGateFunction.GateCounter:
                        retVal = ULx.FrequencyGateFunction.Ctr0;
                        break;
                    default:
                        retVal = ULx.FrequencyGateFunction.Disabled;
                        break;
                }
            }
            else if (enumType == typeof(ULx.PeriodGateFunction))
            {
                // Period gate keeps the same two-value restriction as the frequency gate.
                switch (gateFunction)
                {
                    case CounterGateFunction.Disabled:
                        retVal = ULx.PeriodGateFunction.Disabled;
                        break;
                    case CounterGateFunction.GateCounter:
                        retVal = ULx.PeriodGateFunction.Ctr0;
                        break;
                    default:
                        retVal = ULx.PeriodGateFunction.Disabled;
                        break;
                }
            }
            else if (enumType == typeof(ULx.PulseWidthGateFunction))
            {
                // Pulse width gate keeps the same two-value restriction.
                switch (gateFunction)
                {
                    case CounterGateFunction.Disabled:
                        retVal = ULx.PulseWidthGateFunction.Disabled;
                        break;
                    case CounterGateFunction.GateCounter:
                        retVal = ULx.PulseWidthGateFunction.Ctr0;
                        break;
                    default:
                        retVal = ULx.PulseWidthGateFunction.Disabled;
                        break;
                }
            }
            else
                throw new ArgumentException("Unsupported gate function");

            // Unboxing requires the boxed type to equal T exactly. Storing a value of a different
            // enum in any branch would make this cast throw InvalidCastException.
            return (T)retVal;
        }

        /// <summary>
        /// Only Hertz and Ticks map. kHz, MHz or any other ULx unit becomes Hertz, so
        /// ConvertToULxFrequencyUnits(KiloHertz) followed by this method gives Hertz, not
        /// KiloHertz.
        /// </summary>
        public static Units ConvertFromULxFrequencyUnits(ULx.FrequencyUnits units)
        {
            switch (units)
            {
                case ULx.FrequencyUnits.Hertz:
                    return Units.Hertz;
                case ULx.FrequencyUnits.Ticks:
                    return Units.Ticks;
                default:
                    return Units.Hertz;
            }
        }

        /// <summary>
        /// Accepts four units, more than the reverse method returns. Any other Units value, for
        /// example Seconds, is sent as Hertz.
        /// </summary>
        public static ULx.FrequencyUnits ConvertToULxFrequencyUnits(Units units)
        {
            switch (units)
            {
                case Units.Hertz:
                    return ULx.FrequencyUnits.Hertz;
                case Units.KiloHertz:
                    return ULx.FrequencyUnits.kHz;
                case Units.MegaHertz:
                    return ULx.FrequencyUnits.MHz;
                case Units.Ticks:
                    return ULx.FrequencyUnits.Ticks;
                default:
                    return ULx.FrequencyUnits.Hertz;
            }
        }

        /// <summary>
        /// Maps seconds, milliseconds, microseconds and ticks one to one. Any other value becomes
        /// Seconds.
        /// </summary>
        public static Units ConvertFromULxPeriodUnits(ULx.PeriodUnits units)
        {
            switch (units)
            {
                case ULx.PeriodUnits.Seconds:
                    return Units.Seconds;
                case ULx.PeriodUnits.ms:
                    return Units.MilliSeconds;
                case ULx.PeriodUnits.us:
                    return Units.MicroSeconds;
                case ULx.PeriodUnits.Ticks:
                    return Units.Ticks;
                default:
                    return Units.Seconds;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULxPeriodUnits. A Units value outside the four time units, such as
        /// Hertz, becomes Seconds.
        /// </summary>
        public static ULx.PeriodUnits ConvertToULxPeriodUnits(Units units)
        {
            switch (units)
            {
                case Units.Seconds:
                    return ULx.PeriodUnits.Seconds;
                case Units.MilliSeconds:
                    return ULx.PeriodUnits.ms;
                case Units.MicroSeconds:
                    return ULx.PeriodUnits.us;
                case Units.Ticks:
                    return ULx.PeriodUnits.Ticks;
                default:
                    return ULx.PeriodUnits.Seconds;
            }
        }

        /// <summary>
        /// Same four-way time-unit mapping as the period units, with the same Seconds fallback.
        /// </summary>
        public static Units ConvertFromULxPulseWidthUnits(ULx.PulseWidthUnits units)
        {
            switch (units)
            {
                case ULx.PulseWidthUnits.Seconds:
                    return Units.Seconds;
                case ULx.PulseWidthUnits.ms:
                    return Units.MilliSeconds;
                case ULx.PulseWidthUnits.us:
                    return Units.MicroSeconds;
                case ULx.PulseWidthUnits.Ticks:
                    return Units.Ticks;
                default:
                    return Units.Seconds;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULxPulseWidthUnits. Unmapped Units values go to Seconds.
        /// </summary>
        public static ULx.PulseWidthUnits ConvertToULxPulseWidthUnits(Units units)
        {
            switch (units)
            {
                case Units.Seconds:
                    return ULx.PulseWidthUnits.Seconds;
                case Units.MilliSeconds:
                    return ULx.PulseWidthUnits.ms;
                case Units.MicroSeconds:
                    return ULx.PulseWidthUnits.us;
                case Units.Ticks:
                    return ULx.PulseWidthUnits.Ticks;
                default:
                    return ULx.PulseWidthUnits.Seconds;
            }
        }

        /// <summary>
        /// Timing mode uses the same four time units, with the same Seconds fallback.
        /// </summary>
        public static Units ConvertFromULxTimingModeUnits(ULx.TimingModeUnits units)
        {
            switch (units)
            {
                case ULx.TimingModeUnits.Seconds:
                    return Units.Seconds;
                case ULx.TimingModeUnits.ms:
                    return Units.MilliSeconds;
                case ULx.TimingModeUnits.us:
                    return Units.MicroSeconds;
                case ULx.TimingModeUnits.Ticks:
                    return Units.Ticks;
                default:
                    return Units.Seconds;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULxTimingModeUnits, defaulting to Seconds.
        /// </summary>
        public static ULx.TimingModeUnits ConvertToULxTimingModeUnits(Units units)
        {
            switch (units)
            {
                case Units.Seconds:
                    return ULx.TimingModeUnits.Seconds;
                case Units.MilliSeconds:
                    return ULx.TimingModeUnits.ms;
                case Units.MicroSeconds:
                    return ULx.TimingModeUnits.us;
                case Units.Ticks:
                    return ULx.TimingModeUnits.Ticks;
                default:
                    return ULx.TimingModeUnits.Seconds;
            }
        }

        /// <summary>
        /// Renames the five measurement kinds, for example PulseWidth to Pulse and TimingMode to
        /// Timing. Any other value becomes Events.
        /// </summary>
        public static CounterMeasurementSubType ConvertFromULxMeasurementType(ULx.CounterMeasurement units)
        {
            switch (units)
            {
                case ULx.CounterMeasurement.Event:
                    return CounterMeasurementSubType.Events;
                case ULx.CounterMeasurement.Frequency:
                    return CounterMeasurementSubType.Frequency;
                case ULx.CounterMeasurement.PulseWidth:
                    return CounterMeasurementSubType.Pulse;
                case ULx.CounterMeasurement.Period:
                    return CounterMeasurementSubType.Period;
                case ULx.CounterMeasurement.TimingMode:
                    return CounterMeasurementSubType.Timing;
                default:
                    return CounterMeasurementSubType.Events;
            }
        }

        /// <summary>
        /// Inverse of ConvertFromULxMeasurementType, with unknown values sent as Event.
        /// </summary>
        public static ULx.CounterMeasurement ConvertToULxMeasurementType(CounterMeasurementSubType units)
        {
            switch (units)
            {
                case CounterMeasurementSubType.Events:
                    return ULx.CounterMeasurement.Event;
                case CounterMeasurementSubType.Frequency:
                    return ULx.CounterMeasurement.Frequency;
                case CounterMeasurementSubType.Pulse:
                    return ULx.CounterMeasurement.PulseWidth;
                case CounterMeasurementSubType.Period:
                    return ULx.CounterMeasurement.Period;
                case CounterMeasurementSubType.Timing:
                    return ULx.CounterMeasurement.TimingMode;
                default:
                    return ULx.CounterMeasurement.Event;
            }
        }

        /// <summary>
        /// Handles only Differential and SingleEnded. Any other value throws ArgumentException
        /// rather than being given a default.
        /// </summary>
        public static RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode ConvertToULChannelMode(RentaZa.DAQami.Hal.Enums.ChannelMode value)
        {
            switch (value)
            {
                case RentaZa.DAQami.Hal.Enums.ChannelMode.Differential:
                    return RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode.Differential;
                case RentaZa.DAQami.Hal.Enums.ChannelMode.SingleEnded:
                    return RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode.SingleEnded;
                default:
                    throw new ArgumentException("Unsupported ChannelMode");
            }
        }

        /// <summary>
        /// Collapses two UL modes into one: SingleEnded and Grounded both become SingleEnded. A
        /// Grounded channel therefore comes back as SingleEnded after a round trip through
        /// ConvertToULChannelMode.
        /// </summary>
        public static RentaZa.DAQami.Hal.Enums.ChannelMode ConvertFromULChannelMode(RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode value)
        {
            switch (value)
            {
                case RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode.Differential:
                    return RentaZa.DAQami.Hal.Enums.ChannelMode.Differential;
                case RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode.SingleEnded:
                // Falls through to the SingleEnded return above it, because the case labels are
                // stacked with no statement between them.
                case RentaZa.DAQami.Hal.UL.Interop.UlApi.ChannelMode.Grounded:
                    return RentaZa.DAQami.Hal.Enums.ChannelMode.SingleEnded;
                default:
                    throw new ArgumentException("Unsupported ChannelMode");
            }
        }
    }
}
