using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Tabs
{
    /// <summary>
    /// Currently does nothing, but is a placeholder in case the device configuration
    /// pane is ever needed in the future.
    /// </summary>
    public class DeviceConfigTabViewModel : ConfigTabViewModel
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceConfigTabViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
        }
    }
}
