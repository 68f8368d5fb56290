using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides measurement settings used by a timing counter.
  /// </summary>
  public class ULTimingCounterMeasurementSettings : ULCiMeasurementSettings
  {
    #region Serializer Keys

    /// <summary>
    /// This key is declared but not written by GetSerializableProperties, which this class leaves
    /// to the base.
    /// </summary>
    private static class SerializerKeys
    {
      /// <summary>
      /// The property key for the supported counter timing units.
      /// </summary>
      public const string SupportedCounterTimingUnits = "SupportedCounterTimingUnits";
    }

    #endregion


    /// <summary>
    /// These are the only settings the class adds over the base. The timing counter has no gate
    /// function or range options.
    /// </summary>
    private static IList<Units> _supportedUnits = new Units[] { Units.Seconds, Units.MilliSeconds, Units.MicroSeconds, Units.Ticks, Units.Custom };

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ULTimingCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="device">The <see cref="IHalDevice"/> for whom the settings apply.</param>
    public ULTimingCounterMeasurementSettings(ULDevice device)
      : base(device)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULTimingCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULTimingCounterMeasurementSettings(DeserializationResult properties)
      : base(properties)
    {
    }
    #endregion Constructor

    /// <summary>
    /// Gets the units of measure supported by the channel.
    /// </summary>
    public override IList<Units> SupportedUnits
    {
      get { return _supportedUnits; }
    }
  }
}
