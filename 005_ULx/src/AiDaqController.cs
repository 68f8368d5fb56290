/*
 * Reads the analog input channels of one board in one of two ways: a driver background scan into a
 * circular native buffer, or one driver read per channel on the base class's software pacing.
 * ProcessChannels must run before Start, because it picks each channel's range and the single
 * range the hardware scan uses. Start chooses the path and, on the hardware path, sizes the buffer
 * and launches the scan. UpdateStatus turns the driver's sample count into ScanCount,
 * GetNextScanBlock scales raw counts from the buffer, and Stop halts the driver before the buffer
 * is freed. The usingPacer flag set by Start tells each of these methods which path is active.
 */
using System;
using System.Runtime.InteropServices;

namespace ULx
{
   /// <summary>
   /// Analog input: hardware-paced background scans into native memory when the board has a
   /// pacer, software pacing (one driver read per channel and tick) otherwise, and single reads.
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public class AiDaqController : GalsarenDaqController
   {
      // Seconds of data a continuous hardware scan buffer holds.
      private const int BufferSeconds = 2;

      /// <summary>
      /// One range code per entry of channelInfoList, in the same order. ReadScan falls back to
      /// scanRange for indexes past its end.
      /// </summary>
      private int[] channelRanges = new int[0];
      /// <summary>
      /// The one range the hardware scan applies to every channel. It stays 1 when ProcessChannels
      /// finds no channels.
      /// </summary>
      private int scanRange = 1;
      /// <summary>
      /// The converter's bit count, taken from the device in the constructor. GetNextScanBlock uses
      /// it to size one count step.
      /// </summary>
      private int resolution = 16;
      /// <summary>
      /// Scans the native buffer holds: the requested count of a finite scan, or BufferSeconds'
      /// worth of a continuous one.
      /// </summary>
      private int bufferScans;

      public AiDaqController(int deviceID)
         : this(deviceID, GalsarenDaq.FunctionType.AiFunction)
      {
      }

      protected AiDaqController(int deviceID, GalsarenDaq.FunctionType functionType)
         : base(deviceID, functionType)
      {
         resolution = DaqDevInfoApi.Instance.GetAiResolution(deviceID);
      }

      /// <summary>The channel kinds this controller reads.</summary>
      protected virtual GalsarenDaq.ResourceType[] AcceptedTypes
      {
         get { return new[] { GalsarenDaq.ResourceType.AD_CHAN, GalsarenDaq.ResourceType.ATRIG_CHAN }; }
      }

      public override void AddChannel(GalsarenDaq.ChannelInfo channelInfo)
      {
         base.AddChannel(channelInfo);
         AddCheckedChannel(channelInfo, true, AcceptedTypes);
      }

      /// <summary>
      /// Picks for every channel the narrowest board range that holds the requested limits (the
      /// first range when none does).
      /// </summary>
      public override void ProcessChannels()
      {
         base.ProcessChannels();
         int[] ranges = DaqDevInfoApi.Instance.GetRangeCodes(deviceID, false);
         channelRanges = new int[channelInfoList.Count];
         for (int i = 0; i < channelInfoList.Count; i++)
         {
            channelRanges[i] = SelectRange(ranges, channelInfoList[i].ExtendedAioInfo.RequestedLowerLimit, channelInfoList[i].ExtendedAioInfo.RequestedUpperLimit);
         }
         // The hardware scan takes one range for all channels, so the first channel's choice wins.
         // For example, if ±10 and ±1 are picked for two channels, both are scanned at ±10.
         scanRange = channelRanges.Length > 0 ? channelRanges[0] : 1;
      }

      /// <summary>
      /// Keeps the candidate whose limits contain the requested interval and whose span is
      /// smallest; because the comparison is strict, the earlier of two equal spans stays. Example:
      /// limits ±10, ±5 and ±1 with a request of −3..3 give ±5 (span 10 beats 20, and ±1 does not
      /// fit). A request of −20..20 fits none and returns ranges[0]. An empty array returns 1.
      /// </summary>
      internal static int SelectRange(int[] ranges, float requestedLower, float requestedUpper)
      {
         int best = ranges.Length > 0 ? ranges[0] : 1;
         float bestSpan = float.MaxValue;
         foreach (int range in ranges)
         {
            float lower, upper;
            DaqDevInfoApi.GetRangeLimits(range, out lower, out upper);
            if (lower <= requestedLower && upper >= requestedUpper && upper - lower < bestSpan)
            {
               best = range;
               bestSpan = upper - lower;
            }
         }
         return best;
      }

      public override void Start(ref float scanRate, int numberOfScans)
      {
         base.Start(ref scanRate, numberOfScans);
         // Nothing is started after a base failure or when there are no channels.
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors || channelCount == 0)
         {
            return;
         }

         // Without a hardware pacer, or with pacerOverride set, scans come from driver reads on
         // the software path.
         if (!functionInfo.pacerSupport || pacerOverride)
         {
            usingPacer = false;
            StartSoftwarePacedInput(scanRate, numberOfScans);
            return;
         }

         // The driver scans the whole block firstChannel..lastChannel, so the group also counts
         // any unlisted channels in between. For example, channels 2 and 5 give 4 samples per
         // scan.
         int group = lastChannel - firstChannel + 1;
         // The driver rate is a whole number of at least 1: 1000.4 becomes 1000 and 0.2 becomes 1.
         // Math.Round rounds halves to even.
         daqScanRate = (int)Math.Max(Math.Round((double)scanRate), 1);
         // Example: a continuous scan at 1000 Hz buffers 2 × 1000 = 2000 scans, or minBufferSize
         // if that is larger. With a group of 4, totalCount is then 8000 16-bit samples.
         bufferScans = numberOfScans > 0 ? numberOfScans : Math.Max(BufferSeconds * daqScanRate, functionInfo.minBufferSize);
         totalCount = bufferScans * group;
         memory.Allocate16(totalCount);

         // Background lets Start return while the driver fills the buffer. A scan count of 0 adds
         // Continuous, so the driver keeps wrapping the buffer.
         options = GalsarenDaq.Options.Background;
         if (numberOfScans == 0)
         {
            options |= GalsarenDaq.Options.Continuous;
         }
         // The trigger is set before the scan starts. A trigger error skips AInScan and lands in
         // the error branch below.
         if (m_basicTrigger.Type != BasicTriggerType.None)
         {
            ErrorCode = SetTrigger();
            options |= GalsarenDaq.Options.ExtTrigger;
         }
         if (ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            // daqScanRate is passed by ref so the driver can report back the rate it applied.
            ErrorCode = CbwApi.Instance.AInScan(deviceID, firstChannel, lastChannel, totalCount, ref daqScanRate, scanRange, memory.Handle, options);
         }
         if (ErrorCode != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            Status = GalsarenDaq.Status.Error;
            return;
         }

         usingPacer = true;
         // Both the caller's scanRate and the field get the applied rate, and the per-scan
         // interval follows from it: 1000 Hz gives 0.001 s.
         scanRate = daqScanRate;
         this.scanRate = daqScanRate;
         m_intervalTicks = 1.0 / daqScanRate;
         scanStartTime = Utility.GetCurrentTime();
         TaskRunning = true;
         initialized = true;
         Status = GalsarenDaq.Status.Running;
      }

      /// <summary>
      /// Reads the driver's status: ScanCount is the number of whole scans transferred since the
      /// start (capped at the requested count of a finite scan).
      /// </summary>
      public override void UpdateStatus()
      {
         // Only the hardware path polls the driver; on the software path the counts are left to
         // the base class.
         if (usingPacer && initialized && ErrorCode == GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
         {
            GalsarenDaq.Status status = GalsarenDaq.Status.Idle;
            int result = ulSynchronizer.GetStatus(deviceID, ref status, ref currentCount, ref currentIndex, functionType);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               ErrorCode = result;
            }
            else
            {
               Status = status;
               // currentCount counts samples, so whole scans are samples divided by the group
               // size. For example, 8003 samples in groups of 4 make 2000 scans, and the partial
               // scan is dropped.
               int scans = currentCount / (lastChannel - firstChannel + 1);
               // A finite scan is capped at its requested count; a continuous count keeps growing.
               ScanCount = numberOfScans > 0 ? Math.Min(scans, numberOfScans) : scans;
            }
         }
         base.UpdateStatus();
      }

      public override void GetNextScanBlock(double[,] scanData, int numberOfScans, ref bool bufferOverrun)
      {
         if (!usingPacer)
         {
            base.GetNextScanBlock(scanData, numberOfScans, ref bufferOverrun);
            return;
         }
         // Overrun is checked before any data is copied, so the flag describes the block about to
         // be read.
         bufferOverrun = CheckOverrun();
         int group = lastChannel - firstChannel + 1;
         float lower, upper;
         DaqDevInfoApi.GetRangeLimits(scanRange, out lower, out upper);
         // One count step of the scan range. At ±10 and 16 bits it is 20 / 65536 ≈ 0.000305, so a
         // count of 32768 gives −10 + 32768 × 0.000305 = 0.
         double lsb = (upper - lower) / Math.Pow(2, resolution);
         for (int j = 0; j < numberOfScans; j++)
         {
            // Scan n starts at sample n × group and wraps modulo totalCount. With a group of 4 and
            // 8000 samples, scan 2000 maps back to sample 0.
            long position = ((CurrentReadPosition + j) * group) % totalCount;
            for (int i = 0; i < channelCount; i++)
            {
               // Offset of the channel inside its scan's block. Unlisted channels between first
               // and last are read by the driver but skipped here.
               int offset = channelInfoList[i].Channel - firstChannel;
               // Each sample is 2 bytes. ReadInt16 returns a signed value, and the unchecked cast
               // reinterprets it, for example −1 as 65535.
               ushort count = unchecked((ushort)Marshal.ReadInt16(memory.Handle, (int)(position + offset) * 2));
               // DataIndex selects the channel's row in scanData.
               scanData[channelInfoList[i].DataIndex, j] = lower + count * lsb;
            }
         }
         // The read position advances by the scans consumed, and the scan time by one interval per
         // scan: 100 scans at 1000 Hz add 0.1 s.
         CurrentReadPosition += numberOfScans;
         m_sampleScanTime += (decimal)(m_intervalTicks * numberOfScans);
      }

      protected override int ReadScan(double[] scan)
      {
         for (int i = 0; i < channelCount; i++)
         {
            float value = 0;
            // Unlike the hardware scan, each channel is read with its own range here.
            int range = i < channelRanges.Length ? channelRanges[i] : scanRange;
            int result = CbwApi.Instance.VIn(deviceID, channelInfoList[i].Channel, range, ref value);
            if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
            {
               // The first failing channel ends the scan, and the later slots of scan keep
               // whatever they held before.
               return result;
            }
            scan[i] = value;
         }
         return GalsarenDaq.ErrorInfo.ErrorCode.NoErrors;
      }

      /// <summary>Stops a background scan and waits until the driver reports it idle.</summary>
      public override void Stop()
      {
         if (usingPacer && TaskRunning)
         {
            int result = ulSynchronizer.StopBackground(deviceID, functionType);
            GalsarenDaq.Status status = GalsarenDaq.Status.Running;
            int count = 0, index = 0;
            // Polls up to 1000 times while the driver still reports Running. The loop ends early
            // on a dead-device code from the stop call or on any status error.
            for (int tries = 0; tries < 1000 && status == GalsarenDaq.Status.Running && !IsDeadDeviceErrorCode(result); tries++)
            {
               result = ulSynchronizer.GetStatus(deviceID, ref status, ref count, ref index, functionType);
               if (result != GalsarenDaq.ErrorInfo.ErrorCode.NoErrors)
               {
                  break;
               }
            }
            usingPacer = false;
            TaskRunning = false;
            // The buffer is freed only after the stop request and the polling, because the
            // background scan was given memory.Handle to fill.
            memory.Free();
            Status = GalsarenDaq.Status.Idle;
         }
         // The base stop runs on both paths.
         base.Stop();
      }
   }
}
