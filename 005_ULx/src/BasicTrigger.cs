namespace ULx
{
   /// <summary>
   /// The start trigger of a controller: an analog level or slope, or a digital edge, level or
   /// pattern.
   /// </summary>
   public class BasicTrigger
   {
      public BasicTriggerType Type { get; set; }
      public TriggerSlope Slope { get; set; }
      public double AnalogLevel { get; set; }
      public TriggerSlope AnalogSlopeTriggerSlope { get; set; }
      public double AnalogSlopeTriggerLowLevel { get; set; }
      public double AnalogSlopeTriggerHighLevel { get; set; }
      public TriggerEdge Edge { get; set; }
      public DigitalLevel DigitalLevel { get; set; }
   }
}
