/*
 * Binds a waveform output signal's parameters. Each is cached at construction and written through
 * to the WaveformSignal when it changes. The maximum frequency is taken from the signal through
 * MathUtils.RoundDown with 3 as the argument. It is refreshed on the signal's MaxFrequencyChanged
 * event, and a current frequency above the new maximum is lowered to it before MaxFrequency is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals;
using RentaZa.DAQami.Hal.UL.Enums;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Analog
{
	public class WaveformSignalViewModel : OutputSignalViewModel
	{
		private WaveformSignal _signal;
		private WaveformType _selectedWaveformType;
		private double _amplitude;
		private double _frequency;
		private double _dutyCycle;
		private ChannelModel _channelModel;
		private double _dcOffset;
		private double _phase;
		private double _maxFrequency;
		/// <summary>
		/// Every WaveformType member in declaration order, offered without asking the signal which
		/// types it accepts.
		/// </summary>
		private IList<WaveformType> _supportedWaveformTypes = ((WaveformType[])Enum.GetValues(typeof(WaveformType))).Cast<WaveformType>().ToArray();

		public IList<WaveformType> SupportedWaveformTypes
		{
			get
			{
				return _supportedWaveformTypes;
			}
		}

		public WaveformSignalViewModel(ChannelModel cm, WaveformSignal signal)
			: base(signal)
		{
			_channelModel = cm;
			_signal = signal;
			_selectedWaveformType = signal.WaveformType;
			_amplitude = signal.Amplitude;
			_frequency = signal.Frequency;
			_dutyCycle = signal.DutyCycle;
			_dcOffset = signal.DCOffset;
			_phase = signal.Phase;
			// Runs after _signal and _frequency are set, since it reads both and may lower
			// Frequency.
			UpdateMaxFrequency();

			// A weak handler, so the signal's event does not keep this view model alive.
			WeakEventManager<WaveformSignal, EventArgs>.AddHandler(signal, "MaxFrequencyChanged", this.OnSignalMaxFrequencyChanged);
		}

		public double MaxFrequency
		{
			get
			{
				return _maxFrequency;
			}
			private set
			{
				if (_maxFrequency != value)
				{
					_maxFrequency = value;
					OnPropertyChanged(() => MaxFrequency);
				}
			}
		}

		private void OnSignalMaxFrequencyChanged(object sender, EventArgs e)
		{
			UpdateMaxFrequency();
		}

		/// <summary>
		/// For example, with Frequency 5000 and a new maximum of 1000, Frequency becomes 1000 and
		/// is written to the signal before MaxFrequency changes.
		/// </summary>
		private void UpdateMaxFrequency()
		{
			double maxFrequency = MathUtils.RoundDown(_signal.MaxFrequency, 3);
			if (this.Frequency > maxFrequency)
			{
				this.Frequency = maxFrequency;
			}
			MaxFrequency = maxFrequency;
		}

		public ChannelModel ChannelModel
		{
			get 
			{ 
				return _channelModel;
			}
		}

		/// <summary>
		/// Each setter below compares against its cached field and writes to the signal only on
		/// change, so values changed directly on the WaveformSignal are not reflected.
		/// </summary>
		public WaveformType SelectedWaveformType
		{
			get
			{
				return _selectedWaveformType;
			}
			set
			{
				if (_selectedWaveformType != value)
				{
					_selectedWaveformType = value;
					_signal.WaveformType = value;
					OnPropertyChanged(() => SelectedWaveformType);
				}
			}
		}

		public double Amplitude
		{
			get
			{
				return _amplitude;
			}
			set
			{
				if (_amplitude != value)
				{
					_amplitude = value;
					_signal.Amplitude = value;
					OnPropertyChanged(() => Amplitude);
				}
			}
		}

		/// <summary>
		/// No upper bound is applied here; only UpdateMaxFrequency lowers the value.
		/// </summary>
		public double Frequency
		{
			get
			{
				return _frequency;
			}
			set
			{
				if (_frequency != value)
				{
					_frequency = value;
					_signal.Frequency = value;
					OnPropertyChanged(() => Frequency);
				}
			}
		}

		public double DutyCycle
		{
			get
			{
				return _dutyCycle;
			}
			set
			{
				if (_dutyCycle != value)
				{
					_dutyCycle = value;
					_signal.DutyCycle = value;
					OnPropertyChanged(() => DutyCycle);
				}
			}
		}

		public double DCOffset
		{
			get
			{
				return _dcOffset;
			}
			set
			{
				if (_dcOffset != value)
				{
					_dcOffset = value;
					_signal.DCOffset = value;
					OnPropertyChanged(() => DCOffset);
				}
			}
		}

		public double Phase
		{
			get
			{
				return _phase;
			}
			set
			{
				if (_phase != value)
				{
					_phase = value;
					_signal.Phase = value;
					OnPropertyChanged(() => Phase);
				}
			}
		}

		public override string LocalizedName
		{
			get
			{
				return LocalizedResources.LocalizedOutputControls.Waveform;
			}
		}
	}
}
