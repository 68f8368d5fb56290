/*
 * Counter-output channel for a UL device, named "Co" plus its channel number, that offers one
 * timer signal as its default output and reports Counter as its only measurement type and None as
 * its only unit; both lists are static arrays shared by every instance.
 */
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  public class ULCoChannel : ULOutputChannel
  {
    /// <summary>
    /// The name is built from the channel number, so channel 2 is named "Co2".
    /// </summary>
    public ULCoChannel(ULChannelInfo channelInfo, ULDevice device)
      : base("Co" + channelInfo.ChannelNumber, channelInfo, device)
    {}

    public ULCoChannel(DeserializationResult properties)
      : base(properties)
    { }

    /// <summary>
    /// A new TimerSignal is created on each call, bound to the given device and to this channel.
    /// </summary>
    protected override IList<IOutputSignal> GetDefaultAvailableSignals(ULDevice device)
    {
      return new IOutputSignal[]{
        new TimerSignal(device, this),
      };
    }
    
    private static readonly IList<MeasurementType> _supportedMeasurementTypes = new[]{
      RentaZa.DAQami.Hal.Enums.MeasurementType.Counter,
    };

    public override IList<MeasurementType> SupportedMeasurementTypes
    {
      get { return _supportedMeasurementTypes; }
    }

    private static readonly IList<Units> _supportedUnits = new[]{
      RentaZa.DAQami.Hal.Enums.Units.None,
    };

    public override IList<Units> SupportedUnits
    {
      get { return _supportedUnits; }
    }
  }
}
