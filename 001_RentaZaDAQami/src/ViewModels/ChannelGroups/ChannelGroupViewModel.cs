/*
 * Mirrors a hardware channel group's scan-rate state for binding: the requested, actual, minimum
 * and maximum rates. The constructor subscribes through weak event managers and then pulls the
 * current limits and actual rate from the group. Later device events refresh these values. A
 * history file whose first sample belongs to one of the group's channels replaces the actual rate
 * with the file's rate. Setting RequestedScanRate writes straight through to the hardware group.
 */
using System;
using System.Linq;
using System.Windows;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
  /// <summary>
  /// Base view model for any channel group type
  /// </summary>
  public class ChannelGroupViewModel : ViewModel, IScannableChannelGroup
  {
    private HalChannelGroup _channelGroup;
    private double _requestedScanRate;
    private double? _actualScanRate;
    private double _minScanRate;
    private double _maxScanRate;

    public ChannelGroupViewModel(HalChannelGroup channelGroup)
    {
      _channelGroup = channelGroup;

      AttachEventHandlers();
      UpdateScanRateLimits();
      UpdateActualScanRate();
    }

    /// <summary>
    /// Weak subscriptions let the shared history service and the channel group raise events without
    /// keeping this view model alive.
    /// </summary>
    private void AttachEventHandlers()
    {
      // Weak events
      // Update ActualScanRate whenever the history manager loads a new history
      WeakEventManager<HistoryDataService, FileLoadProgressChangedEventArgs>.AddHandler(App.Services.HistoryDataService, "FileLoadProgressChanged", OnFileLoadProgressChanged);

      // ActualInputScanRate changed
      WeakEventManager<HalChannelGroup, EventArgs>.AddHandler(_channelGroup, "ActualInputRateChanged", OnActualRateChanged);

      // Update the min/max scan rate whenever the underlying device sends an event
      WeakEventManager<HalChannelGroup, EventArgs>.AddHandler(_channelGroup, "InputScanRateLimitsChanged", OnInputScanRateLimitsChanged);
    }

    private void OnFileLoadProgressChanged(object sender, FileLoadProgressChangedEventArgs e)
    {
      // Only update ActualScanRate when the event matches with this particular channel group,
      //  when the first sample has been processed
      if (e.StartIndex == 0 && _channelGroup.Contains(e.Channel))
      {
        ActualScanRate = e.ScanRate;
      }
    }

    private void OnActualRateChanged(object sender, EventArgs e)
    {
      UpdateActualScanRate();
    }

    private void OnInputScanRateLimitsChanged(object sender, EventArgs e)
    {
      UpdateScanRateLimits();
    }

    private void UpdateActualScanRate()
    {
      ActualScanRate = _channelGroup.ActualInputScanRate;
    }

    private void UpdateScanRateLimits()
    {
      MinScanRate = _channelGroup.MinInputScanRate;
      MaxScanRate = _channelGroup.MaxInputScanRate;
      // Min and max are read before the requested rate. Assigning RequestedScanRate writes the
      // value just read back to the group, and only when it differs from the cached one.
      RequestedScanRate = _channelGroup.RequestedInputScanRate;
    }

    public double RequestedScanRate
    {
      get
      {
        return _requestedScanRate;
      }

      set
      {
        if (_requestedScanRate != value)
        {
          _requestedScanRate = value;
          // The cache and the hardware group are kept equal. Because the check compares with the
          // cache, a rate changed on the group elsewhere is picked up only through
          // UpdateScanRateLimits.
          _channelGroup.RequestedInputScanRate = value;

          OnPropertyChanged("RequestedScanRate");
        }
      }
    }

    /// <summary>
    /// Nullable so the group can report no actual rate. The lifted != treats null and a number as
    /// different, and two nulls as equal.
    /// </summary>
    public double? ActualScanRate
    {
      get
      {
        return _actualScanRate;
      }

      private set
      {
        if (_actualScanRate != value)
        {
          _actualScanRate = value;
          OnPropertyChanged("ActualScanRate");
        }
      }
    }

    public double MinScanRate
    {
      get
      {
        return _minScanRate;
      }

      private set
      {
        if (_minScanRate != value)
        {
          _minScanRate = value;
          OnPropertyChanged("MinScanRate");
        }
      }
    }

    public double MaxScanRate
    {
      get
      {
        return _maxScanRate;
      }

      private set
      {
        if (_maxScanRate != value)
        {
          _maxScanRate = value;
          OnPropertyChanged("MaxScanRate");
        }
      }
    }
  }
}
