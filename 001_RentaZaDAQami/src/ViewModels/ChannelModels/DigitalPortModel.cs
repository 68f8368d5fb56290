/*
 * Presents a digital port as a channel model whose bits are child DigitalChannelModel objects,
 * built from the HAL port's bits or restored from saved properties. Both constructors create the
 * child list and a list of active bits on the UI thread. They then watch each bit's IsActive so
 * that list gains or loses the bit as its state changes. The port reports its mask and in/out
 * abilities from the HAL port, saves its bit list with the base properties, and offers no
 * output-signal selection of its own.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq;
using System.Windows.Threading;
using MelvaVik;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public class DigitalPortModel : InputOutputChannelModel
    {
        /// <summary>
        /// The deserialization constructor reads back the same Channels key that
        /// GetSerializableProperties writes.
        /// </summary>
        private static class SerializerKeys
        {
            public const string Channels = "Channels";
        }


        //Gets the bit mask of the associated port, taken from its input info
        //or, if there is none, from its output info.
        public uint Mask
        {
            get
            {
                var inputInfo = HalPort.InputChannelInfo;
                // When the port has both, input info wins; output info is used only when
                // InputChannelInfo is null.
                return inputInfo != null ? inputInfo.Mask : HalPort.OutputChannelInfo.Mask;
            }
        }


        public int GetIndex(IInputChannelModel channel)
        {
            // The HalChannel is cast to IHalInputChannel, so a model whose HalChannel is another
            // type throws InvalidCastException before the lookup.
            return HalPort.IndexOf((IHalInputChannel)channel.HalChannel);
        }
        public int GetIndex(IHalInputChannel channel)
        {
            return HalPort.IndexOf(channel);
        }


        /// <summary>
        /// The port takes a colour for itself and one for each of its bits, so it gets the colour
        /// method rather than a colour.
        /// </summary>
        public DigitalPortModel(DeviceModel parentDevice, ULDigitalPort port, ULDigitalChannelGroup channelGroup, Func<SolidColorBrush> getNextColor)
            : base(parentDevice, port, channelGroup, getNextColor())
        {
            // getNextColor runs once for the port in the base call, then once per bit in
            // enumeration order, so with n bits the port takes the first colour and the bits the
            // next n. Send is the highest dispatcher priority.
            Util.InvokeOnUIThread(() =>
            {
                _activeChannels = new ObservableCollection<ChannelModel>();
                _activeChannelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_activeChannels);

                _data = new ChannelData();
                var channels = new List<DigitalChannelModel>();
                foreach (IDigitalChannel bit in port)
                {
                    var channel = new DigitalChannelModel(parentDevice, bit, this, channelGroup, getNextColor());
                    channels.Add(channel);
                    if (channel.IsActive)
                        _activeChannels.Add(channel);

                    // PropertyChangedEventManager holds the listener weakly, so subscribing to
                    // each bit does not keep this port alive.
                    PropertyChangedEventManager.AddHandler(channel, OnChannelActiveStateChanged, "IsActive");
                }
                _channels = channels;
            }, DispatcherPriority.Send);
        }

        public DigitalPortModel(DeserializationResult properties)
            : base(properties)
        {
            // The initial active entries follow the stored order; only later activations go
            // through the comparer insert.
            Util.InvokeOnUIThread(() =>
            {
                _activeChannels = new ObservableCollection<ChannelModel>();
                _activeChannelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_activeChannels);

                _data = new ChannelData();
                _channels = properties.GetValue<List<DigitalChannelModel>>(SerializerKeys.Channels);
                foreach (var channel in _channels)
                {
                    // Each restored channel is handed this port before its IsActive is read.
                    channel.OnPortDeserializationComplete(this);
                    if (channel.IsActive)
                        _activeChannels.Add(channel);

                    PropertyChangedEventManager.AddHandler(channel, OnChannelActiveStateChanged, "IsActive");
                }
            }, DispatcherPriority.Send);
        }

        private void OnChannelActiveStateChanged(object sender, EventArgs e)
        {
            DigitalChannelModel dcm = ((DigitalChannelModel)sender);
            // IsActive is read again inside the delegate, so the list follows the channel's state
            // when the delegate runs, not when the event fired.
            Util.InvokeOnUIThread(() =>
            {
                if (_channels.Contains(dcm) && dcm.IsActive)
                {
                    // Keeps a repeated IsActive notification from adding the channel twice.
                    if (!_activeChannels.Contains(dcm))
                    {
                        // Stops at the first active entry the comparer ranks after dcm and inserts
                        // there, else appends; for [A, C] with B ranked between them, the loop
                        // breaks at 1 and the list becomes [A, B, C].
                        var index = 0;
                        for (; index < _activeChannels.Count; index++)
                        {
                            if (_channelModelComparer.Compare(_activeChannels[index], dcm) > 0)
                                break;
                        }
                        _activeChannels.Insert(index, dcm);
                    }
                }
                else
                {
                    // Removal does not require the channel to belong to _channels; any inactive
                    // entry still in the list is dropped.
                    if (!dcm.IsActive && _activeChannels.Contains(dcm))
                        _activeChannels.Remove(dcm);
                }
            }, DispatcherPriority.Send);
        }

        public ReadOnlyObservableCollection<ChannelModel> ActiveChannels { get { return _activeChannelsAsReadOnly; } }


        public IReadOnlyList<DigitalChannelModel> Channels { get { return _channels; } }


        public override IDictionary<string, object> GetSerializableProperties()
        {
            var properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.Channels, Channels);

            return properties;
        }

        public bool SupportsMixedInOut { get { return IsBitwiseConfigurable || IsInOutPort; } }
        public bool IsInOutPort { get { return HalPort.ConfigType == PortConfigType.InOutNonConfig; } }
        public bool IsBitwiseConfigurable { get { return HalPort.BitwiseConfigurable; } }

        private ULDigitalPort HalPort { get { return (ULDigitalPort)_halChannel; } }


        public override ICommand SetSignalTypeCommand { get { return null; } }
        private static readonly ChannelModelComparer _channelModelComparer = new ChannelModelComparer();

        #region digital port IO control
        public override IList<OutputSignalViewModel> AvailableSignals { get { return null; } }

        public override OutputSignalViewModel SelectedSignal
        {
            get
            {
                //digital ports do not take this type of output signal
                return null;
            }
            set
            {
                //digital ports do not take this type of output signal
            }
        }
        #endregion
        private IReadOnlyList<DigitalChannelModel> _channels;
        private ObservableCollection<ChannelModel> _activeChannels;
        private ReadOnlyObservableCollection<ChannelModel> _activeChannelsAsReadOnly;
    }
}
