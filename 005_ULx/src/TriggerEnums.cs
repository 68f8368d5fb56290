/*
 * Named values for how controllers start and stop on triggers, and on which edge, slope, level or
 * sense; none of these enums carry behaviour.
 */
namespace ULx
{
   /// <summary>How a controller starts: no trigger, or a post trigger (Normal and Post are one mode).</summary>
   public enum TriggerMode
   {
      None = 0,
      NoneAsync = 1,
      Normal = 2,
      /// <summary>
      /// Post is an alias with the value 2, so Post and Normal compare equal and a switch cannot
      /// list both.
      /// </summary>
      Post = Normal,
      EXT_TTL_TRIG_ANY = 3
   }

   public enum BasicTriggerType
   {
      None = 0,
      /// <summary>
      /// Members after None take implicit values counting up, so Analog is 1 and DigitalLevel is 6;
      /// inserting a member renumbers those after it.
      /// </summary>
      Analog,
      AnalogSlope,
      Digital8,
      Digital4Pattern,
      DigitalEdge,
      DigitalLevel
   }

   public enum TriggerEdge
   {
      Rising = 0,
      Falling = 1
   }

   public enum TriggerSlope
   {
      Positive = 0,
      Negative = 1
   }

   public enum DigitalLevel
   {
      Low = 0,
      EqualTo = 1,
      NotEqualTo = 2
   }

   public enum AnalogSWTriggerSense
   {
      AboveLevel = 0,
      BelowLevel = 1
   }

   public enum AnalogHWTriggerSense
   {
      AboveLevel = 0,
      BelowLevel = 1
   }

   public enum DigitalPatternTriggerSense
   {
      AbovePattern = 0,
      BelowPattern = 1
   }

   public enum CounterChannelTriggerSense
   {
      AboveCount = 0,
      BelowCount = 1
   }

   public enum ExtTTLTriggerSense
   {
      RISING_EDGE = 0,
      RisingEdge = RISING_EDGE,
      FALLING_EDGE = 1,
      ABOVE_LEVEL = 2,
      BELOW_LEVEL = 3
   }

   public enum CompositeStartTriggerType
   {
      None = 0,
      AnalogHW = 1,
      AnalogSW = 2,
      DigitalPattern = 3,
      Counter = 4,
      EXTERNAL = 5
   }

   public enum CompositeStopTriggerType
   {
      /// <summary>
      /// Stop types keep the numbers of the matching start types (AnalogSW 2, DigitalPattern 3,
      /// Counter 4), so values 1 and 5 have no name here.
      /// </summary>
      None = 0,
      AnalogSW = 2,
      DigitalPattern = 3,
      Counter = 4
   }
}
