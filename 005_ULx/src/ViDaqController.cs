namespace ULx
{
   /// <summary>
   /// Voltage inputs of boards without a pacer (high-resolution converters): always software
   /// paced.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class ViDaqController : AiDaqController
   {
      public ViDaqController(int deviceID)
         : base(deviceID)
      {
         pacerOverride = true;
      }

      protected override GalsarenDaq.ResourceType[] AcceptedTypes
      {
         get { return new[] { GalsarenDaq.ResourceType.AD_CHAN }; }
      }
   }
}
