/*
 * Channel classes for a UL device: an abstract analog input channel that keeps its selected data
 * rate valid for the device, an abstract output channel that owns a list of output signals and a
 * lock-guarded selected signal, and a concrete analog output channel that adds voltage ranges and
 * clamps signal levels to the selected range. Each class overrides the Device setter and calls
 * base.Device first. For an analog output channel, this means the output-channel logic builds the
 * default signals before the analog class loads its supported ranges. Serialization works by each
 * level adding its own keys to the dictionary returned by its base, and the deserialization
 * constructors read the same keys back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
	public abstract class ULAnalogInputChannel : ULInputChannel, IDataRateChannel
	{
		#region Implementation of IScanChannel

		/// <summary>
		/// Starts with an empty handler, so the setter can raise the event without a null check.
		/// </summary>
		public event EventHandler<EventArgs> SelectedDataRateChanged = ( param0, param1 ) => { };

		private double _selectedDataRate;
		/// <summary>
		/// Filled from the device's analog input caps when Device is assigned, and null until then.
		/// </summary>
		private IList<Double> _supportedDataRates;
        
		#endregion

		#region Constructors

		public ULAnalogInputChannel(string name, ULChannelInfo channelInfo, ULDevice device) : base(name, channelInfo, device)
		{
		}

		public ULAnalogInputChannel(DeserializationResult properties) : base(properties)
		{
			// Assigned through the property, so SelectedDataRateChanged fires if the restored
			// value differs from the current one.
			SelectedDataRate = properties.TryGetValue<Double>(SerializerKeys.SelectedDataRate);
		}

		#endregion

		private static class SerializerKeys
		{
			public const string SelectedDataRate = "SelectedDataRate";
		}

		#region Overrides of ULChannel

		public override ULDevice Device
		{
			get
			{
				return base.Device;
			}
			protected set
			{
				// Only a different device triggers the work below, so reassigning the same device
				// keeps the chosen rate.
				if ( base.Device != value )
				{
					base.Device = value;
					if( value != null )
					{
						_supportedDataRates = value.Caps.Ai.SupportedDataRates;
						// The current rate is kept when the device lists it or lists no rates at
						// all. Otherwise 1000 is chosen if offered, else the first entry. With
						// rates {500, 1000, 2000} and a current rate of 0, the result is 1000;
						// with {500, 2000}, it is 500.
						if( _supportedDataRates.Count > 0 && !_supportedDataRates.Contains( SelectedDataRate ) )
						{
							// Select a default Data Rate if needed
							if( _supportedDataRates.Contains( 1000.0 ) ) // Prefer 1KHz
							{
								SelectedDataRate = 1000.0;
							}
							else SelectedDataRate = _supportedDataRates[0];
						}
					}
				}
			}
		}

		#endregion

		#region Implementation of IScanChannel

		public IList<Double> SupportedDataRates { get { return _supportedDataRates; } }
		public virtual double SelectedDataRate
		{
			get
			{
				return _selectedDataRate;
			}
			set
			{
				// Exact double comparison: the event fires only when the stored value actually
				// changes, and listeners see the new value already stored.
				if( _selectedDataRate != value )
				{
					_selectedDataRate = value;
					SelectedDataRateChanged( this, EventArgs.Empty );
				}
			}
		}

		#endregion

		#region Overrides of ULChannel

		#region Implementation of IGalsarenSerializable

		public override IDictionary<String, Object> GetSerializableProperties()
		{
			IDictionary<String, Object> serializableProperties = base.GetSerializableProperties();
			// IDictionary.Add throws if the key already exists, so this key must not also be added
			// by a base class.
			serializableProperties.Add( SerializerKeys.SelectedDataRate, SelectedDataRate );
			return serializableProperties;
		}
		#endregion

		#endregion
	}

	/// <summary>
	/// Base for output channels. It holds the signals a channel can generate, the one currently
	/// selected, and the device's maximum output scan rate, which it copies onto every available
	/// signal.
	/// </summary>
	public abstract class ULOutputChannel : ULChannel, IHalOutputChannel
	{
		#region Fields

		/// <summary>
		/// Guards only _selectedSignal; AvailableSignals and MaxOutputScanRate are read and written
		/// without it.
		/// </summary>
		readonly object _selectedSignalLock = new object();
		IOutputSignal _selectedSignal;
		private double _maxOutputScanRate;
		private IList<IOutputSignal> _availableSignals;

		#endregion

		/// <summary>
		/// Supplies the signal list used when a device is attached and no list was restored from
		/// saved data.
		/// </summary>
		protected abstract IList<IOutputSignal> GetDefaultAvailableSignals( ULDevice device );

		#region IHalOutputChannel Members

		public event EventHandler<SelectedSignalChangedEventArgs> SelectedSignalChanged = ( param0, param1 ) => { };

		/// <summary>
		/// The internal name of the channel (e.g., FREQ_OUT, VOLTAGE_OUT, ACCELEROMETER)
		/// </summary>
		public string InternalName { get; private set; }

		/// <summary>
		/// The signals that are available for the channel. This property must be set before SelectedSignal can be set.
		/// </summary>
		public IList<IOutputSignal> AvailableSignals
		{
			get { return _availableSignals; }
			protected set 
			{ 
				// Reference comparison: assigning the same list instance does nothing, while a new
				// list gets the current MaxOutputScanRate pushed onto each of its signals, so
				// every signal agrees with the channel.
				if( _availableSignals != value ) 
				{
					_availableSignals = value;
					// Set the MaxOutputScanRate on all the Signals.
					foreach( IOutputSignal signal in value ) signal.MaxOutputScanRate = MaxOutputScanRate;
				}
			}
		}

		/// <summary>
		/// The maximum scan rate that is available on the device for AO. This is used in signal generation 
		/// </summary>
		public double MaxOutputScanRate
		{
			get { return _maxOutputScanRate; }
			set 
			{
				if (_maxOutputScanRate != value)
				{
					_maxOutputScanRate = value;
					// Propagates the new rate to every signal already in the list, so this setter
					// expects AvailableSignals to be assigned.
					foreach (IOutputSignal signal in AvailableSignals) signal.MaxOutputScanRate = value;
				}
			}
		} 

		/// <summary>
		/// The signal type that is currently configured.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when setting a signal that is not in AvailableSignals</exception>
		public IOutputSignal SelectedSignal
		{
			get
			{
				bool lockWasTaken = false;
				IOutputSignal signal;

				try
				{
					// Monitor.Enter sets lockWasTaken only once the lock is held, so the finally
					// block releases the lock only if it was acquired.
					Monitor.Enter(_selectedSignalLock, ref lockWasTaken);
					signal = _selectedSignal;
				}
				finally
				{
					if (lockWasTaken) Monitor.Exit(_selectedSignalLock);
				}

				return signal;
			}
			set
			{
				// The membership check runs before the lock, so a value not in AvailableSignals
				// never reaches the field.
				if( !AvailableSignals.Contains(value) )
					throw new InvalidOperationException("Unknown signal selected");

				bool signalChanged = false;
				IOutputSignal oldValue = null;
				bool lockWasTaken = false;

				try
				{
					Monitor.Enter(_selectedSignalLock, ref lockWasTaken);
					if ( _selectedSignal != value )
					{
						oldValue = _selectedSignal;
						_selectedSignal = value;
						signalChanged = true;
					}
				}
				finally
				{
					if (lockWasTaken) Monitor.Exit(_selectedSignalLock);
				}

				// The event is raised after the lock is released, so handlers run without holding
				// it. The old value was captured inside the lock, so the event arguments match the
				// swap that took place.
				if (signalChanged) SelectedSignalChanged(this, new SelectedSignalChangedEventArgs(oldValue,value));
			}
		}
        
		#endregion
		#region Constructors

		public ULOutputChannel(String name, ULChannelInfo channelInfo, ULDevice device) : base(name, channelInfo.ChannelNumber, device)
		{
			InternalName = channelInfo.Name;
		}

		protected ULOutputChannel(DeserializationResult properties) : base(properties)
		{
			// InternalName is read with GetValue, while the signal list and the selection below
			// are read with TryGetValue.
			InternalName = properties.GetValue<String>(SerializerKeys.InternalName);
			

			IList<IOutputSignal> signals;
			if ( properties.TryGetValue(SerializerKeys.AvailableSignals, out signals) )
				AvailableSignals = signals;
			
			IOutputSignal selectedSignal;
			// When no selected signal was saved, the first restored signal is used instead.
			if ( !properties.TryGetValue(SerializerKeys.SelectedSignal, out selectedSignal) 
				&& AvailableSignals != null && AvailableSignals.Count > 0)
					selectedSignal = AvailableSignals[0];

			// Goes through the setter, so the restored selection has to be one of the restored
			// AvailableSignals or an InvalidOperationException is thrown.
			SelectedSignal = selectedSignal;
		}
		#endregion
		#region ULChannel Overrides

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
					if( value != null )
					{
						// A list restored from saved data is kept, and defaults are built only
						// when none exists. The first signal becomes the selection only if nothing
						// is selected yet.
						if (AvailableSignals == null)
							AvailableSignals = GetDefaultAvailableSignals(value);
						
						if ( SelectedSignal == null && AvailableSignals.Count > 0 )
							SelectedSignal = AvailableSignals[0];
					}
				}
			}
		}

		#region Implementation of IGalsarenSerializable

		public override IDictionary<String, Object> GetSerializableProperties()
		{
			IDictionary<String, Object> serializableProperties = base.GetSerializableProperties();
			serializableProperties.Add( SerializerKeys.InternalName, InternalName );
			serializableProperties.Add( SerializerKeys.SelectedSignal, SelectedSignal );
			serializableProperties.Add( SerializerKeys.AvailableSignals, AvailableSignals );
			return serializableProperties;
		}
		#endregion

		#region Serializer Keys
		static class SerializerKeys
		{
			public const string InternalName = "InternalName";
			public const string AvailableSignals = "AvailableSignals";
			public const string SelectedSignal = "SelectedSignal";
		} 
		#endregion

		#endregion
	}

	/// <summary>
	/// Analog output channel that measures voltage only, takes its ranges from the device's AO caps
	/// for this channel number, and offers a DC signal, plus a waveform signal when the device
	/// supports a pacer.
	/// </summary>
	public class ULAnalogOutputChannel : ULOutputChannel, IAnalogOutputChannel
	{
		#region Fields
		private static readonly IList<MeasurementType> _supportedMeasurementTypes = new[]{ MeasurementType.Voltage };
		private IList<Range> _supportedRanges;
		private Range _selectedRange;
		private IList<Units> _supportedUnits = new[] {Units.None, Units.Volts, Units.MilliVolts};

		#endregion

		#region Constructors
		/// <summary>
		/// The name is built from the channel number; for example, channel 2 becomes "AO2".
		/// </summary>
		public ULAnalogOutputChannel(ULChannelInfo channelInfo, ULDevice device) : base("AO" + channelInfo.ChannelNumber, channelInfo, device)
		{
			// Pick the first available range by default. SupportedRanges is set in the base class constructor.
			SelectedRange = _supportedRanges.FirstOrDefault();
		}

		public ULAnalogOutputChannel(DeserializationResult properties) : base(properties)
		{
			// Assigned through the setter, so the signals restored by the base constructor are
			// clamped to the restored range.
			SelectedRange = properties.GetValue<Range>(SerializerKeys.SelectedRange);
		}
		#endregion
		private static class SerializerKeys
		{
			public const string SelectedRange = "SelectedRange";
		}

		#region ULOutputChannel Overrides
		protected override IList<IOutputSignal> GetDefaultAvailableSignals( ULDevice device )
		{
			IList<IOutputSignal> availableSignals;
			if (device.Caps.Ao.IsPacerSupported)
			{
				availableSignals = new IOutputSignal[] {
					new RentaZa.DAQami.Hal.UL.OutputSignals.Analog.DCSignal(device, this),				
					new RentaZa.DAQami.Hal.UL.OutputSignals.Analog.WaveformSignal(device, this) };
			}
			else
			{
				availableSignals = new IOutputSignal[] { 
					new RentaZa.DAQami.Hal.UL.OutputSignals.Analog.DCSignal(device, this)
				};
			}
			// When this runs from the Device setter, the override below has not yet loaded the
			// ranges, so SelectedRange may still be null; in that case clamping is skipped until a
			// range is selected.
			ClampSignalAmplitudes(availableSignals);
			return availableSignals;
		}
		#endregion

		#region Implementation of IGalsarenSerializable

		public override IDictionary<String, Object> GetSerializableProperties()
		{
			IDictionary<String, Object> serializableProperties = base.GetSerializableProperties();
			serializableProperties.Add( SerializerKeys.SelectedRange, SelectedRange);
			return serializableProperties;
		}
		#endregion
		#region Implementation of IAnalogSignalChannel

		public IList<Range> SupportedRanges
		{
			get
			{
				return _supportedRanges;
			}
		}

		public Range SelectedRange
		{
			get
			{
				return _selectedRange;
			}
			set
			{
				// Reference comparison on Range: any different range object re-clamps all current
				// signals.
				if( _selectedRange != value )
				{
					_selectedRange = value;
					ClampSignalAmplitudes(AvailableSignals);
				}
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Limits each DC signal's Value and each waveform signal's Amplitude to the selected
		/// range's Min and Max using MathUtils.Clamp. Other signal types are left as they are, and
		/// nothing happens when the list or the range is null.
		/// </summary>
		void ClampSignalAmplitudes(IList<IOutputSignal> signals)
		{
			Range range = SelectedRange;
			if (signals != null) if (range != null)
				foreach (IOutputSignal signal in signals)
					if (signal is RentaZa.DAQami.Hal.UL.OutputSignals.Analog.DCSignal)
					{
						RentaZa.DAQami.Hal.UL.OutputSignals.Analog.DCSignal dcSignal = (RentaZa.DAQami.Hal.UL.OutputSignals.Analog.DCSignal)signal;
						dcSignal.Value = RentaZa.DAQami.Shared.MathUtils.Clamp(dcSignal.Value, range.Min, range.Max);
					}
					else if (signal is RentaZa.DAQami.Hal.UL.OutputSignals.Analog.WaveformSignal)
					{
						RentaZa.DAQami.Hal.UL.OutputSignals.Analog.WaveformSignal waveformSignal = (RentaZa.DAQami.Hal.UL.OutputSignals.Analog.WaveformSignal)signal;
						waveformSignal.Amplitude = RentaZa.DAQami.Shared.MathUtils.Clamp(waveformSignal.Amplitude, range.Min, range.Max);
					}
		}
		#endregion

		#region Implementation of IHalChannel

		public override IList<MeasurementType> SupportedMeasurementTypes
		{
			get { return _supportedMeasurementTypes; }
		}

		public override IList<Units> SupportedUnits
		{
			get { return _supportedUnits; }
		}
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
					if( value != null )
					{
						// Runs after the base setter has already built the default signals, and
						// loads the ranges for this ChannelNumber.
						_supportedRanges = value.Caps.Ao.GetSupportedRanges( ChannelNumber );
					}
				}
			}
		}
		#endregion
	}
}
