namespace ULx
{
   /// <summary>
   /// Temperature inputs of a board. Readings come through the analog paths of AiDaqController;
   /// the controller accepts temperature channels only.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class TiDaqController : AiDaqController
   {
      public TiDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.FT_TRIGINPUT)
      {
      }

      protected override GalsarenDaq.ResourceType[] AcceptedTypes
      {
         get { return new[] { GalsarenDaq.ResourceType.ATRIG_CHAN }; }
      }
   }
}
