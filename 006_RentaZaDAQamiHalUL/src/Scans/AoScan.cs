/*
 * Drives analog output for a UL device through an AoDaqController. The constructor records the
 * device and the lowest and highest active channel numbers, and every later step works on that
 * inclusive channel span. CreateController builds the controller and registers one channel
 * description per channel in the span, carrying its measurement type and its range converted to
 * volts or amps. Output then goes either as one immediate update through SingleIO, with one value
 * per channel in the span, or as buffered scans whose buffers come from AoBufferFactory and are
 * handed to the controller by SetNextScanData. The scan rate is derived from the signals and
 * clamped to the device's limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.Scans;
using RentaZa.DAQami.Hal.UL.Scans.Buffers;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Hal.UL.OutputSignals;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Hal.Enums;

using ULx;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Scans
{
   internal class AoScan : OutputScan
   {
      /// <summary>
      /// The device and the lowest and highest active channel numbers are fixed at construction, so
      /// channels switched on or off afterwards don't change the span used by AddChannels, SingleIO
      /// and the buffer factory.
      /// </summary>
      private readonly ULDevice _device;
      private readonly int _highChan;
      private readonly int _lowChan;

      public AoScan(Hal.UL.ChannelGroups.ULAoChannelGroup channelGroup) : base(channelGroup)
      {
         _device = channelGroup.Device;
         // GetHighChan and GetLowChan use Last and First, which throw InvalidOperationException
         // when no channel in the group is active, so the scan can't be built without at least one
         // active channel.
         _highChan = GetHighChan(channelGroup);
         _lowChan = GetLowChan(channelGroup);
      }

      public override void UpdateHardwareSettings()
      {
         base.UpdateHardwareSettings();

         // When the device takes output ranges as configuration items, the range of every channel
         // from the first to the last active one is written to the board, including any inactive
         // channels lying between them.
         if (_device.Caps.Ao.RangesAreConfigItems)
         {
            int firstChannel = ChannelGroup.First(channel => channel.IsActive).ChannelNumber;
            int lastChannel = ChannelGroup.Last(channel => channel.IsActive).ChannelNumber;
            for (int chanNum = firstChannel; chanNum <= lastChannel; ++chanNum)
            {
               ULAnalogOutputChannel channel = (ULAnalogOutputChannel)ChannelGroup[chanNum]; 
               UlApi.SetConfigEnum(UlApi.InfoType.BOARDINFO, _device.BoardNum, channel.ChannelNumber, UlApi.ConfigItem.BIDACRANGE, ULTypeConverter.ConvertToULRange(channel.SelectedRange));
            }
         }
      }

      protected override GalsarenDaqController CreateController() 
      {
         AoDaqController controller;
         // Construction runs under a lock on the shared DaqDevInfoApi instance, so it is
         // serialized with any other code that locks the same object.
         lock (DaqDevInfoApi.Instance) controller = new AoDaqController(_device.BoardNum);

         // Every channel in the span is registered before ProcessChannels is called on the
         // controller.
         AddChannels(controller);
         controller.ProcessChannels();
         return controller;
      }

      private void AddChannels(GalsarenDaqController controller)
      {
         // Walks the whole inclusive span, so inactive channels between the low and high active
         // channel are registered too; the controller's error state is checked after each add
         // rather than once at the end.
         for (int chanIndex = _lowChan; chanIndex <= _highChan; ++chanIndex)
         {
            var channelInfo = CreateMccDaqChannelInfo((ULAnalogOutputChannel)ChannelGroup[chanIndex], controller);
            controller.AddChannel(channelInfo);
            CheckError(controller, false);
         }
      }

      private GalsarenDaq.ChannelInfo CreateMccDaqChannelInfo(ULAnalogOutputChannel channel, GalsarenDaqController controller)
      {
         var info = new GalsarenDaq.ChannelInfo();
         info.Channel = channel.ChannelNumber;
         info.DeviceID = Device.BoardNum;
         info.GroupNumber = 0;
         info.Mask = 0;
         info.Scale = 0;
         info.Valid = true;
         info.Type = GalsarenDaq.ResourceType.AnalogOutput;
         Range range = channel.SelectedRange;
         Units units = range.Units;
         info.ExtendedAioInfo.MeasurementType = GetMeasurementType(units);
         // Range limits are converted to base units before being narrowed to float: a 0 to 500 mV
         // range is requested as 0 to 0.5.
         info.ExtendedAioInfo.RequestedLowerLimit = Convert.ToSingle(ToBaseUnits(range.Min, units));
         info.ExtendedAioInfo.RequestedUpperLimit = Convert.ToSingle(ToBaseUnits(range.Max, units));
         info.ControllerRef = controller;
         return info;
      }

      private static AnalogMeasurementType GetMeasurementType(Units units)
      {
         // Volt units map to Voltage and amp units to Current; any other unit throws, so a channel
         // whose range uses some other unit can't be turned into a channel description.
         switch (units)
         {
            case Units.Volts:
            case Units.MilliVolts:
            case Units.MicroVolts:
               return ULx.AnalogMeasurementType.Voltage;
            case Units.Amps:
            case Units.MilliAmps:
            case Units.MicroAmps:
               return ULx.AnalogMeasurementType.Current;
            default:
               throw new InvalidOperationException("Invalid units for an Ao channel.");
          }
      }

      //Convert all units to base units.
      public static double ToBaseUnits(double value, Units units)
      {
         // Milli units are divided by 1000 and micro units by 1,000,000, so 250 µA gives 0.00025
         // A; volts and amps pass through unchanged and any other unit throws.
         switch (units)
         {
            case Units.Volts:
               return value;
            case Units.MilliVolts:
               return value / 1000;
            case Units.MicroVolts:
               return value / (1000 * 1000);
            case Units.Amps:
               return value;
            case Units.MilliAmps:
               return value / 1000;
            case Units.MicroAmps:
               return value / (1000 * 1000);
            default:
                  throw new InvalidOperationException("Invalid units");
          }
      }

      protected override bool SetupHardwareStartTrigger(ScanTrigger startTrigger)
      {
         // Neither start nor stop trigger is set up in hardware; both overrides return false
         // without touching the device.
         return false;
      }

      protected override bool SetupHardwareStopTrigger(ScanTrigger stopTrigger)
      {
         return false;
      }

      protected override int PacketSize
      {
         get { return _device.Caps.Ao.PacketSize; }
      }

      private int GetLowChan(HalChannelGroup channelGroup)
      {
         return channelGroup.First(channel => { return channel.IsActive; }).ChannelNumber;
      }

      private int GetHighChan(HalChannelGroup channelGroup)
      {
         return channelGroup.Last(channel => { return channel.IsActive; }).ChannelNumber;
      }

      protected override double GetScanRate(IEnumerable<IOutputSignal> signals)
      {
         double minRate;
         // The lower bound of the scan rate depends on whether the device has a hardware pacer.
         if (_device.Caps.Ao.IsPacerSupported)
            minRate = _device.Caps.Ao.MinHardwarePacedScanRate;
         else
            minRate = _device.Caps.Ao.MinSoftwarePacedScanRate;

         double ioRate;
         // A single signal uses its own ideal rate, or 10 if it isn't scan based. With several
         // signals the highest of those rates is multiplied by 10, so ideal rates of 100 and 50
         // give 1000. The result is then clamped between the minimum rate and the group's maximum
         // output rate. An empty sequence reaches Max, which throws InvalidOperationException.
         if (signals.Count() == 1)
         {
            var signal = signals.First();
            if (signal is IScanBasedSignal)
               ioRate = ((IScanBasedSignal) signal).IdealScanRate;
            else
               ioRate = 10;
         }
         else
         {
            var bestRate = signals.Max(signal => ((signal is IScanBasedSignal) ? ((IScanBasedSignal) signal).IdealScanRate : 10));

            ioRate = bestRate * 10;
         }
         return MathUtils.Clamp(ioRate, minRate, ChannelGroup.MaxOutputScanRate);
      }

      protected override void SingleIO(IReadOnlyDictionary<IHalChannel, IOutputSignal> signals)
      {
         // One slot per channel in the span, index 0 being the low channel; channels with no entry
         // in signals stay at 0. Each supplied signal is cast to DCSignal, so any other signal
         // type throws InvalidCastException.
         float[] negativeValues = new float[_highChan - _lowChan + 1];
         for (int x = 0; x < negativeValues.Length; x++)
         {
            int channel = x + _lowChan;
            IHalChannel halChannel = ChannelGroup[channel];
            IOutputSignal signal;
            if (signals.TryGetValue(halChannel, out signal))
            {
               var dcsig = (DCSignal) signal;
               negativeValues[x] = (float) dcsig.GetValueInBaseUnits();
            }
         }

         bool timedOut;
         // A timeout reported by the controller is raised as a TimeoutException.
         Controller.SingleIO(negativeValues, 5000, out timedOut);

         if (timedOut)
            throw new TimeoutException();
      }

      protected override OutputBufferFactory CreateBufferFactory(IDictionary<IHalChannel, IOutputSignal> signals, int capacity, float scanRate, int samplesPerChannel)
      {
         // The high channel is passed before the low channel in this argument list.
         return new AoBufferFactory(_highChan, _lowChan, ChannelGroup, signals, capacity, scanRate, samplesPerChannel);
      }

      protected override void SetNextScanData(object buffer, out bool timedOut, out bool underRun, out long numberOfSamplesWritten)
      {
         // The buffer is cast to double[,], so only a buffer of that type can be passed here.
         Controller.SetNextScanData((double[,])buffer, 10000, out timedOut, out underRun, out numberOfSamplesWritten);
      }
   }
}
