/*
 * Writes the analog output channels of one board, either on demand or from queued scans that the
 * base class's software pacing sends out. Each channel gets the narrowest output range that fits
 * its requested limits, so ProcessChannels must run before Start.
 */
namespace ULx
{
   /// <summary>
   /// Analog output: single writes, and software-paced output runs fed with SetNextScanData.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class AoDaqController : GalsarenDaqController
   {
      /// <summary>
      /// Range per channel, in channelInfoList order. WriteScan uses 1 for indexes past its end.
      /// </summary>
      private int[] channelRanges = new int[0];

      public AoDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.FT_DAC)
      {
      }

      protected override bool IsOutput
      {
         get { return true; }
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         AddCheckedChannel(channelInfo, true, GalsarenDaq.ResourceType.AO_CHAN);
      }

      public override void ProcessChannels()
      {
         base.ProcessChannels();
         // Asks for range codes with the flag set to true, where the input controllers pass false,
         // and reuses the input controller's selection rule.
         int[] ranges = DaqDevInfoApi.Instance.GetRangeCodes(deviceID, true);
         channelRanges = new int[channelInfoList.Count];
         for (int i = 0; i < channelInfoList.Count; i++)
         {
            channelRanges[i] = AiDaqController.SelectRange(ranges, channelInfoList[i].ExtendedAioInfo.RequestedLowerLimit, channelInfoList[i].ExtendedAioInfo.RequestedUpperLimit);
         }
      }

      /// <summary>Starts output from the queued data, paced in software.</summary>
      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            StartSoftwarePacedOutput(scanRate);
         }
      }

      /// <summary>
      /// Writes the channels in list order and stops at the first driver error. Channels earlier in
      /// the same scan already hold their new values by then.
      /// </summary>
      protected override int WriteScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            int range = i < channelRanges.Length ? channelRanges[i] : 1;
            int result = CbwApi.Instance.VOut(deviceID, channelInfoList[i].Channel, range, (float)scan[i]);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return result;
            }
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }
   }
}
