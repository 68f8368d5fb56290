namespace ULx
{
   /// <summary>
   /// The start and stop triggers of a composite (DAQ) input scan, validated by the controller
   /// that owns them.
   /// </summary>
   public class CompositeTrigger
   {
      internal CompositeTrigger(GalsarenDaqController daqController)
      {
         Start = new CompositeTriggerStart(daqController);
         Stop = new CompositeTriggerStop(daqController);
      }

      public CompositeTriggerStart Start { get; private set; }

      public CompositeTriggerStop Stop { get; private set; }
   }
}
