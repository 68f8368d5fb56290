using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides measurement settings used for a frequency counter.
  /// </summary>
  public class ULFrequencyCounterMeasurementSettings : ULCiMeasurementSettings
  {
    #region Serializer Keys

    /// <summary>
    /// The key text matches the other counter settings classes, but each class stores its own
    /// dictionary, so the keys do not collide.
    /// </summary>
    private static class SerializerKeys
    {
      /// <summary>
      /// The property key for the gate function option.
      /// </summary>
      public const string GateFunction = "GateFunction";
    }

    #endregion Serializer Keys

    #region Instance Variables

    /// <summary>
    /// Shared across instances. Frequency units come first, Ticks stays available as the raw
    /// value, and the custom units come last.
    /// </summary>
    private static IList<Units> _supportedUnits = new Units[] { Units.Hertz, Units.KiloHertz, Units.MegaHertz, Units.Ticks, Units.Custom };

    #endregion Instance Variables

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ULFrequencyCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="device">The <see cref="IHalDevice"/> for which the settings apply.</param>
    public ULFrequencyCounterMeasurementSettings(ULDevice device)
      : base(device)
    {
      GateFunction = CounterGateFunction.Disabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULFrequencyCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULFrequencyCounterMeasurementSettings(DeserializationResult properties)
      : base(properties)
    {
      // The gate function is read without a fallback, so the stored set must contain this key.
      GateFunction = properties.GetValue<CounterGateFunction>(SerializerKeys.GateFunction);
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets the list of valid <see cref="CounterGateFunction"/>s the frequency counter supports.
    /// </summary>
    public IList<CounterGateFunction> SupportedGateFunctions
    {
      // Frequency measurements use their own gate-function list from the caps, separate from the
      // event, period and pulse-width lists.
      get { return Device.Caps.Ci.SupportedFrequencyGateFunctions; }
    }

    /// <summary>
    /// Gets or sets the <see cref="CounterGateFunction"/> to use when running a measurement
    /// </summary>
    public CounterGateFunction GateFunction { get; set; }

    #endregion Properties

    /// <inheritdoc />
    public override IDictionary<string, object> GetSerializableProperties()
    {
        IDictionary<string, object> properties = base.GetSerializableProperties();
        properties.Add(SerializerKeys.GateFunction, GateFunction);

        return properties;
    }

    /// <summary>
    /// Gets the units of measure supported by the channel.
    /// </summary>
    public override IList<Units> SupportedUnits
    {
      get { return _supportedUnits; }
    }
  }
}
