using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides measurement settings used for a pulse width counter.
  /// </summary>
  public class ULPulseCounterMeasurementSettings : ULCiMeasurementSettings
  {
    #region Serializer Keys

    private static class SerializerKeys
    {
      /// <summary>
      /// The property key for the gate function option.
      /// </summary>
      public const string GateFunction = "GateFunction";
    }

    #endregion Serializer Keys

    /// <summary>
    /// The period and timing settings share these units. This class keeps its own static copy.
    /// </summary>
    private static IList<Units> _supportedUnits = new Units[] { Units.Seconds, Units.MilliSeconds, Units.MicroSeconds, Units.Ticks, Units.Custom };


    /// <summary>
    /// Initializes a new instance of the <see cref="ULPulseCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="device">The <see cref="IHalDevice"/> for which the settings apply.</param>
    public ULPulseCounterMeasurementSettings(ULDevice device)
      : base(device)
    {
      GateFunction = CounterGateFunction.Disabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULPulseCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULPulseCounterMeasurementSettings(DeserializationResult properties)
      : base(properties)
    {
      // The key must be present in the saved set, because GetValue is used here rather than
      // TryGetValue.
      GateFunction = properties.GetValue<CounterGateFunction>(SerializerKeys.GateFunction);
    }


    #region Properties

    /// <summary>
    /// Gets the list of valid <see cref="CounterGateFunction"/>s the pulse width counter supports.
    /// </summary>
    public IList<CounterGateFunction> SupportedGateFunctions
    {
      // Pulse-width measurements have a gate-function list distinct from period and frequency.
      get { return Device.Caps.Ci.SupportedPulseWidthGateFunctions; }
    }

    /// <summary>
    /// Gets or sets the setting indicating the <see cref="CounterGateFunction"/> to use when running a measurement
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
