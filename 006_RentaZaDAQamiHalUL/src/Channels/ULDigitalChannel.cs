using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Represents a digital port in a UL measurement device.
  /// </summary>
  public class ULDigitalChannel : ULInputOutputChannel, IDigitalChannel
  {
    #region Serializer Keys

    private static class SerializerKeys
    {
      /// <summary>
      /// The property key for the code.
      /// </summary>
      public const string Code = "Code";
    }

    #endregion Serializer Keys

    #region Private Members

    /// <summary>
    /// This list holds a single measurement type and is shared, read-only, by all digital channels.
    /// </summary>
    private static readonly IList<MeasurementType> _supportedMeasurementTypes = new MeasurementType[] { MeasurementType.Digital, };
    private static IList<Units> _supportedUnits = new Units[] { Units.None };

    #endregion Private Members

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the ULDigitalChannel class.
    /// </summary>
    /// <param name="name">The name of the channel.</param>
    /// <param name="channelInfo">An object storing port information.</param>
    /// <param name="device">The device to which the channel belongs.</param>
    public ULDigitalChannel(string name, IOChannelInfo channelInfo, ULDevice device)
      : base(name, channelInfo, device)
    {
      // Code is set after the base constructor, which has already run the Device setter with Code
      // still 0.
      this.Code = channelInfo.Code;
      this.InputChannelInfo = channelInfo.InputInfo;
      this.OutputChannelInfo = channelInfo.OutputInfo;
    }

    /// <summary>
    /// Initializes a new instance of the ULDigitalChannel class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULDigitalChannel(DeserializationResult properties)
      : base(properties)
    {
      // -1 marks a missing code. The Device setter then derives Code from the channel number.
      this.Code = properties.TryGetValue<int>(SerializerKeys.Code, -1);
    }

    #endregion Constructor

    /// <inheritdoc />
    public override IDictionary<string, object> GetSerializableProperties()
    {
        IDictionary<string, object> properties = base.GetSerializableProperties();
        properties.Add(SerializerKeys.Code, Code);

        return properties;
    }

    /// <inheritdoc />
    protected override IList<IOutputSignal> GetDefaultAvailableSignals(ULDevice device)
    {
      // A new pair of signals is made for each channel, so the signals are never shared between
      // channels.
      return new IOutputSignal[] {
        new BooleanSignal(device, this),
        new SquareWaveSignal(device, this)
      };
    }

    /// <summary>
    /// Gets the <see cref="FunctionGroup.Digital"/> code which represents the channel.
    /// </summary>
    public int Code { get; private set; }

    /// <inheritdoc />
    public override ULDevice Device
    {
      get
      {
        return base.Device;
      }
      protected set
      {
        if (base.Device != value)
        {
          base.Device = value;
          if (value != null)
          {
            List<IODirection> directions = new List<IODirection>();

            // With no saved code, the channel info is looked up by index, and Code and
            // ChannelNumber are taken from it. An index outside the Di channel list throws.
            if (Code == -1)
            {
              this.InputChannelInfo = value.Caps.Di.ChannelInfo[ChannelNumber];
              Code = InputChannelInfo.Code;
              ChannelNumber = InputChannelInfo.ChannelNumber;
            }
            else
            {
              this.InputChannelInfo = value.Caps.Di.GetChannelInfo(Code, ChannelNumber);
            }

            // These products do not offer the input direction
            int productId = (int)value.DeviceInfo.ProductId;
            switch (productId)
            {
              case (int)Enums.ProductId.USB_ERB24FS:
              case (int)Enums.ProductId.USB_ERB08FS:
                break;
              default:
                if (InputChannelInfo != null)
                  directions.Add(IODirection.Input);

                break;
            }

            // Output support is found by code and channel. A null result means this port is
            // input-only.
            this.OutputChannelInfo = value.Caps.Do.GetChannelInfo(Code, ChannelNumber);
            if (OutputChannelInfo != null)
              directions.Add(IODirection.Output);

            // base.Device above ran ULInputOutputChannel's setter, which sets up default signals
            // when none are set; the direction list is rebuilt here from the caps.
            this._supportedDirections = directions.ToArray();
          }
        }
      }
    }

    /// <inheritdoc />
    public override void UpdateHardwareSettings()
    {
      // no-op
    }

    /// <summary>
    /// Gets the measurement types supported by the channel.
    /// </summary>
    public override IList<MeasurementType> SupportedMeasurementTypes
    {
      get
      {
        return _supportedMeasurementTypes;
      }
    }

    /// <summary>
    /// Gets whether scaling should be performed when polling the channel.
    /// </summary>
    protected override bool DoScaleValues
    {
      // digital channels/ports/banks do not require scaling

      get
      {
        // Digital values are raw bit patterns, so polling returns them unscaled.
        return false;
      }
    }

    /// <summary>
    /// Gets the units of measure supported by the channel.
    /// </summary>
    public override IList<Units> SupportedUnits
    {
      get
      {
        return _supportedUnits;
      }
    }
  }
}
