/*
 * Digital port that groups per-bit ULDigitalChannel objects and keeps their state in step with its
 * own. It handles each bit's IsActive and Direction events and its own IsActive event, so the port
 * is active while any bit is, and switching the port switches every bit. From the bits it keeps an
 * input mask: bit n is set when the channel numbered n is an active input. While some bit is
 * inactive or an output, scaling ANDs each raw port value with that mask. AddData stores the port
 * data and then passes the same samples to each active input bit. Setting Device looks up input
 * and output port info by Code and derives the supported directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.Enums;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  public class ULDigitalPort : ULInputOutputChannel, IDigitalPort
  {
    #region private members

    /// <summary>
    /// Kept in the order given; list position (used by the indexer and IndexOf) can differ from
    /// ChannelNumber, which picks the mask bit.
    /// </summary>
    private readonly IList<ULDigitalChannel> _channels;
    private bool _useInputMask;
    /// <summary>
    /// For example, with channels 0 and 2 as active inputs this holds 0b101 = 5.
    /// </summary>
    private ulong _inputMask;

    private static readonly IList<MeasurementType> _supportedMeasurementTypes = new[]{
      RentaZa.DAQami.Hal.Enums.MeasurementType.Digital,
    };

    private static IList<Units> _supportedUnits = new[]{
      RentaZa.DAQami.Hal.Enums.Units.None,
    };

    private static class SerializerKeys
    {
      public const string Code = "Code";
      public const string Channels = "Channels";
    }

    #region Constructor

    public ULDigitalPort(IOChannelInfo portInfo, IList<ULDigitalChannel> channels, ULDevice device)
        : base(GetName(device, portInfo), portInfo, device)
    {
      _channels = channels;

      foreach (var ch in channels)
      {
        ch.IsActiveChanged += OnChannelIsActiveChanged;
        ch.DirectionChanged += OnChannelDirectionChanged;
      }
      IsActiveChanged += OnPortIsActiveChanged;

      this.InputChannelInfo = portInfo.InputInfo;
      this.OutputChannelInfo = portInfo.OutputInfo;
      this.Code = InputChannelInfo != null ? InputChannelInfo.Code : OutputChannelInfo.Code;
      UpdateInputMask();
    }
    /// <summary>
    /// Code falls back to -1 when not stored, which the Device setter treats as "ChannelNumber is
    /// an index into the device's port list". Input and output info are not read here; the Device
    /// setter looks them up.
    /// </summary>
    public ULDigitalPort(DeserializationResult properties)
        : base(properties)
    {
      _channels = properties.GetValue<List<ULDigitalChannel>>(SerializerKeys.Channels);
      foreach (var ch in _channels)
      {
        ch.IsActiveChanged += OnChannelIsActiveChanged;
        ch.DirectionChanged += OnChannelDirectionChanged;
      }
      IsActiveChanged += OnPortIsActiveChanged;
      this.Code = properties.TryGetValue<int>(SerializerKeys.Code, -1);
      UpdateInputMask();
    }

    #region helpers

    /// <summary>
    /// Rebuilds the flag and every bit from scratch; the event handlers later update only the bit
    /// of the channel that changed.
    /// </summary>
    private void UpdateInputMask()
    {
      UpdateUseInputMask();
      foreach (var ch in _channels)
        UpdateInputMaskBit(ch);
    }

    /// <summary>
    /// If all channels are active inputs this is false, and raw port values pass through unscaled.
    /// </summary>
    private void UpdateUseInputMask()
    {
      _useInputMask = _channels.Any(ch => !ch.IsActive || ch.Direction == IODirection.Output);
    }

    /// <summary>
    /// Channel 3 as an active input sets bit 8 (1 &lt;&lt; 3); otherwise that bit is cleared.
    /// </summary>
    private void UpdateInputMaskBit(ULDigitalChannel channel)
    {
      var channelNumber = channel.ChannelNumber;
      var isInput = channel.IsActive && channel.Direction == IODirection.Input;
      if (isInput)
        _inputMask |= (ulong)1 << channelNumber;
      else
        _inputMask &= ~((ulong)1 << channelNumber);
    }

    /// <summary>
    /// On products with dedicated digital I/O, a port named "P" becomes "PI" when it has input info
    /// and "PO" when it has only output info; other products use the name unchanged.
    /// </summary>
    private static string GetName(ULDevice device, IOChannelInfo portInfo)
    {
      if (ChannelGroupFactory.HasDedicatedDigitalIO(device.DeviceInfo.ProductId))
      {
        return portInfo.InputInfo == null ? portInfo.OutputInfo.Name + "O" : portInfo.InputInfo.Name + "I";
      }
      else
        return portInfo.InputInfo == null ? portInfo.OutputInfo.Name : portInfo.InputInfo.Name;
    }

    protected override IList<IOutputSignal> GetDefaultAvailableSignals(ULDevice device)
    {
      return null;
    }
    #endregion

    #endregion

    #endregion

    #region public members

    #region Properties


    public int Code
    {
      get;
      private set;
    }
    public override ULDevice Device
    {
      get
      {
        return base.Device;
      }
      protected set
      {
        // Only a change of device does anything. After this, the port's input info, output info
        // and supported directions come from the new device's caps; directions list Input first,
        // then Output.
        if (base.Device != value)
        {
          base.Device = value;
          if (value != null)
          {
            var list = new List<IODirection>();
            if (Code == -1)
            {//We did not find the "Code"... this must be an index channel number
              this.InputChannelInfo = value.Caps.Di.PortInfo[ChannelNumber];
              Code = this.InputChannelInfo.Code;
              ChannelNumber = InputChannelInfo.ChannelNumber;
            }
            else
              this.InputChannelInfo = value.Caps.Di.GetPortInfo(Code);

            // For the USB_ERB24FS and USB_ERB08FS the In direction is never offered, even when
            // input info exists.
            switch (value.DeviceInfo.ProductId)
            {
              case (uint)ProductId.USB_ERB24FS:
              case (uint)ProductId.USB_ERB08FS:
                break;
              default:
                  if (InputChannelInfo != null) list.Add(IODirection.Input);
                  break;
            }

            this.OutputChannelInfo = value.Caps.Do.GetPortInfo(Code);
            if (this.OutputChannelInfo != null) list.Add(IODirection.Output);
            _supportedDirections = list.ToArray();
          }
        }
      }
    }

    public override IList<MeasurementType> SupportedMeasurementTypes
    {
      get { return _supportedMeasurementTypes; }
    }

    public override IList<Units> SupportedUnits
    {
      get { return _supportedUnits; }
    }

    /// <summary>
    /// False when the port has no input info.
    /// </summary>
    public bool BitwiseConfigurable
    {
      get
      {
        if (InputChannelInfo == null)
          return false;
        return InputChannelInfo.BitwiseConfigurable;
      }
    }

    /// <summary>
    /// Needs Device to be set, since it reads the config from the device caps using Code.
    /// </summary>
    public PortConfigType ConfigType
    {
      get { return Device.Caps.Di.PortConfig(Code); }
    }

    #endregion

    #region Method

    #region IReadOnlyList Implementation
    /// <summary>
    /// Gives -1 for any channel that is not a ULDigitalChannel, or is not one of this port's
    /// channels.
    /// </summary>
    public int IndexOf(IHalInputChannel channel)
    {
      if (channel is ULDigitalChannel)
        return _channels.IndexOf((ULDigitalChannel)channel);
      else
        return -1;
    }

    #region Property change events

    /// <summary>
    /// Pushes the port's new active state to every bit.
    /// </summary>
    private void OnPortIsActiveChanged(object sender, IsActiveChangedEventArgs e)
    {
      foreach (var channel in _channels)
      {
        channel.IsActive = e.NewValue;
      }
    }

    private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
    {
      // Detached while the port state is set from its bits; otherwise activating one bit of an
      // inactive port would make the port active and that would switch on every other bit.
      IsActiveChanged -= OnPortIsActiveChanged;
      IsActive = _channels.Any(channel => channel.IsActive);
      IsActiveChanged += OnPortIsActiveChanged;
      UpdateUseInputMask();
      // The sender is cast without a check; only this port's channels are subscribed to this
      // handler.
      UpdateInputMaskBit((ULDigitalChannel)sender);
    }
    private void OnChannelDirectionChanged(object sender, EventArgs e)
    {
      UpdateUseInputMask();
      UpdateInputMaskBit((ULDigitalChannel)sender);
    }


    #endregion

    #endregion

    #region Serialization

    /// <summary>
    /// Adds the bit channels and Code to what the base stores, so the deserializing constructor can
    /// restore both.
    /// </summary>
    public override IDictionary<string, object> GetSerializableProperties()
    {
      var serializableProperties = base.GetSerializableProperties();

      serializableProperties.Add(SerializerKeys.Channels, _channels);
      serializableProperties.Add(SerializerKeys.Code, Code);

      return serializableProperties;
    }

    #endregion

    #endregion

    #region IList Members

    /// <summary>
    /// Indexes by list position, not by channel number.
    /// </summary>
    public IDigitalChannel this[int index]
    {
      get { return _channels[index]; }
    }

    public int Count
    {
      get { return _channels.Count; }
    }

    #endregion

    #region IEnumerable Members

    public IEnumerator<IDigitalChannel> GetEnumerator()
    {
      return _channels.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _channels.GetEnumerator();
    }
    #endregion
    #region Data & scaling

    protected override bool DoScaleValues
    {
      get { return _useInputMask; }
    }

    /// <summary>
    /// With mask 0b101 and raw value 15 (0b1111) the result is 5; the cast to ulong drops any
    /// fractional part before masking.
    /// </summary>
    protected override double ScaleValue(double value)
    {
      if (_useInputMask)
        return ((ulong)value) & _inputMask;
      return value;
    }

    /// <summary>
    /// The port's own data goes through the base first; then each active input bit gets the same
    /// unsplit sample list, with no per-bit extraction here.
    /// </summary>
    public override void AddData(int startIndex, IList<double> newData, IList<double> timeStamps, IHalChannelGroup channelGroup)
    {
      base.AddData(startIndex, newData, timeStamps, channelGroup);
      foreach (var ch in _channels)
      {
        if (ch.IsActive && ch.Direction == IODirection.Input)
        {
          ch.AddData(startIndex, newData, timeStamps, channelGroup);
        }
      }
    }
    #endregion

    #endregion
  }
}
