/*
 * Counter input channel that keeps one settings object per counter measurement subtype and exposes
 * the one for the selected subtype. Supported directions, edges and subtypes are read live from
 * the device's counter caps. When a device is attached, settings are created for each supported
 * subtype that lacks them, so a restored channel keeps its loaded settings and only fills gaps.
 * Selecting a subtype switches SelectedCounterMeasurementSettings through GetSettings, and
 * readings are scaled by a custom slope and intercept only when those settings use custom units.
 */
using System;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;

namespace RentaZa.DAQami.Hal.UL.Channels
{
	/// <summary>
	/// Implementation of ULChannel that facilitates counter input (Ci) operations.
	/// </summary>
	public class ULCiChannel : ULInputChannel, RentaZa.DAQami.Hal.Channels.ICounterChannel
	{
		#region Constructors
		/// <summary>
		/// SupportedCounterMeasurementSubTypes reads Device.Caps, so this depends on the device
		/// handed to the base constructor. The first supported subtype becomes the default; with
		/// none listed, the subtype keeps its default value.
		/// </summary>
		public ULCiChannel(ULChannelInfo channelInfo, ULDevice device) : base(channelInfo.Name, channelInfo, device)
		{
			if (SupportedCounterMeasurementSubTypes.Count > 0)
				SelectedCounterMeasurementSubType = SupportedCounterMeasurementSubTypes[0];
		}

		public ULCiChannel(DeserializationResult properties) : base(properties)
		{
			// Each settings object is restored independently. Ones absent from the data are
			// created later by AddMissingMeasurementSettings when a device is attached.
			EventCounterMeasurementSettings		= properties.TryGetValue<ULEventCounterMeasurementSettings>(SerializerKeys.EventCounterMeasurementSettings);
			FrequencyCounterMeasurementSettings = properties.TryGetValue<ULFrequencyCounterMeasurementSettings>(SerializerKeys.FrequencyCounterMeasurementSettings);
			PeriodCounterMeasurementSettings    = properties.TryGetValue<ULPeriodCounterMeasurementSettings>(SerializerKeys.PeriodCounterMeasurementSettings);
			PulseCounterMeasurementSettings     = properties.TryGetValue<ULPulseCounterMeasurementSettings>(SerializerKeys.PulseCounterMeasurementSettings);
			TimingCounterMeasurementSettings    = properties.TryGetValue<ULTimingCounterMeasurementSettings>(SerializerKeys.TimingCounterMeasurementSettings);
			

			// Set after the settings objects, so that the setter's GetSettings call picks up the
			// restored object for this subtype.
			SelectedCounterMeasurementSubType = properties.TryGetValue<CounterMeasurementSubType>(SerializerKeys.SelectedCounterMeasurementSubType);
		}

		#endregion
		#region Implementation of IGalsarenSerializable

		private static class SerializerKeys
		{
			public const string EventCounterMeasurementSettings     = "EventCounterMeasurementSettings";
			public const string FrequencyCounterMeasurementSettings = "FrequencyCounterMeasurementSettings";
			public const string PeriodCounterMeasurementSettings    = "PeriodCounterMeasurementSettings";
			public const string PulseCounterMeasurementSettings     = "PulseCounterMeasurementSettings";
			public const string TimingCounterMeasurementSettings    = "TimingCounterMeasurementSettings";
			public const string SelectedCounterMeasurementSubType   = "SelectedCounterMeasurementSubType";
		}
		
		#region Implementation of IGalsarenSerializable

		public override IDictionary<String, Object> GetSerializableProperties()
		{
			IDictionary<String, Object> serializableProperties = base.GetSerializableProperties();

			serializableProperties.Add( SerializerKeys.EventCounterMeasurementSettings, EventCounterMeasurementSettings );
			serializableProperties.Add( SerializerKeys.FrequencyCounterMeasurementSettings, FrequencyCounterMeasurementSettings );
			serializableProperties.Add( SerializerKeys.PeriodCounterMeasurementSettings, PeriodCounterMeasurementSettings);
			serializableProperties.Add( SerializerKeys.PulseCounterMeasurementSettings, PulseCounterMeasurementSettings );
			serializableProperties.Add( SerializerKeys.TimingCounterMeasurementSettings, TimingCounterMeasurementSettings );

			serializableProperties.Add( SerializerKeys.SelectedCounterMeasurementSubType, SelectedCounterMeasurementSubType);

			return serializableProperties;
		}
		#endregion

		#endregion

		#region Overrides of ULChannel
		/// <summary>
		/// The ULDevice associated with this Channel. May be set only once.
		/// </summary>
		public override ULDevice Device
		{
			get
			{
				return base.Device;
			}
			protected set
			{
				if ( base.Device != value )
				{
					base.Device = value;
					// Settings are created before the selection is resolved, so GetSettings can
					// return an object for a subtype whose settings were not saved.
					AddMissingMeasurementSettings();
					// Only fills an empty selection, and only for a subtype this device supports,
					// so a selection that is already set is kept.
					if (SelectedCounterMeasurementSettings == null && SupportedCounterMeasurementSubTypes.Contains(SelectedCounterMeasurementSubType))
						SelectedCounterMeasurementSettings = GetSettings(SelectedCounterMeasurementSubType);
				}
			}
		}

		private void AddMissingMeasurementSettings()
		{
			// Creates settings only for subtypes the device lists; settings for unlisted subtypes
			// keep whatever was restored, possibly null.
			foreach (CounterMeasurementSubType counterType in SupportedCounterMeasurementSubTypes)
			{
				switch (counterType)
				{
					case CounterMeasurementSubType.Events:
						if (EventCounterMeasurementSettings == null)
							EventCounterMeasurementSettings = new ULEventCounterMeasurementSettings(Device);
						break;
					case CounterMeasurementSubType.Frequency:
						if (FrequencyCounterMeasurementSettings == null)
							FrequencyCounterMeasurementSettings = new ULFrequencyCounterMeasurementSettings(Device);
						break;
					case CounterMeasurementSubType.Period:
						if (PeriodCounterMeasurementSettings == null)
							PeriodCounterMeasurementSettings = new ULPeriodCounterMeasurementSettings(Device);
						break;
					case CounterMeasurementSubType.Pulse:
						if (PulseCounterMeasurementSettings == null)
							PulseCounterMeasurementSettings = new ULPulseCounterMeasurementSettings(Device);
						break;
					case CounterMeasurementSubType.Timing:
						if (TimingCounterMeasurementSettings == null)
							TimingCounterMeasurementSettings = new ULTimingCounterMeasurementSettings(Device);
						break;
				}                
			}
		}

		/// <summary>
		/// True only for custom units with a non-identity mapping; a slope of 1 and an intercept of
		/// 0 skip scaling entirely.
		/// </summary>
		protected override bool DoScaleValues
		{
			get
			{
				if( SelectedCounterMeasurementSettings.SelectedUnits == Units.Custom)
				{
					var slope = SelectedCounterMeasurementSettings.CustomSlope;
					var intercept = SelectedCounterMeasurementSettings.CustomIntercept;
					return slope != 1.0 || intercept != 0.0;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Applies value * slope + intercept for custom units. For example, a slope of 2 and an
		/// intercept of 1 turn a reading of 3 into 7. Any other units return the value unchanged.
		/// </summary>
		protected override double ScaleValue( double value )
		{
			var units = SelectedCounterMeasurementSettings.SelectedUnits;
			if (units == Units.Custom )
			{
				var slope = SelectedCounterMeasurementSettings.CustomSlope;
				var intercept = SelectedCounterMeasurementSettings.CustomIntercept;
				if( slope != 1.0 || intercept != 0.0 )
					return value * slope + intercept;
			}
			return value;
		}
		#endregion

		#region Overrides of ULChannel

		#region Implementation of IHalChannel

		public override IList<MeasurementType> SupportedMeasurementTypes
		{
			get
			{
				// Builds a new single-item list on each call.
				return new List<MeasurementType> {MeasurementType.Counter};
			}
		}
		#endregion

		#region CounterChannel Properties

		public IList<CounterCountDirection> SupportedCounterDirections   => Device.Caps.Ci.SupportedCounterDirections;
		public IList<CounterStartEdgeDetection> SupportedCounterEdgeDetections=> Device.Caps.Ci.SupportedCounterEdgeDetections;
		public IList<CounterMeasurementSubType> SupportedCounterMeasurementSubTypes=>Device.Caps.Ci.SupportedCounterMeasurementSubTypes;
		/// <summary>
		/// There is no change check here: every assignment re-reads the settings through
		/// GetSettings, which throws InvalidOperationException for a subtype outside its five
		/// cases.
		/// </summary>
		public CounterMeasurementSubType SelectedCounterMeasurementSubType
        {
            get
            {
                return _selectedCounterMeasurementSubType;
            }
            set
            {
				_selectedCounterMeasurementSubType = value;
				SelectedCounterMeasurementSettings = GetSettings(value);
            }
        }

		public ULEventCounterMeasurementSettings EventCounterMeasurementSettings { get; private set; }
		public ULFrequencyCounterMeasurementSettings FrequencyCounterMeasurementSettings { get; private set; }
		public ULPeriodCounterMeasurementSettings PeriodCounterMeasurementSettings { get; private set; }
		public ULPulseCounterMeasurementSettings PulseCounterMeasurementSettings { get; private set; }
		public ULTimingCounterMeasurementSettings TimingCounterMeasurementSettings { get; private set; }

		/// <summary>
		/// Returns the stored object for the subtype, which is null if it has not yet been restored
		/// or created.
		/// </summary>
		public ULCiMeasurementSettings GetSettings( CounterMeasurementSubType type)
        {
            switch( type )
            {
                case CounterMeasurementSubType.Events:
                    return EventCounterMeasurementSettings; 
                case CounterMeasurementSubType.Frequency:
                    return FrequencyCounterMeasurementSettings; 
                case CounterMeasurementSubType.Pulse:
                    return PulseCounterMeasurementSettings; 
                case CounterMeasurementSubType.Period:
                    return PeriodCounterMeasurementSettings; 
                case CounterMeasurementSubType.Timing:
                    return TimingCounterMeasurementSettings; 
                default:
                    throw new InvalidOperationException("Unknown CounterMeasurementSubType");
            }
        }

		public ULCiMeasurementSettings SelectedCounterMeasurementSettings 
		{   
			get { return _selectedCounterMeasurementSettings; }
			set
			{
				_selectedCounterMeasurementSettings = value;
			}
		}
		#endregion


		#endregion

		#region Implementation of IHalChannel

		/// <summary>
		/// The channel itself offers only Units.None; custom units are chosen on the measurement
		/// settings objects.
		/// </summary>
		private static IList<Units> _supportedUnits = new[] 
		{
			Units.None
		};

		public override IList<Units> SupportedUnits
		{
			get { return _supportedUnits; }
		}

		#endregion

		#region Implementation of _CounterMeasurementSubSetting

		CounterMeasurementSubType _selectedCounterMeasurementSubType;
		ULCiMeasurementSettings _selectedCounterMeasurementSettings;
		#endregion
	}
}
