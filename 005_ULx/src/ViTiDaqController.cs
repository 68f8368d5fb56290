namespace ULx
{
   /// <summary>
   /// Voltage and temperature inputs of one board in one software-paced scan.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class ViTiDaqController : AiDaqController
   {
      public ViTiDaqController(int deviceID)
         : base(deviceID)
      {
         pacerOverride = true;
      }

      /// <summary>
      /// True when the board has a temperature channel with this number; it is returned in
      /// tempChannel.
      /// </summary>
      public override bool IsAiControllerTempChannel(int channel, ref int tempChannel)
      {
         foreach (GalsarenDaq.ResourceInfo info in resourceInfos)
         {
            if (info.deviceID == deviceID && info.type == GalsarenDaq.ResourceType.ATRIG_CHAN && info.code == channel)
            {
               tempChannel = channel;
               return true;
            }
         }
         return false;
      }
   }
}
