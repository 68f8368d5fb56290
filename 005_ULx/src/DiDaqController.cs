/*
 * Reads digital inputs, either whole ports or single bits, through DigitalPorts. AddChannel
 * registers a channel with the base class and then checks it against the DI port and bit resource
 * types. ResolveDIOMethod configures ports for input and records a driver failure in Status. Start
 * runs the base start and, only if no error was recorded, begins software-paced input. ReadScan
 * then fills one value per channel.
 */
namespace ULx
{
   /// <summary>
   /// Digital input: whole ports or single bits, read one scan at a time (single reads or
   /// software pacing).
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class DiDaqController : GalsarenDaqController
   {
      // Driver port directions.
      internal const int DirectionOut = 1;
      internal const int DirectionIn = 2;

      public DiDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.DiFunction)
      {
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         AddCheckedChannel(channelInfo, true, GalsarenDaq.ResourceType.DI_PORT, GalsarenDaq.ResourceType.DI_CHAN);
      }

      /// <summary>Ports that can be inputs or outputs are configured as inputs.</summary>
      public override void ResolveDIOMethod()
      {
         ErrorCode = DigitalPorts.ConfigurePorts(deviceID, channelInfoList, DirectionIn);
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            Status = GalsarenDaq.Status.Error;
         }
      }

      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         // Skips pacing when the base start or an earlier step left an error code.
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            StartSoftwarePacedInput(scanRate, numberOfScans);
         }
      }

      /// <summary>
      /// Stops at the first failing read and returns its code, leaving the later entries of scan
      /// unchanged. Port and bit values alike are stored as doubles.
      /// </summary>
      protected override int ReadScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            uint value;
            int result = DigitalPorts.Read(deviceID, channelInfoList[i], out value);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return result;
            }
            scan[i] = value;
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }
   }
}
