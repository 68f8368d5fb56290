/*
 * Backs the configuration panel, holding device, sample-rate, channel and trigger tabs for the
 * device panel's current selection. A new panel builds its triggers tab from the HAL, while a
 * restored one takes that tab and the device panel from saved properties. Both paths then call
 * Init, which builds the other three tabs and follows selection changes. Selecting a device
 * enables the panel and decides whether the channels tab shows, and design-time views see both
 * flags as true.
 */
using System.ComponentModel;
using MelvaVik;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ConfigPanel.Tabs;
using System.Collections.Generic;

namespace RentaZa.DAQami.ViewModels.ConfigPanel
{
    public class ConfigPanelViewModel : ViewModel, IGalsarenSerializable
    {
        /// <summary>
        /// At design time every tab stays null and Init is skipped.
        /// </summary>
        public ConfigPanelViewModel(DevicePanelViewModel devicePanel, HalBase hal)
        {
            _devicePanel = devicePanel;
            //During design time, don't initialize;
            //when the profile is deserialized Init() is called by the other constructor
            if (!IsDesignTime)
            {
                _triggersTab = new TriggersConfigTabViewModel(hal);
                Init();
            }
        }

        public ConfigPanelViewModel(DeserializationResult properties)
        {
            // Only the device panel and triggers tab are restored; the other three tabs are
            // rebuilt by Init from the restored device panel.
            _devicePanel = properties.GetValue<DevicePanelViewModel>(SerializerKeys.DevicePanel);
            _triggersTab = properties.GetValue<TriggersConfigTabViewModel>(SerializerKeys.TriggersTab);

            Init();
        }

        private void Init()
        {
            // Runs before the tabs exist, so the setter's EnablePanel and ShowChannelsTab updates
            // happen first.
            SelectedDevice = _devicePanel.SelectedDevice;
            _deviceTab = new DeviceConfigTabViewModel(_devicePanel);
            _sampleRatesTab = new SampleRatesConfigTabViewModel(_devicePanel);
            _channelsTab = new ChannelsConfigTabViewModel(_devicePanel);

            // Later changes to the device panel's selection reach OnSelectedDeviceChanged, which
            // copies them into SelectedDevice.
            WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(_devicePanel, OnSelectedDeviceChanged);
        }

        private static class SerializerKeys
        {
            public const string TriggersTab = "TriggersTab";
            public const string DevicePanel = "DevicePanel";
        }

        #region IGalsarenSerializable implementation
        public IDictionary<string, object> GetSerializableProperties()
        {
            // Keys match those read by the deserialization constructor.
            return new Dictionary<string, object>()
            {
                {SerializerKeys.DevicePanel, _devicePanel},
                {SerializerKeys.TriggersTab, TriggersTab}
            };
        }
        #endregion IGalsarenSerializable implementation

        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");
                    // A null device disables the panel and leaves ShowChannelsTab unchanged;
                    // otherwise the channels tab shows only when the device has at least one
                    // channel, so a device with 0 channels hides it.
                    EnablePanel = (_selectedDevice != null);
                    if (_selectedDevice != null)
                        ShowChannelsTab = _selectedDevice.Channels.Count > 0;
                }
            }
        }

        #region Config Panel Tabs
        public SampleRatesConfigTabViewModel SampleRatesTab { get { return _sampleRatesTab; } }
        public TriggersConfigTabViewModel TriggersTab { get { return _triggersTab; } }
        public DeviceConfigTabViewModel DeviceTab { get { return _deviceTab; } }
        public ChannelsConfigTabViewModel ChannelsTab { get { return _channelsTab; } }

        public int TabIndex
        {
            get { return _tabIndex; }
            set
            {
                if (_tabIndex != value)
                {
                    _tabIndex = value;
                    OnPropertyChanged("TabIndex");
                }
            }
        }

        public bool EnablePanel
        {
            get
            {
                if (IsDesignTime) //Enable config panel for display during the design
                    return true;
                else
                    return _enablePanel;
            }
            set
            {
                if (_enablePanel != value)
                {
                    _enablePanel = value;
                    OnPropertyChanged("EnablePanel");
                }
            }
        }

        public bool ShowChannelsTab
        {
            get
            {
                if (IsDesignTime) //Enable config panel for display during the design
                    return true;
                else
                    return _showChannelsTab;
            }
            set
            {
                if (_showChannelsTab != value)
                {
                    _showChannelsTab = value;
                    OnPropertyChanged("ShowChannelsTab");
                }
            }
        }

        private int _tabIndex = 0;
        private bool _enablePanel;
        private DeviceConfigTabViewModel _deviceTab;
        private SampleRatesConfigTabViewModel _sampleRatesTab;
        private DevicePanelViewModel _devicePanel;
        private TriggersConfigTabViewModel _triggersTab;

        private bool _showChannelsTab;
        private ChannelsConfigTabViewModel _channelsTab;

        private void OnSelectedDeviceChanged(object sender, PropertyChangedEventArgs args)
        {
            // Sender and arguments are ignored and the selection is re-read; the setter's
            // inequality check makes a repeat with the same device a no-op.
            SelectedDevice = _devicePanel.SelectedDevice;
        }
        #endregion
    }
}
