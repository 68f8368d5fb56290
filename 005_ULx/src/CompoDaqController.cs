/*
 * Writes a mixed scan of analog outputs and digital ports or bits on one board, with one call per
 * channel. Writes happen on demand or through the base class's software pacing. ProcessChannels
 * fills the per-channel ranges that WriteScan indexes directly, and ResolveDIOMethod sets every
 * digital channel to output.
 */
namespace ULx
{
   /// <summary>
   /// Composite (DAQ) output: analog channels and digital ports of one board written in one
   /// scan, as single writes or a software-paced output run.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CompoDaqController : GalsarenDaqController
   {
      private int[] channelRanges = new int[0];

      public CompoDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.Compo)
      {
      }

      protected override bool IsOutput
      {
         get { return true; }
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         // A board whose function info reports no channels is rejected, with the error left in
         // ErrorCode and Status.
         if (functionInfo.numberOfChannels == 0)
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
            Status = GalsarenDaq.Status.Error;
            return;
         }
         AddCheckedChannel(channelInfo, true, GalsarenDaq.ResourceType.AO_CHAN, GalsarenDaq.ResourceType.DIO_PORT, GalsarenDaq.ResourceType.DIO_CHAN);
      }

      public override void ProcessChannels()
      {
         base.ProcessChannels();
         int[] ranges = DaqDevInfoApi.Instance.GetRangeCodes(deviceID, true);
         channelRanges = new int[channelInfoList.Count];
         for (int i = 0; i < channelInfoList.Count; i++)
         {
            channelRanges[i] = AiDaqController.SelectRange(ranges, channelInfoList[i].ExtendedAioInfo.RequestedLowerLimit, channelInfoList[i].ExtendedAioInfo.RequestedUpperLimit);
         }
      }

      public override void ResolveDIOMethod()
      {
         // Every channel that is not analog, whether a port or a bit, is configured for the output
         // direction.
         ErrorCode = DigitalPorts.ConfigurePorts(deviceID, channelInfoList.FindAll(ci => ci.Type != GalsarenDaq.ResourceType.AO_CHAN), DiDaqController.DirectionOut);
      }

      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            StartSoftwarePacedOutput(scanRate);
         }
      }

      /// <summary>
      /// channelRanges[i] is indexed without a fallback, so ProcessChannels must have run for the
      /// current channel list.
      /// </summary>
      protected override int WriteScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            GalsarenDaq.ChannelInfo ci = channelInfoList[i];
            // Digital values are clamped at 0 and then cast to uint, which drops any fraction:
            // −0.5 becomes 0 and 3.7 becomes 3.
            int result = ci.Type == GalsarenDaq.ResourceType.AO_CHAN
               ? CbwApi.Instance.VOut(deviceID, ci.Channel, channelRanges[i], (float)scan[i])
               : DigitalPorts.Write(deviceID, ci, (uint)System.Math.Max(0, scan[i]));
            // Stops at the first failing channel; channels earlier in the same scan have already
            // been written.
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return result;
            }
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }
   }
}
