/*
 * Extends the scan-rate view model for a composite input group that may combine analog, digital
 * and counter subgroups. It offers the pacer types that the present subgroups allow. For the
 * selected pacer it exposes each subgroup's minimum and maximum rate: hardware-paced limits for
 * the subgroup whose hardware paces the scan, and software-paced limits for the others. Changing
 * PacerType writes through to the composite group and recomputes those limits, as does a
 * limit-change event from any subgroup. The composite limits are read only once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Enums;

namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
  public class CompositeChannelGroupViewModel : ChannelGroupViewModel, ISharedClockGroup
  {
    private CompositeInChannelGroup _compositeChannelGroup;
    private InputPacerType _pacerType;
    private double _maxAnalogRate;
    private double _minAnalogRate;
    private double _maxDigitalRate;
    private double _minDigitalRate;
    private double _maxCounterRate;
    private double _minCounterRate;
    private double _maxCompositeRate;
    private double _minCompositeRate;
    private ObservableCollection<InputPacerType> _availablePacerTypes;
    private ReadOnlyObservableCollection<InputPacerType> _availablePacerTypesAsReadOnly;

    public CompositeChannelGroupViewModel(CompositeInChannelGroup channelGroup)
      : base(channelGroup)
    {
      _compositeChannelGroup = channelGroup;
      // Runs after the base constructor. The setter pushes the value to the group and computes
      // limits only if it differs from the enum's default, which is why UpdateRateLimits is also
      // called explicitly below.
      PacerType = channelGroup.PacerType;

      InitAvailablePacerTypes();

      // Read once here; no handler in this class refreshes them, unlike MinScanRate and
      // MaxScanRate in the base class.
      MinCompositeRate = _compositeChannelGroup.MinInputScanRate;
      MaxCompositeRate = _compositeChannelGroup.MaxInputScanRate;

      UpdateRateLimits();
      AttachEventHandlers();
    }

    /// <summary>
    /// Subscribes only to the subgroups that exist. Each event recomputes the limits of all three
    /// subgroups, not just the sender's.
    /// </summary>
    private void AttachEventHandlers()
    {
      // Update the scan rate limits when the underlying hal channel group sends an update
      if (_compositeChannelGroup.AiChannelGroup != null)
      {
        WeakEventManager<HalChannelGroup, EventArgs>.AddHandler(_compositeChannelGroup.AiChannelGroup, "InputScanRateLimitsChanged", OnInputScanRateLimitsChanged);
      }
      if (_compositeChannelGroup.DigitalChannelGroup != null)
      {
        WeakEventManager<HalChannelGroup, EventArgs>.AddHandler(_compositeChannelGroup.DigitalChannelGroup, "InputScanRateLimitsChanged", OnInputScanRateLimitsChanged);
      }
      if (_compositeChannelGroup.CiChannelGroup != null)
      {
        WeakEventManager<HalChannelGroup, EventArgs>.AddHandler(_compositeChannelGroup.CiChannelGroup, "InputScanRateLimitsChanged", OnInputScanRateLimitsChanged);
      }
    }

    private void OnInputScanRateLimitsChanged(object sender, EventArgs e)
    {
      UpdateRateLimits();
    }

    private void InitAvailablePacerTypes()
    {
      // Create a second private collection allows for updates to this view model's list of PacerTypes
      _availablePacerTypes = new ObservableCollection<InputPacerType>();
      // Create a read-only collection so that it exposes the available pacer types as a read-only collection
      _availablePacerTypesAsReadOnly = new ReadOnlyObservableCollection<InputPacerType>(_availablePacerTypes);

      // Composite is always listed first and Software always last; the hardware pacers in between
      // depend on which subgroups exist.
      _availablePacerTypes.Add(InputPacerType.Composite);

      if (_compositeChannelGroup.AiChannelGroup != null)
      {
        _availablePacerTypes.Add(InputPacerType.AnalogHardware);
      }
      // Digital and counter hardware pacing are withheld when the group emulates analog
      // single-point input, even if those subgroups exist. For example, analog and counter
      // subgroups without emulation give Composite, AnalogHardware, CounterHardware, Software.
      if (_compositeChannelGroup.DigitalChannelGroup != null && !_compositeChannelGroup.EmulatedAiSinglePoint)
      {
        _availablePacerTypes.Add(InputPacerType.DigitalHardware);
      }
      if (_compositeChannelGroup.CiChannelGroup != null && !_compositeChannelGroup.EmulatedAiSinglePoint )
      {
        _availablePacerTypes.Add(InputPacerType.CounterHardware);
      }

      _availablePacerTypes.Add(InputPacerType.Software);
    }

    /// <summary>
    /// Each subgroup uses hardware-paced limits only when the pacer is its own hardware type. With
    /// AnalogHardware, analog gets its HW limits while digital and counter get their SW limits;
    /// with Composite or Software, all three use SW limits. The limits of an absent subgroup keep
    /// their previous values, which are zero unless set before.
    /// </summary>
    private void UpdateRateLimits()
    {
      if (_compositeChannelGroup.AiChannelGroup != null)
      {
        MinAnalogRate = PacerType == InputPacerType.AnalogHardware ? _compositeChannelGroup.AiChannelGroup.MinHWPacedInputScanRate : _compositeChannelGroup.AiChannelGroup.MinSWPacedInputScanRate;
        MaxAnalogRate = PacerType == InputPacerType.AnalogHardware ? _compositeChannelGroup.AiChannelGroup.MaxHWPacedInputScanRate : _compositeChannelGroup.AiChannelGroup.MaxSWPacedInputScanRate;
      }

      if (_compositeChannelGroup.DigitalChannelGroup != null)
      {
        MinDigitalRate = PacerType == InputPacerType.DigitalHardware ? _compositeChannelGroup.DigitalChannelGroup.MinHWPacedInputScanRate : _compositeChannelGroup.DigitalChannelGroup.MinSWPacedInputScanRate;
        MaxDigitalRate = PacerType == InputPacerType.DigitalHardware ? _compositeChannelGroup.DigitalChannelGroup.MaxHWPacedInputScanRate : _compositeChannelGroup.DigitalChannelGroup.MaxSWPacedInputScanRate;
      }

      if (_compositeChannelGroup.CiChannelGroup != null)
      {
        MinCounterRate = PacerType == InputPacerType.CounterHardware ? _compositeChannelGroup.CiChannelGroup.MinHWPacedInputScanRate : _compositeChannelGroup.CiChannelGroup.MinSWPacedInputScanRate;
        MaxCounterRate = PacerType == InputPacerType.CounterHardware ? _compositeChannelGroup.CiChannelGroup.MaxHWPacedInputScanRate : _compositeChannelGroup.CiChannelGroup.MaxSWPacedInputScanRate;
      }
    }

    /// <summary>
    /// The read-only wrapper follows the private collection, but any call that tries to modify it
    /// through IList throws NotSupportedException.
    /// </summary>
    public IList<InputPacerType> AvailablePacerTypes
    {
      get
      {
        return _availablePacerTypesAsReadOnly;
      }
    }

    public InputPacerType PacerType
    {
      get
      {
        return _pacerType;
      }

      set
      {
        if (_pacerType != value)
        {
          _pacerType = value;
          // Listeners are notified before the group's pacer and the rate limits are updated, so a
          // handler that reads the limits at that moment sees the old ones.
          OnPropertyChanged("PacerType");

          _compositeChannelGroup.PacerType = value;

          UpdateRateLimits();
        }
      }
    }

    public double MaxAnalogRate
    {
      get
      {
        return _maxAnalogRate;
      }

      private set
      {
        if (_maxAnalogRate != value)
        {
          _maxAnalogRate = value;
          OnPropertyChanged("MaxAnalogRate");
        }
      }
    }

    public double MinAnalogRate
    {
      get
      {
        return _minAnalogRate;
      }

      private set
      {
        if (_minAnalogRate != value)
        {
          _minAnalogRate = value;
          OnPropertyChanged("MinAnalogRate");
        }
      }
    }

    public double MaxDigitalRate
    {
      get
      {
        return _maxDigitalRate;
      }

      private set
      {
        if (_maxDigitalRate != value)
        {
          _maxDigitalRate = value;
          OnPropertyChanged("MaxDigitalRate");
        }
      }
    }

    public double MinDigitalRate
    {
      get
      {
        return _minDigitalRate;
      }

      private set
      {
        if (_minDigitalRate != value)
        {
          _minDigitalRate = value;
          OnPropertyChanged("MinDigitalRate");
        }
      }
    }

    public double MaxCounterRate
    {
      get
      {
        return _maxCounterRate;
      }

      private set
      {
        if (_maxCounterRate != value)
        {
          _maxCounterRate = value;
          OnPropertyChanged("MaxCounterRate");
        }
      }
    }

    public double MinCounterRate
    {
      get
      {
        return _minCounterRate;
      }

      private set
      {
        if (_minCounterRate != value)
        {
          _minCounterRate = value;
          OnPropertyChanged("MinCounterRate");
        }
      }
    }

    public double MaxCompositeRate
    {
      get
      {
        return _maxCompositeRate;
      }

      private set
      {
        if (_maxCompositeRate != value)
        {
          _maxCompositeRate = value;
          OnPropertyChanged("MaxCompositeRate");
        }
      }
    }

    public double MinCompositeRate
    {
      get
      {
        return _minCompositeRate;
      }

      private set
      {
        if (_minCompositeRate != value)
        {
          _minCompositeRate = value;
          OnPropertyChanged("MinCompositeRate");
        }
      }
    }
  }
}
