/*
 * Acts as the view model for one line of a digital port. It ties a HAL digital channel to its port
 * model, keeps a per-channel data view over the port's shared data, and offers the output signals
 * the user may pick. Both constructors end in Init. Init builds the signal collections, fills
 * them, and rebuilds them whenever the channel group's hardware-paced output capability changes.
 * The deserializing constructor leaves the port unset until OnPortDeserializationComplete supplies
 * it, and OnFileLoadProgressChanged reads _port, so that call must come before file data arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using System.Windows;
using System.Windows.Media;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using NationalInstruments;
using Telerik.Windows.Controls;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System.Windows.Input;
using RentaZa.DAQami.Service;
using MelvaVik;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public class DigitalChannelModel : InputOutputChannelModel
    {
        /// <summary>
        /// Null after the deserializing constructor until OnPortDeserializationComplete assigns it.
        /// </summary>
        private DigitalPortModel _port;
        private int _portIndex;
        /// <summary>
        /// Mutable list behind the read-only wrapper returned by AvailableSignals, so binders can
        /// observe the list but not change it.
        /// </summary>
        private ObservableCollection<OutputSignalViewModel> _availableSignals;
        private ReadOnlyObservableCollection<OutputSignalViewModel> _availableSignalsAsReadOnly;

        private DelegateCommand _setSignalTypeCommand;
        /// <summary>
        /// Mirrors the HAL channel's chosen signal; write it only through SelectedSignal so the HAL
        /// side stays in step.
        /// </summary>
        private OutputSignalViewModel _selectedSignal;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalChannelModel"/> class.
        /// </summary>
        /// <param name="channel">Digital Channel whose ViewModelr this instance represents</param>
        /// <param name="port">The port of the Digital Channel</param>
        /// <param name="parentDevice"> </param>
        /// <param name="indexInPort">Channel number within the digital port</param>
        /// <param name="channelGroup">The channel group the channel is part of</param>
        public DigitalChannelModel(DeviceModel parentDevice, IDigitalChannel channel, DigitalPortModel port, ULChannelGroup channelGroup, SolidColorBrush color)
            : base(parentDevice, channel, channelGroup, color)
        {
            _port = port;
            PortIndex = port.GetIndex(channel);
            // PortIndex must be set first, because the data object reads its own slot of the
            // port's shared data at that index.
            _data = new DigitalChannelData(PortIndex, (ChannelData)port.Data);

            Init();
        }

        /// <summary>
        /// Constructor used by OpenFileCommand when only a stream (file) was provided to get settings from.
        /// </summary>
        /// <param name="properties">The properties that were read from the file</param>
        public DigitalChannelModel(DeserializationResult properties)
            : base(properties)
        {
            // No port information exists yet; SetPortInfo in OnPortDeserializationComplete fills
            // it in.
            _data = new DigitalChannelData();

            Init();
        }

        private void Init()
        {
            // UpdateAvailableSignals, called below, reads _availableSignals, so the collections
            // must exist by then.
            Util.InvokeOnUIThread(() =>
                {
                    _availableSignals = new ObservableCollection<OutputSignalViewModel>();
                    _availableSignalsAsReadOnly = new ReadOnlyObservableCollection<OutputSignalViewModel>(_availableSignals);
                }, System.Windows.Threading.DispatcherPriority.Send);
            _setSignalTypeCommand = new DelegateCommand(DoSetSignalType);

            UpdateAvailableSignals();

            // Weak subscription, so the channel group does not keep this model alive; the event is
            // named by a string, so renaming the event silently stops the refresh.
            WeakEventManager<ULDigitalChannelGroup, EventArgs>.AddHandler(
                DigitalChannelGroup, 
                "HardwarePacedOutputScanPossibleChanged", 
                OnHardwarePacedOutputScanPossibleChanged);
        }

        private void OnHardwarePacedOutputScanPossibleChanged(object sender, EventArgs e)
        {
            UpdateAvailableSignals();
        }

        /// <summary>
        /// Rebuilds the signal list from the HAL channel, keeping only BooleanSignal entries while
        /// hardware-paced output is impossible. Existing view models are reused by HAL-signal
        /// reference and only unmatched signals get new ones, so per-signal settings survive a
        /// rebuild. For example, if the capability turns off while a non-Boolean signal is chosen,
        /// that signal drops out and the selection falls to the first entry, which the setter
        /// writes back to the HAL channel.
        /// </summary>
        private void UpdateAvailableSignals()
        {
            List<OutputSignalViewModel> newSignals = new List<OutputSignalViewModel>();
            
            //reuse existing signals when possible to maintain the selected one
            var existingSignals = _availableSignals.ToArray();

            foreach (IOutputSignal signal in DigitalChannel.AvailableSignals)
            {
                //skip signals that require hardware paced output scan when it isn't enabled
                if (!DigitalChannelGroup.HardwarePacedOutputScanPossible && !(signal is BooleanSignal))
                {
                    continue;
                }

                OutputSignalViewModel signalViewModel = existingSignals.FirstOrDefault(item => item.HalSignal == signal);
                if (signalViewModel == null)
                {
                    signalViewModel = OutputSignalViewModelFactory.CreateViewModel(this, signal);
                }

                newSignals.Add(signalViewModel);
            }

            Util.InvokeOnUIThread(() =>
                {
                    _availableSignals.Clear();
                    foreach (var item in newSignals)
                    {
                        _availableSignals.Add(item);
                    }
                    
                    // Null when the HAL channel's signal was filtered out above.
                    SelectedSignal = _availableSignals.FirstOrDefault(signal => signal.HalSignal == DigitalChannel.SelectedSignal);
                    
                    // Falls back to the first entry; with an empty list SelectedSignal stays null
                    // and the HAL selection is left as it was.
                    if (SelectedSignal == null && _availableSignals.Any())
                    {
                        SelectedSignal = _availableSignals[0];
                    }

                }, System.Windows.Threading.DispatcherPriority.Send);
        }

        //Convenience properties
        private ULDigitalChannelGroup DigitalChannelGroup
        {
            get { return (ULDigitalChannelGroup) _channelGroup; }
        }

        private IDigitalChannel DigitalChannel
        {
            get { return (IDigitalChannel) _halChannel; }
        }

        /// <summary>
        /// Should be called when the port is deserialized so that the parent port model can be resolved.
        /// </summary>
        /// <param name="port"></param>
        public void OnPortDeserializationComplete(DigitalPortModel port)
        {
            // Finishes the setup the deserializing constructor left open: port, index within the
            // port, and the data view's link to the port's data.
            _port = port;
            PortIndex = port.GetIndex(DigitalChannel);

            ChannelData portData = (ChannelData)port.Data;
            ((DigitalChannelData) _data).SetPortInfo(PortIndex, portData);
        }

        /// <summary>
        /// Load events arrive per port, so only packets for this channel's port are handled. The
        /// first packet either restarts the data at the file's timing (active input) or empties it,
        /// and listeners are told either way. Data is then appended for every packet, the first
        /// included, only while the channel is an active input.
        /// </summary>
        protected override void OnFileLoadProgressChanged(object sender, FileLoadProgressChangedEventArgs e)
        {
            // only process if we are the channel
            if (e.Channel != _port.HalChannel)
            {
                return;
            }

            // we only deal with the first packet 
            if (e.IsFirstPacket)
            {
                // only leave data in if reading inputs from file, otherwise clear it
                if (IsActive && Direction == IODirection.Input)
                {
                    _data.Reset(new PrecisionDateTime(e.StartTime), e.ScanRate, e.IsIrregularTiming, e.StartIndex);
                    _data.StartAddingData();
                }
                else
                {
                    _data.Clear();
                }

                DataCleared();
            }

            // Irregular timing needs the per-sample time stamps; regular timing uses the scan rate
            // given at Reset.
            if (IsActive && Direction == IODirection.Input)
            {
                if (e.IsIrregularTiming)
                {
                    _data.AddData(e.Data, e.TimeStamps);
                    DataAdded(e.Data, e.TimeStamps);
                }
                else
                {
                    _data.AddData(e.Data);
                    DataAdded(e.Data);
                }
            }
        }

        #region Public Properties
        public int PortIndex
        {
            get { return _portIndex; }
            private set
            {
                if (_portIndex != value)
                {
                    _portIndex = value;
                    OnPropertyChanged("PortIndex");
                }
            }
        }

        public DigitalPortModel Port
        {
            get { return _port; }
        }
        #endregion

        public override ICommand SetSignalTypeCommand
        {
            get { return _setSignalTypeCommand; }
        }

        /// <summary>
        /// Null or non-OutputSignalViewModel arguments are ignored.
        /// </summary>
        private void DoSetSignalType(object obj)
        {
            var newSignal = obj as OutputSignalViewModel;
            if (newSignal != null)
            {
                SelectedSignal = newSignal;
            }
        }

        public override IList<OutputSignalViewModel> AvailableSignals
        {
            get { return _availableSignalsAsReadOnly; }
        }

        public override OutputSignalViewModel SelectedSignal
        {
            get { return _selectedSignal; }
            set
            {
                if (_selectedSignal != value)
                {
                    _selectedSignal = value;
                    // Setting null clears only the view-model selection; the HAL channel keeps its
                    // last signal.
                    if (value != null)
                    {
                        IOChannel.SelectedSignal = value.HalSignal;
                    }
                    OnPropertyChanged(() => SelectedSignal);
                }
            }
        }
    }
}
