using System.Collections;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Panes
{
    /// <summary>
    /// Base of the channel configuration panes. Each pane works on the device selected in the
    /// device panel and hears which rows of its channel grids are selected.
    /// </summary>
    public abstract class ConfigPaneViewModel : ViewModel
    {
        private readonly DevicePanelViewModel _devicePanel;

        protected ConfigPaneViewModel(DevicePanelViewModel devicePanel)
        {
            _devicePanel = devicePanel;
        }

        public DevicePanelViewModel DevicePanel
        {
            get { return _devicePanel; }
        }

        /// <summary>
        /// Called by the pane view when the selection of one of its grids changes; viewModel is
        /// the DataContext of that grid. The base does nothing.
        /// </summary>
        public virtual void SelectedChannelsChanged(IEnumerable addedChannels, IEnumerable removedChannels, object viewModel)
        {
        }
    }
}
