using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides base functionality for digital, counter and analog channels and signals.
  /// </summary>
  public abstract class ULInputOutputChannel : ULInputChannel, IHalInputOutputChannel
  {
    #region Instance Variables

    /// <summary>
    /// The internal list of available signals.
    /// </summary>
    protected IList<IODirection> _supportedDirections;

    /// <summary>
    /// The selected signal is guarded by _selectedSignalLock. The other fields are read and written
    /// without locking.
    /// </summary>
    private IOutputSignal _selectedSignal;
    private readonly object _selectedSignalLock = new object();
    private IODirection _direction;
    private double _maxOutputScanRate;

    private static readonly IList<Type> _parentNodeTypes = new Type[] { typeof(ULDevice) };

    #endregion Instance Variables

    #region Events

    /// <inheritdoc />
    public event EventHandler<EventArgs> DirectionChanged = delegate { };

    /// <inheritdoc />
    public event EventHandler<SelectedSignalChangedEventArgs> SelectedSignalChanged = delegate { };

    #endregion Events

    #region Serializer Keys
    private static class SerializerKeys
    {
        /// <summary>
        /// The property key for the available signals.
        /// </summary>
        public const string AvailableSignals = "AvailableSignals";
        /// <summary>
        /// The property key for the selected signal.
        /// </summary>
        public const string SelectedSignal = "SelectedSignal";
        /// <summary>
        /// The property key for the direction of the output.
        /// </summary>
        public const string Direction = "Direction";
    }
    #endregion

    /// <summary>
    /// Gets the default available output signals for the associated device.
    /// </summary>
    /// <param name="device">The <see cref="ULDevice"/> from which to get the default signals.</param>
    /// <returns>A <see cref="IList{IOutputSignal}"/> containing the default signals for the device.</returns>
    protected abstract IList<IOutputSignal> GetDefaultAvailableSignals(ULDevice device);

    /// <summary>
    /// When implemented, creates a new instance of the <see cref="ULInputOutputChannel"/> class.
    /// </summary>
    /// <param name="name">The name of the channel.  The name should not start with a digit but may contain one.</param>
    /// <param name="channelInfo">An <see cref="IOChannelInfo"/> storing information about the channel.</param>
    /// <param name="device">The owning <see cref="ULDevice"/> to which this channel belongs.</param>
    public ULInputOutputChannel(string name, IOChannelInfo channelInfo, ULDevice device)
      : base(name, channelInfo.InputInfo ?? channelInfo.OutputInfo, device)
    {
      // The base receives InputInfo when present, otherwise OutputInfo. Either may be null on its
      // own.
      ULChannelInfo inputInfo = channelInfo.InputInfo;
      ULChannelInfo outputInfo = channelInfo.OutputInfo;

      List<IODirection> directions = new List<IODirection>();

      // These products do not offer the input direction
      int productId = (int)device.DeviceInfo.ProductId;
      // The USB_ERB24FS and USB_ERB08FS never get Input, even when the channel has input info.
      // ULDigitalChannel repeats this rule when Device is set.
      switch (productId)
      {
        case (int)Enums.ProductId.USB_ERB24FS:
        case (int)Enums.ProductId.USB_ERB08FS:
          break;
        default:
          if (inputInfo != null)
            directions.Add(IODirection.Input);

          break;
      }

      if (outputInfo != null)
      {
        directions.Add(IODirection.Output);
      }

      this._supportedDirections = directions.ToArray();

      // Input is listed before Output, so the default direction is Input when both are offered.
      // With no directions the default is the enum's default value.
      Direction = this._supportedDirections.FirstOrDefault();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULInputOutputChannel"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    protected ULInputOutputChannel(DeserializationResult properties)
      : base(properties)
    {
        // Older saved sets without a direction default to Input.
        Direction = properties.TryGetValue<IODirection>(SerializerKeys.Direction, IODirection.Input);

        IList<IOutputSignal> availableSignals;
        if (properties.TryGetValue<IList<IOutputSignal>>(SerializerKeys.AvailableSignals, out availableSignals))
        {
            AvailableSignals = availableSignals;
        }
        
        IOutputSignal selectedSignal;
        // If no selection was saved, the first available signal is chosen. If nothing is available
        // the selection stays null, which the setter accepts.
        if (!properties.TryGetValue<IOutputSignal>(SerializerKeys.SelectedSignal, out selectedSignal) && AvailableSignals != null && AvailableSignals.Count > 0 )
        {
             selectedSignal = AvailableSignals[0];
        }
        
        // A restored selection must be in AvailableSignals, or the setter throws
        // InvalidOperationException.
        this.SelectedSignal = selectedSignal;
    }

    /// <inheritdoc />
    public override IDictionary<string, object> GetSerializableProperties()
    {
        IDictionary<string, object> properties = base.GetSerializableProperties();
        properties.Add(SerializerKeys.Direction, Direction);
        properties.Add(SerializerKeys.SelectedSignal, SelectedSignal);
        properties.Add(SerializerKeys.AvailableSignals, AvailableSignals);

        return properties;
    }

    /// <inheritdoc />
    public override ULDevice Device
    {
      get
      {
        return base.Device;
      }
      protected set
      {
        // Reassigning the same device does nothing, so the defaults below are only set up once per
        // device change.
        if (base.Device != value)
        {
          base.Device = value;
          if (value != null)
          {
            // establish default available signals
            if (AvailableSignals == null)
              AvailableSignals = GetDefaultAvailableSignals(value);

            // establish default selected signal
            if (SelectedSignal == null && AvailableSignals != null && AvailableSignals.Count > 0)
              SelectedSignal = AvailableSignals[0];
          }
        }
      }
    }

    /// <summary>
    /// Gets the <see cref="ULChannelInfo"/> instance used for scaling inputs.
    /// </summary>
    /// <value>
    /// The <see cref="ULChannelInfo"/> instance used for scaling inputs.
    /// </value>
    public ULChannelInfo InputChannelInfo { get; protected set; }

    /// <summary>
    /// Gets the <see cref="ULChannelInfo"/> instance used for scaling outputs.
    /// </summary>
    /// <value>
    /// The <see cref="ULChannelInfo"/> instance used for scaling outputs.
    /// </value>
    public ULChannelInfo OutputChannelInfo { get; protected set; }

    /// <inheritdoc />
    public IList<IODirection> SupportedDirections
    {
      get
      {
        return this._supportedDirections;
      }
    }

    /// <inheritdoc />
    public IOutputSignal SelectedSignal
    {
      get
      {
        lock (_selectedSignalLock)
        {
          return _selectedSignal;
        }
      }
      set
      {
        if (value != null)
        {
          // Null clears the selection. Any other value must come from AvailableSignals, which is
          // compared with Contains and so with the signal's equality.
          if (this.AvailableSignals == null || !this.AvailableSignals.Contains(value))
            throw new InvalidOperationException("Unknown signal selected");
        }

        bool selectionOccurred = false;
        IOutputSignal oldSignal = null;

        // Only the swap is done inside the lock. The event is raised afterwards, so handlers never
        // run while the lock is held.
        lock (_selectedSignalLock)
        {
          if (this._selectedSignal != value)
          {
            oldSignal = _selectedSignal;
            _selectedSignal = value;
            selectionOccurred = true;
          }
        }

        if (selectionOccurred)
          SelectedSignalChanged(this, new SelectedSignalChangedEventArgs(oldSignal, value));
      }
    }

    /// <inheritdoc />
    public double MaxOutputScanRate
    {
      get
      {
        return this._maxOutputScanRate;
      }
      set
      {
        // The value is pushed to every available signal. If it is set while AvailableSignals is
        // null, the foreach throws.
        if (_maxOutputScanRate != value)
        {
          this._maxOutputScanRate = value;

          foreach (IOutputSignal signal in this.AvailableSignals)
          {
            signal.MaxOutputScanRate = value;
          }
        }
      }
    }

    /// <inheritdoc />
    public IList<IOutputSignal> AvailableSignals { get; protected set; }

    /// <inheritdoc />
    public IODirection Direction
    {
      get
      {
        return this._direction;
      }
      set
      {
        // DirectionChanged fires only on a real change. Setting the current value again raises
        // nothing.
        if (this._direction != value)
        {
          this._direction = value;
          DirectionChanged(this, EventArgs.Empty);
        }
      }
    }
  }
}
