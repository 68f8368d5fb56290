/*
 * Base for configuration tabs that copies the device panel's selected device into SelectedDevice
 * and raises a change notice only when the device differs.
 */
using System.ComponentModel;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Tabs
{
    public abstract class ConfigTabViewModel : ViewModel
    {
        private DeviceModel _selectedDevice;
        protected DevicePanelViewModel _devicePanel;
        
        public ConfigTabViewModel(DevicePanelViewModel devicePanel)
        {
            // At design time nothing is wired up, so _devicePanel and SelectedDevice stay null.
            // Otherwise the current device is copied before the weak handler is added.
            if (!DAQamiViewModelBase.IsDesignTime)
            {
                _devicePanel = devicePanel;
                SelectedDevice = devicePanel.SelectedDevice;
                WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(devicePanel, OnSelectedDeviceChanged);
            }
        }

        public virtual DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");
                }
            }
        }

        private void OnSelectedDeviceChanged(object sender, PropertyChangedEventArgs args)
        {
            SelectedDevice = _devicePanel.SelectedDevice;
        }
    }
}
