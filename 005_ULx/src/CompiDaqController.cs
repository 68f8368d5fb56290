/*
 * Reads a mixed scan of analog (AI and TC), counter and digital-bit channels from one board, with
 * one call per channel. Reads happen on demand or through the base class's software pacing; there
 * is no hardware-paced path. ProcessChannels must run before Start, because it picks each
 * channel's range and zeroes every counter channel.
 */
namespace ULx
{
   /// <summary>
   /// Composite (DAQ) input: analog channels, counters and digital ports of one board in one
   /// scan, read one scan at a time (single reads or software pacing).
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class CompiDaqController : GalsarenDaqController
   {
      private int[] channelRanges = new int[0];

      public CompiDaqController(int deviceID)
         : base(deviceID, GalsarenDaq.FunctionType.Compi)
      {
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         // Devices without composite input support are rejected on every AddChannel call, with the
         // error left in ErrorCode and Status.
         if (!GalsarenDaq.IsCompositeInputDevice(deviceID))
         {
            ErrorCode = GalsarenDaq.ErrorInfo.ErrorCode.FunctionNotSupported;
            Status = GalsarenDaq.Status.Error;
            return;
         }
         // Passes false where the other controllers pass true, and accepts only the four
         // single-channel kinds listed.
         AddCheckedChannel(channelInfo, false,
            GalsarenDaq.ResourceType.SINGLE_CHANNEL_AI, GalsarenDaq.ResourceType.SINGLE_CHANNEL_TC,
            GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI, GalsarenDaq.ResourceType.SINGLE_BIT_DIO);
      }

      public override void ProcessChannels()
      {
         base.ProcessChannels();
         int[] ranges = DaqDevInfoApi.Instance.GetRangeCodes(deviceID, false);
         channelRanges = new int[channelInfoList.Count];
         for (int i = 0; i < channelInfoList.Count; i++)
         {
            GalsarenDaq.ChannelInfo ci = channelInfoList[i];
            // A range is computed for every channel, but only the analog branch of ReadScan uses
            // it.
            channelRanges[i] = AiDaqController.SelectRange(ranges, ci.ExtendedAioInfo.RequestedLowerLimit, ci.ExtendedAioInfo.RequestedUpperLimit);
            if (ci.Type == GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI)
            {
               // Counters of the scan count from zero.
               ErrorCode = ulSynchronizer.CClear(deviceID, ci.Channel);
               // A failing clear ends processing. The remaining channels keep range 0 and their
               // counters are not cleared.
               if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
               {
                  Status = GalsarenDaq.Status.Error;
                  return;
               }
            }
         }
      }

      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            StartSoftwarePacedInput(scanRate, numberOfScans);
         }
      }

      protected override int ReadScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            GalsarenDaq.ChannelInfo ci = channelInfoList[i];
            int result;
            if (ci.Type == GalsarenDaq.ResourceType.SINGLE_CHANNEL_CI)
            {
               int count = 0;
               result = ulSynchronizer.CIn(deviceID, ci.Channel, ref count);
               // The int count is reinterpreted as unsigned, so a value of −1 reads as 4294967295
               // rather than as a negative number.
               scan[i] = (uint)count;
            }
            else if (ci.Type == GalsarenDaq.ResourceType.SINGLE_BIT_DIO)
            {
               uint value;
               result = DigitalPorts.Read(deviceID, ci, out value);
               scan[i] = value;
            }
            else
            {
               float value = 0;
               // Both AI and TC channels take this analog branch, each with its own range.
               result = CbwApi.Instance.VIn(deviceID, ci.Channel, channelRanges[i], ref value);
               scan[i] = value;
            }
            // The error is checked after scan[i] is written, so a failed channel's slot holds
            // whatever the failing call produced.
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               return result;
            }
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }
   }
}
