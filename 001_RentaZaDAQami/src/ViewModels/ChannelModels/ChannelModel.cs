/*
 * Wraps a hardware channel in a bindable view model. Name, measurement type and active state are
 * stored on the HAL channel, while display color and "previous" snapshots of active state, units
 * and direction are kept here. Objects are built either from live objects or from a
 * deserialization result; both paths end in Init, which subscribes weak handlers and sets UI state
 * on the UI thread. OutputChannelModel fixes the direction to output and builds a list of signal
 * view models whose selection is written back to the HAL output channel. AoChannelModel adds range
 * selection.
 */
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Resources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.DeviceModels;
using NationalInstruments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
	public abstract class ChannelModel : ViewModel, IParentNodeDeserializationListener, IGalsarenSerializable, IChannelModel
	{
		private bool _showUnitsList = true;

		/// <summary>
		/// These keys are shared by GetSerializableProperties and the deserialization constructor,
		/// so renaming one stops files written under the old key from loading that value.
		/// </summary>
		private static class SerializerKeys
		{
			public const string HalChannel = "HalChannel";
			public const string ChannelGroup = "ChannelGroup";
			public const string Color = "Color";
		}

		/// <summary>
		/// Default for SupportedUnits: a single read-only entry of Units.None, shared by every
		/// instance that does not override the property.
		/// </summary>
		private static readonly ReadOnlyObservableCollection<UnitsItem> _noSupportedUnits = new ReadOnlyObservableCollection<UnitsItem>(new ObservableCollection<UnitsItem>(new UnitsItem[] { new UnitsItem(Units.None) }));

		/// <summary>
		/// Returned by DeserializerParentNodeTypes; ParentNodeDeserializationComplete only acts
		/// when handed a DeviceModel.
		/// </summary>
		private static readonly IList<Type> _deserializerParentNodeTypes = new Type[] { typeof(DeviceModel) };

		public abstract PrecisionDateTime AcquisitionStartTime
		{
			get;
		}
		public abstract PrecisionDateTime AcquisitionEndTime
		{
			get;
		}
		public abstract IList<IODirection> SupportedDirections
		{
			get;
		}
		public abstract IODirection Direction
		{
			get;
			set;
		}

		protected bool _updateHardwareValues;
		protected readonly IHalChannel _halChannel;
		protected readonly ULChannelGroup _channelGroup;

		private SolidColorBrush _color;
		private bool _isActive;
		/// <summary>
		/// The previous-state fields are set only by OnAcquisitionStateChanged, OnFileLoadComplete
		/// and Init, and are exposed through the Previous* properties.
		/// </summary>
		private bool _previousIsActive;
		private UnitsItem _selectedUnits;
		private UnitsItem _previousUnits;
		private IODirection? _previousDirection;
		private DeviceModel _parentDevice;

		/// <summary>
		/// A null color falls back to transparent, assigned on the UI thread. Init runs inside this
		/// constructor, so the Direction override it reads executes before any derived constructor
		/// body.
		/// </summary>
		public ChannelModel(DeviceModel parentDevice, IHalChannel halChannel, ULChannelGroup channelGroup, SolidColorBrush color)
		{
			_parentDevice = parentDevice;
			_channelGroup = channelGroup;
			_halChannel = halChannel;

			if (color != null)
			{
				Color = color;
			}
			else
			{
				Util.InvokeOnUIThread(() => Color = ColorSwatches.Transparent, DispatcherPriority.Send);
			}

			Init();
		}

		/// <summary>
		/// No parent device is known here; ParentDevice stays null until
		/// ParentNodeDeserializationComplete supplies it.
		/// </summary>
		public ChannelModel(DeserializationResult properties)
		{
			_channelGroup = properties.GetValue<ULChannelGroup>(SerializerKeys.ChannelGroup);
			_halChannel = properties.GetValue<IHalChannel>(SerializerKeys.HalChannel);
			SerializableColor color = properties.GetValue<SerializableColor>(SerializerKeys.Color);
			Util.InvokeOnUIThread(() =>
			{
				Color = ColorSwatches.GetColorFromSwatch(color.Color);

				// For example, a version 2.5 file with a transparent saved color gets
				// BrushSwatchA1, while a version 3.0 file keeps transparent.
				if (properties.FileVersion < 3.0 && Color == ColorSwatches.Transparent)
				{
					Color = ColorSwatches.BrushSwatchA1;
				}
			}, DispatcherPriority.Send);

			Init();
		}

		public IList<Type> DeserializerParentNodeTypes
		{
			get
			{
				return _deserializerParentNodeTypes;
			}
		}

		/// <summary>
		/// Until this runs for a deserialized channel, ToString uses the base form and
		/// IsSamePhysicalChannel cannot be used, because it reads ParentDevice.
		/// </summary>
		public virtual void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
		{
			if (obj is DeviceModel)
			{
				_parentDevice = (DeviceModel)obj;
			}
		}

		public IHalChannel HalChannel
		{
			get
			{
				return _halChannel;
			}
		}

		/// <summary>
		/// Writes the three keys the deserialization constructor reads. The brush is read on the UI
		/// thread, so color is only non-null here if InvokeOnUIThread has run the delegate before
		/// returning.
		/// </summary>
		public virtual IDictionary<string, object> GetSerializableProperties()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result.Add(SerializerKeys.HalChannel, _halChannel);
			result.Add(SerializerKeys.ChannelGroup, _channelGroup);
			SerializableColor color = null;
			Util.InvokeOnUIThread(() => color = new SerializableColor(Color.Color), DispatcherPriority.Send);
			result.Add(SerializerKeys.Color, color);
			return result;
		}

		/// <summary>
		/// Seeds PreviousDirection and copies the HAL channel's active flag through the IsActive
		/// setter. It then attaches weak handlers, which do not keep this object alive, for
		/// acquisition state, HAL active changes and file-load completion.
		/// </summary>
		private void Init()
		{
			_previousDirection = Direction;
			IsActive = _halChannel.IsActive;
			WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);
			WeakEventManager<IHalChannel, IsActiveChangedEventArgs>.AddHandler(_halChannel, "IsActiveChanged", OnHalChannelIsActiveChanged);
			WeakEventHandlers.AddWeakFileLoadCompleteHandler(App.Services.HistoryDataService, OnFileLoadComplete);

			Util.InvokeOnUIThread(() =>
			{
				// Name compares against the HAL channel's own name, so this raises no change
				// unless the name differs.
				Name = _halChannel.Name;
				ShowUnitsList = true;
			}, DispatcherPriority.Send);
		}

		/// <summary>
		/// Physical identity means the same physical device, the same channel group type and the
		/// same channel number; name, color and state are ignored. For example, channel 0 in an
		/// analog-input group and channel 0 in an analog-output group on one device give false.
		/// other.ParentDevice must be set.
		/// </summary>
		internal bool IsSamePhysicalChannel(ChannelModel other)
		{
			if (other == null)
			{
				return false;
			}

			if (!other.ParentDevice.IsSamePhysicalDevice(ParentDevice))
			{
				return false;
			}

			if (other._channelGroup.GroupType != _channelGroup.GroupType)
			{
				return false;
			}

			if (other.ChannelNumber != ChannelNumber)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gives "device:name"; for example, a device string "Dev1" and name "CH0" give "Dev1:CH0".
		/// </summary>
		public override string ToString()
		{
			if (ParentDevice != null)
			{
				return string.Concat(ParentDevice.ToString(), ":", Name);
			}

			return base.ToString();
		}
		/// <summary>
		/// On Armed, the active flag is always recorded, but units and direction are captured only
		/// for active channels. An inactive channel therefore keeps its earlier PreviousUnits and
		/// PreviousDirection.
		/// </summary>
		protected virtual void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
		{
			if (e.NewState == ScanStatus.Armed)
			{
				PreviousIsActive = this.IsActive;
				if (this.IsActive)
				{
					PreviousUnits = SelectedUnits;
					PreviousDirection = Direction;
				}
			}
		}

		/// <summary>
		/// Unlike arming, a completed history file load snapshots all three values whether or not
		/// the channel is active.
		/// </summary>
		protected virtual void OnFileLoadComplete(object sender, EventArgs e)
		{
			PreviousIsActive = IsActive;
			PreviousUnits = SelectedUnits;
			PreviousDirection = Direction;
		}

		/// <summary>
		/// The setter writes the value back to the HAL channel only when it differs from the cached
		/// flag.
		/// </summary>
		private void OnHalChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
		{
            IsActive = e.NewValue;
        }

		/// <summary>
		/// Detaches the weak HAL active-change and file-load handlers added in Init when disposing
		/// explicitly.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				WeakEventManager<IHalChannel, IsActiveChangedEventArgs>.RemoveHandler(_halChannel, "IsActiveChanged", OnHalChannelIsActiveChanged);
				WeakEventHandlers.RemoveWeakFileLoadCompleteHandler(App.Services.HistoryDataService, OnFileLoadComplete);
			}
		}

		public DeviceModel ParentDevice
		{
			get
			{
				return _parentDevice;
			}
		}

		public int ChannelNumber
		{
			get
			{
				return _halChannel.ChannelNumber;
			}
		}

		/// <summary>
		/// Fixed at 25; the Name setter does not check it.
		/// </summary>
		public static int MaxNameLength
		{
			get
			{
				return 25;
			}
		}

		/// <summary>
		/// There is no local field, so the view model and the HAL channel cannot disagree. Change
		/// notification is raised only for changes made through this setter.
		/// </summary>
		public string Name
		{
			get
			{
				return _halChannel.Name;
			}
			set
			{
				if (_halChannel.Name != value)
				{
					_halChannel.Name = value;
					OnPropertyChanged(() => Name);
				}
			}
		}

		public bool PreviousIsActive
		{
			get
			{
				return _previousIsActive;
			}
			set
			{
				if (_previousIsActive != value)
				{
					_previousIsActive = value;
					OnPropertyChanged("PreviousIsActive");
				}
			}
		}

		/// <summary>
		/// The value is cached locally and pushed to the HAL channel on change. The notification is
		/// marshalled to the UI thread whichever thread sets it, including the HAL event handler.
		/// </summary>
		public virtual bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					_halChannel.IsActive = value;
					Util.InvokeOnUIThread(new Action(NotifyIsActiveChanged), DispatcherPriority.Send);
				}
			}
		}

		/// <summary>
		/// Brushes are compared by reference, so a new brush of the same color still raises a
		/// change.
		/// </summary>
		public SolidColorBrush Color
		{
			get
			{
				return this._color;
			}
			set
			{
				if (this._color != value)
				{
					this._color = value;
					OnPropertyChanged(() => Color);
				}
			}
		}

		public IList<MeasurementType> SupportedMeasurementTypes
		{
			get
			{
				return _halChannel.SupportedMeasurementTypes;
			}
		}

		/// <summary>
		/// A value equal to the current one returns silently. Any other value not in
		/// SupportedMeasurementTypes throws InvalidOperationException before the HAL channel is
		/// touched.
		/// </summary>
		public virtual MeasurementType SelectedMeasurementType
		{
			get
			{
				return _halChannel.SelectedMeasurementType;
			}
			set
			{
				if (_halChannel.SelectedMeasurementType != value)
				{
					if (!SupportedMeasurementTypes.Contains(value))
					{
						throw new InvalidOperationException("Attempted to set an unsupported MeasurementType");
					}
					_halChannel.SelectedMeasurementType = value;
					OnPropertyChanged(() => SelectedMeasurementType);
				}
			}
		}

		public bool ShowUnitsList
		{
			get
			{
				return _showUnitsList;
			}
			set
			{
				if (_showUnitsList != value)
				{
					_showUnitsList = value;
					OnPropertyChanged(() => ShowUnitsList);
				}
			}
		}

		public virtual UnitsItem SelectedUnits
		{
			get
			{
				return _selectedUnits;
			}
			set
			{
				if (_selectedUnits != value)
				{
					_selectedUnits = value;
					OnPropertyChanged(() => SelectedUnits);
				}
			}
		}

		public UnitsItem PreviousUnits
		{
			get
			{
				return _previousUnits;
			}
			set
			{
				if (_previousUnits != value)
				{
					_previousUnits = value;
					OnPropertyChanged(() => PreviousUnits);
				}
			}
		}

		public virtual ReadOnlyObservableCollection<UnitsItem> SupportedUnits
		{
			get
			{
				return _noSupportedUnits;
			}
		}

		/// <summary>
		/// The setter is private, so only Init and the two snapshot handlers change it.
		/// </summary>
		public IODirection? PreviousDirection
		{
			get
			{
				return this._previousDirection;
			}
			private set
			{
				if (this._previousDirection != value)
				{
					this._previousDirection = value;
					OnPropertyChanged(() => PreviousDirection);
				}
			}
		}

		/// <summary>
		/// Notifies an update on IsActive. Update on the UI Thread
		/// </summary>
		private void NotifyIsActiveChanged()
		{
			OnPropertyChanged(() => IsActive);
		}

	}

	/// <summary>
	/// Output-only channel whose signal choices come from the HAL output channel. The base
	/// constructor, including its own Init, finishes before this class's Init runs.
	/// </summary>
	public abstract class OutputChannelModel : ChannelModel, IOutputChannelModel
	{
		private static readonly IList<IODirection> SUPPORTED_DIRECTIONS = new IODirection[] { IODirection.Output };

		private ObservableCollection<OutputSignals.OutputSignalViewModel> _availableSignals;
		private ReadOnlyObservableCollection<OutputSignals.OutputSignalViewModel> _availableSignalsAsReadOnly;
		private OutputSignals.OutputSignalViewModel _selectedSignal;
		private System.Windows.Input.ICommand _setSignalTypeCommand;

		public OutputChannelModel(DeviceModel parentDevice, Hal.Channels.IHalOutputChannel halChannel, ULChannelGroup channelGroup, SolidColorBrush color)
			: base(parentDevice, halChannel, channelGroup, color)
		{
			Init();
		}

		public OutputChannelModel(DeserializationResult properties)
			: base(properties)
		{
			Init();
		}

		/// <summary>
		/// Signal view models are built on the calling thread; the collections and the selection
		/// are set on the UI thread. If no view model wraps the channel's current signal,
		/// FirstOrDefault gives null, and since _selectedSignal is already null the setter does
		/// nothing.
		/// </summary>
		private void Init()
		{
			var availableSignals = CreateSignalViewModels();
			Util.InvokeOnUIThread(delegate
			{
				_availableSignals = new ObservableCollection<OutputSignals.OutputSignalViewModel>(availableSignals);
				_availableSignalsAsReadOnly = new ReadOnlyObservableCollection<OutputSignals.OutputSignalViewModel>(_availableSignals);

				SelectedSignal = _availableSignals.FirstOrDefault(signal => signal.HalSignal == OutputChannel.SelectedSignal);
			}, DispatcherPriority.Send);

			_setSignalTypeCommand = new Telerik.Windows.Controls.DelegateCommand(DoSetSignalType);
		}

		/// <summary>
		/// A null AvailableSignals gives an empty list, and signals the factory returns null for
		/// are skipped.
		/// </summary>
		private IList<OutputSignals.OutputSignalViewModel> CreateSignalViewModels()
		{
			var signals = OutputChannel.AvailableSignals;
			var signalViewModels = new List<OutputSignals.OutputSignalViewModel>();

			if (signals != null)
			{
				foreach (var signal in signals)
				{
					var signalViewModel = OutputSignals.OutputSignalViewModelFactory.CreateViewModel(this, signal);
					if (signalViewModel != null)
					{
						signalViewModels.Add(signalViewModel);
					}
				}
			}
			return signalViewModels;
		}

		/// <summary>
		/// Same as the parameterless overload but reads the given channel instead of OutputChannel.
		/// </summary>
		private IList<OutputSignals.OutputSignalViewModel> CreateSignalViewModels(IHalOutputChannel channel)
		{
			var signalViewModels = new List<OutputSignals.OutputSignalViewModel>();

			if (channel.AvailableSignals != null)
			{
				foreach (var signal in channel.AvailableSignals)
				{
					var signalViewModel = OutputSignals.OutputSignalViewModelFactory.CreateViewModel(this, signal);
					if (signalViewModel != null)
					{
						signalViewModels.Add(signalViewModel);
					}
				}
			}
			return signalViewModels;
		}
		/// <summary>
		/// The 'as' cast gives null when the stored HAL channel is not an output channel.
		/// </summary>
		private IHalOutputChannel OutputChannel
		{
			get { return _halChannel as IHalOutputChannel; }
		}

		public System.Windows.Input.ICommand SetSignalTypeCommand
		{
			get { return _setSignalTypeCommand; }
		}

		/// <summary>
		/// The command parameter is ignored unless it is an OutputSignalViewModel.
		/// </summary>
		private void DoSetSignalType(object obj)
		{
			var signal = obj as OutputSignals.OutputSignalViewModel;
			if (signal != null)
			{
				SelectedSignal = signal;
			}
		}

		#region IOutputChannelModel interface

		/// <summary>
		/// Stays null until the UI-thread part of Init has run.
		/// </summary>
		public IList<OutputSignals.OutputSignalViewModel> AvailableSignals
		{
			get { return _availableSignalsAsReadOnly; }
		}

		/// <summary>
		/// The value must be non-null whenever it differs from the current selection, because its
		/// HalSignal is written to the HAL channel.
		/// </summary>
		public OutputSignals.OutputSignalViewModel SelectedSignal
		{
			get { return _selectedSignal; }
			set
			{
				if (_selectedSignal != value)
				{
					_selectedSignal = value;
					OutputChannel.SelectedSignal = value.HalSignal;
					OnPropertyChanged(() => SelectedSignal);
				}
			}
		}
		#endregion

		#region Overridden Properties
		/// <summary>
		/// The DateTime MinValue and MaxValue sentinels map to the matching PrecisionDateTime
		/// sentinels instead of being converted.
		/// </summary>
		public override PrecisionDateTime AcquisitionStartTime
		{
			get
			{
				DateTime outputStartTime = _channelGroup.OutputStartTime;
				if (outputStartTime == DateTime.MinValue)
				{
					return PrecisionDateTime.MinValue;
				}
				if (outputStartTime == DateTime.MaxValue)
				{
					return PrecisionDateTime.MaxValue;
				}
				return PrecisionDateTime.FromDateTime(outputStartTime);
			}
		}
		/// <summary>
		/// When the group has no real end (MinValue or MaxValue) and this active channel is
		/// running, returns the current time so the end follows the present. For example, a
		/// MinValue end gives Now while running, and MinValue once stopped.
		/// </summary>
		public override PrecisionDateTime AcquisitionEndTime
		{
			get
			{
				DateTime outputEndTime = _channelGroup.OutputEndTime;
				if (outputEndTime == DateTime.MinValue || outputEndTime == DateTime.MaxValue)
				{
					if (IsActive && App.Services.AcquisitionDataService.State == ScanStatus.Running)
					{
						return PrecisionDateTime.Now;
					}
					if (outputEndTime == DateTime.MinValue)
					{
						return PrecisionDateTime.MinValue;
					}
					if (outputEndTime == DateTime.MaxValue)
					{
						return PrecisionDateTime.MaxValue;
					}
				}
				return PrecisionDateTime.FromDateTime(outputEndTime);
			}
		}

		public override IList<IODirection> SupportedDirections
		{
			get { return SUPPORTED_DIRECTIONS; }
		}

		/// <summary>
		/// Reading always gives Output. Setting Output does nothing, and any other value throws.
		/// </summary>
		public override IODirection Direction
		{
			get
			{
				return IODirection.Output;
			}
			set
			{
				if (value != IODirection.Output)
				{
					throw new InvalidOperationException("Only output supported on this channel type");
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Analog output channel. Range access requires the HAL channel to be a ULAnalogOutputChannel,
	/// since HalAoChannel is an 'as' cast.
	/// </summary>
	public class AoChannelModel : OutputChannelModel
	{
		public AoChannelModel(DeviceModel parentDevice, Hal.Channels.IHalOutputChannel channel, ULChannelGroup channelGroup, SolidColorBrush color)
			: base(parentDevice, channel, channelGroup, color)
		{
		}

		public AoChannelModel(DeserializationResult properties)
			: base(properties)
		{
		}

		private Hal.UL.Channels.ULAnalogOutputChannel HalAoChannel
		{
			get { return _halChannel as Hal.UL.Channels.ULAnalogOutputChannel; }
		}

		/// <summary>
		/// Notifies only when the HAL channel's current range differs from the new one.
		/// </summary>
		public Hal.Range SelectedRange
		{
			get
			{
				return HalAoChannel.SelectedRange;
			}
			set
			{
				if (HalAoChannel.SelectedRange != value)
				{
					HalAoChannel.SelectedRange = value;
					OnPropertyChanged(() => SelectedRange);
				}
			}
		}

        public IList<Hal.Range> SupportedRanges
		{
			get
			{
				return HalAoChannel.SupportedRanges;
			}
		}
    }
}
