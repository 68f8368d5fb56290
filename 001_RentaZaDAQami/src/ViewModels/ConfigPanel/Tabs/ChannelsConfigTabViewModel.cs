/*
 * Groups five configuration panes under one tab. All five are built from the same device panel in
 * the constructor, and the properties only return them.
 */
using RentaZa.DAQami.Helpers;
using JetBrains.Annotations;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Tabs
{
    public class ChannelsConfigTabViewModel : ConfigTabViewModel
    {
        private readonly AiConfigPaneViewModel2 _aiPane;
        private readonly AoConfigPaneViewModel _aoPane;
        private readonly DigitalConfigPaneViewModel _digitalPane;
        private readonly CiConfigPaneViewModel _ciPane;
        private readonly CoConfigPaneViewModel _coPane;

        public ChannelsConfigTabViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
            // DigitalConfigPaneViewModel and CiConfigPaneViewModel subscribe to the device panel
            // in their own constructors, so they follow device changes without this tab relaying
            // them.
            _aiPane = new AiConfigPaneViewModel2(devicePanel);
            _aoPane = new AoConfigPaneViewModel(devicePanel);
            _digitalPane = new DigitalConfigPaneViewModel(devicePanel);
            _ciPane = new CiConfigPaneViewModel(devicePanel);
            _coPane = new CoConfigPaneViewModel(devicePanel);
        }

        /// <summary>
        /// UsedImplicitly marks these getters as used through reflection or binding, so JetBrains
        /// analysis does not report them as unused.
        /// </summary>
        [UsedImplicitly]
        public AiConfigPaneViewModel2 AiPane
        {
            get { return _aiPane; }
        }

        [UsedImplicitly]
        public AoConfigPaneViewModel AoPane
        {
            get { return _aoPane; }
        }

        [UsedImplicitly]
        public DigitalConfigPaneViewModel DigitalPane
        {
            get { return _digitalPane; }
        }

        [UsedImplicitly]
        public CiConfigPaneViewModel CiPane
        {
            get { return _ciPane; }
        }

        [UsedImplicitly]
        public CoConfigPaneViewModel CoPane
        {
            get { return _coPane; }
        }
    }
}
