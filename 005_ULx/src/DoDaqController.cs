/*
 * Writes digital output for one board: AddChannel accepts whole DIO ports or single DIO bits,
 * ResolveDIOMethod switches configurable ports to output, and WriteScan sends one value per listed
 * channel through DigitalPorts.Write for SingleIO and for each scan of a software-paced Start run.
 */
namespace ULx
{
   /// <summary>
   /// Digital output: whole ports or single bits, single writes and software-paced output runs.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class DoDaqController : GalsarenDaqController
   {
      public DoDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.DoFunction)
      {
      }

      protected override bool IsOutput
      {
         get { return true; }
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         // Resource lookup is on, so the port or bit's Channel code must appear in the board's
         // resource table.
         AddCheckedChannel(channelInfo, true, GalsarenDaq.ResourceType.DIO_PORT, GalsarenDaq.ResourceType.DIO_CHAN);
      }

      /// <summary>Ports that can be inputs or outputs are configured as outputs.</summary>
      public override void ResolveDIOMethod()
      {
         // Ports of the list, and the ports of listed bits, are set to output only when they can
         // be either direction.
         ErrorCode = DigitalPorts.ConfigurePorts(deviceID, channelInfoList, DiDaqController.DirectionOut);
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            Status = GalsarenDaq.Status.Error;
         }
      }

      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            // The pacer starts only when base.Start set no error, such as an empty channel list.
            StartSoftwarePacedOutput(scanRate);
         }
      }

      protected override int WriteScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            // Negative values become 0 before the uint cast; a bit channel treats any non-zero
            // value as on.
            int result = DigitalPorts.Write(deviceID, channelInfoList[i], (uint)System.Math.Max(0, scan[i]));
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return result;
            }
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }
   }
}
