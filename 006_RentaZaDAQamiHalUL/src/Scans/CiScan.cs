/*
 * Runs counter-input acquisition for a UL device through a CiDaqController built only over the
 * group's active channels. CreateController sets the pacing and trigger modes, then turns each
 * active channel's counter settings into a channel description for events, frequency, period,
 * pulse or timing, with units, edge and gate options. AddChannelsToController then processes the
 * channels and, for a composite scan counter group with pacer override, configures the scan
 * counters. Data comes back either as one value per channel from GetSingleIO or in blocks from
 * GetNextScanBlock, which reshapes the controller's channel-by-sample array into jagged form.
 * Prebuffering is offered only when no active channel counts events.
 */
using System;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;

using ULx;
using RentaZa.DAQami.Shared;

using MccDaq = ULx.GalsarenDaq;
using RentaZa.DAQami.Hal.Enums;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Scans
{
   internal class CiScan : InputScan
   {
   
      /// <summary>
      /// Value written to MeasurementTime for frequency, period, pulse and timing channels on a
      /// composite scan counter group.
      /// </summary>
      private const int DEFAULT_MEASUREMENT_TIMEOUT = 5;

      /// <summary>
      /// Only the active channels are handed to the base class as the channels to scan.
      /// </summary>
      public CiScan(ULCiChannelGroup channelGroup, TimedOperationManager softwareTimer, ScanManager scanManager, bool forceSoftwareTiming) : base(
         channelGroup,
         softwareTimer,
         channelGroup.Where(channel => channel.IsActive),
         scanManager,
         forceSoftwareTiming)
      {
      }

       protected override bool SupportsPrebufferring
       {
         // Any active channel measuring events turns prebuffering off; a group with no Events
         // channel supports it.
         get { return !ActiveChannels.Any(channel => ((ULCiChannel)channel).SelectedCounterMeasurementSubType == CounterMeasurementSubType.Events); }
       }

       protected override GalsarenDaqController CreateController()
      {
         GalsarenDaqController controller;
         // Construction runs under a lock on the shared DaqDevInfoApi instance, serializing it
         // with any other code that locks the same object.
         lock (DaqDevInfoApi.Instance) controller = new CiDaqController(Device.BoardNum);

         // The pacing and trigger modes are set before any channel is added.
         controller.SoftwarePacingMode = ULx.SoftwarePacingMode.Normal;
         controller.TriggerMode = ULx.TriggerMode.NoneAsync;

         // Inactive channels are skipped, so the controller's channel list holds only active
         // channels in group order; GetSingleIO and GetNextScanBlock size their arrays from that
         // list.
         foreach (IHalChannel halChannel in this.ChannelGroup)
         {
            if (halChannel.IsActive)
            {
               var info = CreateMccDaqChannelInfo((ULCiChannel)halChannel, controller);
               controller.AddChannel(info);

               // RangeLimitOn is assigned only for Events channels on a composite scan counter
               // group; the limits are then written onto the same info object that was passed to
               // AddChannel.
               if (info.ExtendedCiInfo.RangeLimitOn)
               {
                  var settings = ((ULCiChannel)halChannel).EventCounterMeasurementSettings;
                  info.ExtendedCiInfo.MaxLimitReg = settings.RangeMaximum;
                  info.ExtendedCiInfo.MinLimitReg = settings.RangeMinimum;
               }

               // The error state is checked right after each channel is added.
               CheckError(controller, false);
            }
         }

         return controller;
      }

      protected override double GetMinHWRate()
      {
         return Device.Caps.Ci.MinHardwarePacedScanRate;
      }

      protected override bool RequiresContiguousChannels
      {
        // Active channels need not be contiguous, because only the active ones are added to the
        // controller.
        get { return false; }
      }

      protected override int GetHighChan(HalChannelGroup channelGroup)
      {
         // Last and First throw InvalidOperationException if no channel is active.
         return channelGroup.Last(channel => { return channel.IsActive; }).ChannelNumber;
      }

      protected override int GetLowChan(HalChannelGroup channelGroup)
      {
         return channelGroup.First(channel => { return channel.IsActive; }).ChannelNumber;
      }

      protected override double[][] GetNextScanBlock(int countToGet, GalsarenDaqController controller, out bool bufferOverrun)
      {
         // bufferOverrun starts false, and the controller may set it through the ref argument.
         bufferOverrun = false;
         // Rows are channels in controller order and columns are samples: 3 channels with
         // countToGet 100 give a 3 by 100 array, returned through ToJagged as a double[][].
         var values = new double[controller.ChannelInfoList.Count, countToGet];
         controller.GetNextScanBlock(values, countToGet, ref bufferOverrun);

         return ToJagged(values);
      }

      protected override double[] GetSingleIO(GalsarenDaqController controller)
      {
         double[] values = new double[controller.ChannelInfoList.Count];

         bool timedOut;
         // A timeout throws before CheckError runs, so the error check only follows a completed
         // read.
         controller.SingleIO(values, 5000, out timedOut);

         if (timedOut)
            throw new TimeoutException();

         CheckError(controller, true);

         return values;
      }

      private MccDaq.ChannelInfo CreateMccDaqChannelInfo(ULCiChannel channel, GalsarenDaqController controller)
      {
         var info = new MccDaq.ChannelInfo();
         // ciChannel holds the channel group, not the channel; it is null when the group isn't a
         // ULCiChannelGroup.
         var ciChannel = CiChannelGroup;
         info.Name = channel.InternalName;
         info.Channel = channel.ChannelNumber;
         info.DeviceID = Device.BoardNum;
         info.GroupNumber = 0;
         info.Mask = 0;
         info.Valid = true;
         info.ControllerRef = controller;
         info.Type = MccDaq.ResourceType.CounterInput;
         // The measurement type comes from the subtype, and the switch below fills only that
         // subtype's settings; subtypes outside the five cases return info with just the common
         // fields.
         info.ExtendedCiInfo.MeasurementType = ULTypeConverter.ConvertToULxMeasurementType(channel.SelectedCounterMeasurementSubType);

         switch (channel.SelectedCounterMeasurementSubType)
         {
            case CounterMeasurementSubType.Events:
               var countSettings = channel.EventCounterMeasurementSettings;
               info.ExtendedCiInfo.CountDirection = ULTypeConverter.ConvertToULxCountDirection(countSettings.CountDirection);
               info.ExtendedCiInfo.InitialCount = (long)countSettings.InitialCount;

               // Edge, clear-on-read, recycle, gate and range-limit options are applied only on a
               // composite scan counter group; otherwise an Events channel keeps only its count
               // direction and initial count.
               if ((ciChannel != null) && ciChannel.IsCompositeScanCounter)
               {
                  info.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(countSettings.StartingEdge);
                  info.ExtendedCiInfo.ClearOnRead = countSettings.ClearOnRead;
                  info.ExtendedCiInfo.Recycle = countSettings.Recycle;
                  info.ExtendedCiInfo.GateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<GateFunction>(countSettings.GateFunction);
                  info.ExtendedCiInfo.InvertGate = countSettings.GateInvert;
                  info.ExtendedCiInfo.RangeLimitOn = countSettings.RangeLimit;
               }
               break;
            case CounterMeasurementSubType.Frequency:
               var frequencySettings = channel.FrequencyCounterMeasurementSettings;
               if ((ciChannel != null) && ciChannel.IsCompositeScanCounter)
               {
                  info.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(frequencySettings.StartingEdge);
                  // Ticks maps straight to the ULx Ticks unit; any other unit goes through the
                  // converter.
                  if (frequencySettings.SelectedUnits == Units.Ticks)
                     info.ExtendedCiInfo.FrequencyUnits = FrequencyUnits.Ticks;
                  else
                     info.ExtendedCiInfo.FrequencyUnits = ULTypeConverter.ConvertToULxFrequencyUnits(frequencySettings.SelectedUnits);
                  info.ExtendedCiInfo.FrequencyGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<FrequencyGateFunction>(frequencySettings.GateFunction);
                  info.ExtendedCiInfo.InvertGate = frequencySettings.GateInvert;
                  info.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
               }
               else
               {
                  // Frequency, period, pulse and timing measurements all need a composite scan
                  // counter group; without one the channel is rejected with
                  // InvalidOperationException.
                  throw new InvalidOperationException("Measurement type not supported by this device");
               }
               break;
            case CounterMeasurementSubType.Period:
               var periodSettings = channel.PeriodCounterMeasurementSettings;
               if ((ciChannel != null) && ciChannel.IsCompositeScanCounter)
               {
                  info.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(periodSettings.StartingEdge);
                  // Period units use the same Ticks handling as frequency units.
                  if (periodSettings.SelectedUnits == Units.Ticks)
                     info.ExtendedCiInfo.PeriodUnits = PeriodUnits.Ticks;
                  else
                     info.ExtendedCiInfo.PeriodUnits = ULTypeConverter.ConvertToULxPeriodUnits(periodSettings.SelectedUnits);
                  info.ExtendedCiInfo.PeriodGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<PeriodGateFunction>(periodSettings.GateFunction);
                  info.ExtendedCiInfo.InvertGate = periodSettings.GateInvert;
                  info.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
               }
               else
               {
                  throw new InvalidOperationException("Measurement type not supported by this device");
               }
               break;
            case CounterMeasurementSubType.Pulse:
               var pulseSettings = channel.PulseCounterMeasurementSettings;
               if ((ciChannel != null) && ciChannel.IsCompositeScanCounter)
               {
                  info.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(pulseSettings.StartingEdge);
                  // Pulse width units use the same Ticks handling as frequency units.
                  if (pulseSettings.SelectedUnits == Units.Ticks)
                     info.ExtendedCiInfo.PulseWidthUnits = PulseWidthUnits.Ticks;
                  else
                     info.ExtendedCiInfo.PulseWidthUnits = ULTypeConverter.ConvertToULxPulseWidthUnits(pulseSettings.SelectedUnits);
                  info.ExtendedCiInfo.PulseWidthGateFunction = ULTypeConverter.ConvertToULxCounterGateFunction<PulseWidthGateFunction>(pulseSettings.GateFunction);
                  info.ExtendedCiInfo.InvertGate = pulseSettings.GateInvert;
                  info.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
               }
               else
               {
                  throw new InvalidOperationException("Measurement type not supported by this device");
               }
               break;
            case CounterMeasurementSubType.Timing:
               var timingSettings = channel.TimingCounterMeasurementSettings;
               if ((ciChannel != null) && ciChannel.IsCompositeScanCounter)
               {
                  info.ExtendedCiInfo.EdgeDetection = ULTypeConverter.ConvertToULxCounterEdgeDetection(timingSettings.StartingEdge);
                  // Timing sets units, edge and gate inversion but no gate function, unlike the
                  // frequency, period and pulse cases.
                  if (timingSettings.SelectedUnits == Units.Ticks)
                     info.ExtendedCiInfo.TimingModeUnits = TimingModeUnits.Ticks;
                  else
                     info.ExtendedCiInfo.TimingModeUnits = ULTypeConverter.ConvertToULxTimingModeUnits(timingSettings.SelectedUnits);
                  info.ExtendedCiInfo.InvertGate = timingSettings.GateInvert;
                  info.ExtendedCiInfo.MeasurementTime = DEFAULT_MEASUREMENT_TIMEOUT;
               }
               else
               {
                  throw new InvalidOperationException("Measurement type not supported by this device");
               }
               break;
         }
         return info;
      }

      private ULCiChannelGroup CiChannelGroup
      {
          // The as cast gives null when the group is some other type, which is why
          // CreateMccDaqChannelInfo checks for null.
          get { return ChannelGroup as ULCiChannelGroup; }
      }

      protected override void AddChannelsToController(GalsarenDaqController controller, bool isSoftwarePaced)
      {
         // Channels are processed and errors checked before the scan counters are configured; that
         // configuration happens only when the controller's pacer override is set and the group is
         // a composite scan counter.
         controller.ProcessChannels();
         CheckError(controller, false);

         if (controller.PacerOverride && CiChannelGroup.IsCompositeScanCounter)
           controller.ConfigureScanCounters(true);

      }

   }
}
