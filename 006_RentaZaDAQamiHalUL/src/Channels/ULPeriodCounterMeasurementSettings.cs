using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides measurement settings used for a period counter.
  /// </summary>
  public class ULPeriodCounterMeasurementSettings : ULCiMeasurementSettings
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

    #region Instance Variables

    /// <summary>
    /// The time units are the same as the pulse and timing settings, but this is a separate array,
    /// so changing one does not change the others.
    /// </summary>
    private static IList<Units> _supportedUnits = new Units[] { Units.Seconds, Units.MilliSeconds, Units.MicroSeconds, Units.Ticks, Units.Custom };

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ULPeriodCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="device">The <see cref="IHalDevice"/> for which the settings apply.</param>
    public ULPeriodCounterMeasurementSettings(ULDevice device)
      : base(device)
    {
      GateFunction = CounterGateFunction.Disabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULPeriodCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULPeriodCounterMeasurementSettings(DeserializationResult properties)
      : base(properties)
    {
      // The value is restored as stored. It is not checked against SupportedPeriodGateFunctions,
      // which depends on the device attached later.
      GateFunction = properties.GetValue<CounterGateFunction>(SerializerKeys.GateFunction);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the list of valid <see cref="CounterGateFunction"/>s the period counter supports.
    /// </summary>
    public IList<CounterGateFunction> SupportedGateFunctions
    {
      // The list is read from the device caps on every access, so Device must be set before this
      // is used.
      get { return Device.Caps.Ci.SupportedPeriodGateFunctions; }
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
