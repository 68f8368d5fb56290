/*
 * Binds a DC output signal's single value: it is cached at construction and written through to the
 * signal on each change.
 */
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Analog
{
	public class DCSignalViewModel : OutputSignalViewModel
	{
		private readonly DCSignal _dcSignal;

		private double _value;
		private AoChannelModel _channelModel;

		public AoChannelModel ChannelModel
		{
			get 
			{ 
				return _channelModel;
			}
		}

		public DCSignalViewModel(AoChannelModel cm, DCSignal signal)
			: base(signal)
		{
			_dcSignal = signal;
			_value = _dcSignal.Value;
			_channelModel = cm;
		}

		/// <summary>
		/// Compares with the cached copy, not the signal, so later changes made directly on the
		/// DCSignal are not seen here.
		/// </summary>
		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value != value)
				{
					_value = value;
					_dcSignal.Value = value;
					OnPropertyChanged("Value");
				}
			}
		}

		public override string LocalizedName
		{
			get
			{
				return LocalizedResources.LocalizedOutputControls.Slider;
			}
		}
	}
}
