/*
 * Adds to the base scan-rate view model a read-only flag that passes through whether the
 * counter-input group supports gating, keeping a typed reference to the group for that lookup.
 */
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal;
using System.Windows;

namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
  public class CiChannelGroupViewModel : ChannelGroupViewModel
  {
    private ULCiChannelGroup _ciChannelGroup;

    public CiChannelGroupViewModel(ULCiChannelGroup channelGroup)
      : base(channelGroup)
    {
      _ciChannelGroup = channelGroup;
    }

    public bool SupportsGating
    {
      get
      {
        return _ciChannelGroup.SupportsGating;
      }
    }
  }
}
