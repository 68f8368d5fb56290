/*
 * Wraps a device's channel groups in view models, one for each kind present, and forwards changes
 * to any group's requested scan rate as one ChannelGroupRequestedScanRateChanged event. The
 * constructor picks the view model type for each kind and subscribes through the weak
 * PropertyChangedEventManager, filtered to RequestedScanRate. The accessors return null for kinds
 * the device lacks.
 */
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
    /// <summary>
    /// Identifies which channel group's requested scan rate changed.
    /// </summary>
    public class ScanRateChangedEventArgs : EventArgs
    {
        public ScanRateChangedEventArgs(ChannelGroupViewModel channelGroup)
        {
            this.ChannelGroup = channelGroup;
        }

        public ChannelGroupViewModel ChannelGroup { get; private set; }
    }

    public class ChannelGroupCollectionViewModel : ViewModel
    {
        #region Constructor

        public ChannelGroupCollectionViewModel(IDictionary<ChannelGroupType, HalChannelGroup> channelGroups, DeviceModel deviceModel) {
            this._deviceModel = deviceModel;

            // Each of the four keys is read directly, so the dictionary must contain all four; a
            // null value means the device lacks that group.
            if (channelGroups[ChannelGroupType.AnalogIn] != null)
            {
                this._analogChannelGroup = new ChannelGroupViewModel(channelGroups[ChannelGroupType.AnalogIn]);
                // The weak event manager keeps the group from holding a strong reference to this
                // collection, and only RequestedScanRate changes reach the handler.
                PropertyChangedEventManager.AddHandler(this._analogChannelGroup, this.OnChannelGroupRequestedRateChanged, "RequestedScanRate");
            }

            if (channelGroups[ChannelGroupType.DigitalIn] != null)
            {
                this._digitalChannelGroup = new ChannelGroupViewModel(channelGroups[ChannelGroupType.DigitalIn]);
                PropertyChangedEventManager.AddHandler(this._digitalChannelGroup, this.OnChannelGroupRequestedRateChanged, "RequestedScanRate");
            }

            if (channelGroups[ChannelGroupType.CounterIn] != null)
            {
                // Counter and composite groups need their concrete group types; any other type
                // fails the cast.
                this._counterChannelGroup = new CiChannelGroupViewModel((ULCiChannelGroup)channelGroups[ChannelGroupType.CounterIn]);
                PropertyChangedEventManager.AddHandler(this._counterChannelGroup, this.OnChannelGroupRequestedRateChanged, "RequestedScanRate");
            }

            if (channelGroups[ChannelGroupType.CompositeIn] != null)
            {
                this._compositeChannelGroup = new CompositeChannelGroupViewModel((CompositeInChannelGroup)channelGroups[ChannelGroupType.CompositeIn]);
                PropertyChangedEventManager.AddHandler(this._compositeChannelGroup, this.OnChannelGroupRequestedRateChanged, "RequestedScanRate");
            }
        }

        #endregion

        #region Members

        private DeviceModel _deviceModel;

        private ChannelGroupViewModel _analogChannelGroup;
        private ChannelGroupViewModel _digitalChannelGroup;
        private ChannelGroupViewModel _counterChannelGroup;
        private CompositeChannelGroupViewModel _compositeChannelGroup;

        #endregion

        #region Events

        /// <summary>
        /// The empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler<ScanRateChangedEventArgs> ChannelGroupRequestedScanRateChanged = delegate { };

        private void OnChannelGroupRequestedRateChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is the group view model whose requested scan rate changed.
            this.ChannelGroupRequestedScanRateChanged(this, new ScanRateChangedEventArgs((ChannelGroupViewModel)sender));
        }

        #endregion

        #region Accessors

        public ChannelGroupViewModel Analog
        {
            get { return _analogChannelGroup; }
        }
        public ChannelGroupViewModel Digital
        {
            get { return _digitalChannelGroup; }
        }
        public ChannelGroupViewModel Counter
        {
            get { return _counterChannelGroup; }
        }

        public CompositeChannelGroupViewModel Composite
        {
            get { return _compositeChannelGroup; }
        }

        #endregion
    }
}
