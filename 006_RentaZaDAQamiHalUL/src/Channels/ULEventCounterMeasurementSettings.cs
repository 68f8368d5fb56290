using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
  /// <summary>
  /// Provides measurement settings used by an event counter.
  /// </summary>
  public class ULEventCounterMeasurementSettings : ULCiMeasurementSettings
  {
    #region Serializer Keys

    /// <summary>
    /// The key strings are persisted, so renaming one makes saved settings unreadable. The
    /// deserializing constructor reads every key here except the base keys.
    /// </summary>
    private static class SerializerKeys
    {
      /// <summary>
      /// The property key for the recycle optiion.
      /// </summary>
      public const string Recycle = "Recycle";
      /// <summary>
      /// The property key for the clear on read option.
      /// </summary>
      public const string ClearOnRead = "ClearOnRead";
      /// <summary>
      /// The property key for the range limit option.
      /// </summary>
      public const string RangeLimit = "RangeLimit";
      /// <summary>
      /// The property key for the gate function option.
      /// </summary>
      public const string GateFunction = "GateFunction";
      /// <summary>
      /// The property key for the initial count.
      /// </summary>
      public const string InitialCount = "InitialCount";
      /// <summary>
      /// The property key for the range minimum.
      /// </summary>
      public const string RangeMinimum = "RangeMinimum";
      /// <summary>
      /// The property key for the range maximum.
      /// </summary>
      public const string RangeMaximum = "RangeMaximum";
      /// <summary>
      /// The property key for the count direction.
      /// </summary>
      public const string CountDirection = "CountDirection";
    }

    #endregion Serializer Keys

    /// <summary>
    /// Static and shared by every instance. Callers get the array itself, so Add or Remove throws
    /// because the array has a fixed size.
    /// </summary>
    private static IList<Units> _supportedUnits = new Units[] { Units.Ticks, Units.Custom };


    /// <summary>
    /// Initializes a new instance of the <see cref="ULEventCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="device">The <see cref="IHalDevice"/> for which the settings apply.</param>
    public ULEventCounterMeasurementSettings(ULDevice device)
      : base(device)
    {
      ClearOnRead = false;
      CountDirection = CounterCountDirection.CountUp;
      GateFunction = CounterGateFunction.Disabled;
      InitialCount = 0;
      RangeLimit = false;
      RangeMinimum = 0;
      // The maximum defaults to the device's full counter range, so with RangeLimit off the range
      // covers every value the counter can hold.
      RangeMaximum = device.Caps.Ci.MaxCounterValue;
      Recycle = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ULEventCounterMeasurementSettings"/> class.
    /// </summary>
    /// <param name="properties">The <see cref="DeserializationResult"/> storing model data.</param>
    public ULEventCounterMeasurementSettings(DeserializationResult properties)
      : base(properties)
    {
      // Each key is read unconditionally, unlike the TryGetValue calls in the channel classes. A
      // property set saved without one of these keys is therefore not defaulted here.
      ClearOnRead = properties.GetValue<bool>(SerializerKeys.ClearOnRead);
      CountDirection = properties.GetValue<CounterCountDirection>(SerializerKeys.CountDirection);
      GateFunction = properties.GetValue<CounterGateFunction>(SerializerKeys.GateFunction);
      InitialCount = properties.GetValue<ulong>(SerializerKeys.InitialCount);
      RangeLimit = properties.GetValue<bool>(SerializerKeys.RangeLimit);
      RangeMinimum = properties.GetValue<ulong>(SerializerKeys.RangeMinimum);
      RangeMaximum = properties.GetValue<ulong>(SerializerKeys.RangeMaximum);
      Recycle = properties.GetValue<bool>(SerializerKeys.Recycle);

      // Handle old propertyset
      if (!_supportedUnits.Contains(SelectedUnits) && SelectedUnits != Units.Custom)
      {
        // AsBits is not in SupportedUnits for this counter, so an old value is mapped to Ticks.
        // Without this the selection would name a unit the channel does not offer.
        SelectedUnits = Units.Ticks;
      }
    }

    #region Properties

    /// <summary>
    /// Gets the gate functions supported by the event counter.
    /// </summary>
    /// <value>
    /// The read-only gate functions supported by the event counter.
    /// </value>
    public IList<CounterGateFunction> SupportedGateFunctions
    {
      // The list comes from the device caps each time it is read, so it follows the current Device
      // and is not serialized.
      get { return Device.Caps.Ci.SupportedEventGateFunctions; }
    }

    /// <summary>
    /// Gets the list of valid <see cref="CounterCountDirection"/>s the event counter supports.
    /// </summary>
    public IList<CounterCountDirection> SupportedCountDirections
    {
      get { return Device.Caps.Ci.SupportedCounterDirections; }
    }

    /// <summary>
    /// Gets or sets the setting indicating the action of the counter on overflow. If <see cref="Recycle"/> is <b>True</b>
    /// the counter's behavior on overflow is to reset to zero and increment again (or to its
    /// <see cref="InitialCount">initial count</see>, if specified).  If <see cref="Recycle"/> is <b>False</b> the counter's
    /// behavior is to stop counting on overflow.
    /// </summary>
    public bool Recycle { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the action of the counter on a counter read. If <see cref="ClearOnRead"/> is <b>True</b>
    /// the counter is cleared (reset to zero) after it is read.  If <see cref="ClearOnRead"/> is <b>False</b> the counter is not
    /// cleared after it is read.
    /// </summary>
    public bool ClearOnRead { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating if the counter should be prevented from decrementing below the value of <see cref="RangeMinimum"/> when decrementing and
    /// incrementing above the value of <see cref="RangeMaximum"/> when incrementing.
    /// </summary>
    public bool RangeLimit { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the value to which the counter is initialized.
    /// </summary>
    public ulong InitialCount { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the lower limit when counting down. If the <see cref="RangeLimit"/> property is
    /// <b>True</b>, the counter is prevented from decrementing below the value of the <see cref="RangeMinimum"/>.
    /// </summary>
    public ulong RangeMinimum { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the upper limit when counting up. If the <see cref="RangeLimit"/> property is
    /// <b>True</b>, the counter is prevented from incrementing beyond the value of the <see cref="RangeMaximum"/>.
    /// </summary>
    public ulong RangeMaximum { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the <see cref="CounterCountDirection"/> of the counter.
    /// </summary>
    public CounterCountDirection CountDirection { get; set; }

    /// <summary>
    /// Gets or sets the setting indicating the <see cref="CounterGateFunction"/> of the counter.
    /// </summary>
    public CounterGateFunction GateFunction { get; set; }

    #endregion Properties

    /// <inheritdoc />
    public override IDictionary<string, object> GetSerializableProperties()
    {
        // The base entries are added first. A key here that matched a base key would make Add
        // throw.
        IDictionary<string, object> properties = base.GetSerializableProperties();
        properties.Add(SerializerKeys.Recycle, Recycle);
        properties.Add(SerializerKeys.ClearOnRead, ClearOnRead);
        properties.Add(SerializerKeys.RangeLimit, RangeLimit);
        properties.Add(SerializerKeys.InitialCount, InitialCount);
        properties.Add(SerializerKeys.RangeMinimum, RangeMinimum);
        properties.Add(SerializerKeys.RangeMaximum, RangeMaximum);
        properties.Add(SerializerKeys.CountDirection, CountDirection);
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
