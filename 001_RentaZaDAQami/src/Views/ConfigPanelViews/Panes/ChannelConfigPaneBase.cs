/*
 * Base for channel config panes: forwards DataGrid selection changes to the pane's
 * ConfigPaneViewModel, passing the grid's DataContext as the source.
 */
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    public class ChannelConfigPaneBase : UserControl
    {
        private ConfigPaneViewModel ViewModel
        {
            get
            {
                return DataContext as ConfigPaneViewModel;
            }
        }

        protected virtual void OnChannelGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so changes from nested non-grid selectors are ignored.
            // Nothing is sent unless DataContext is a ConfigPaneViewModel.
            if (e.OriginalSource is DataGrid)
            {
                DataGrid grid = (DataGrid)e.OriginalSource;
                var vm = ViewModel;
                if (vm != null)
                {
                    object source = grid.DataContext;
                    ViewModel.SelectedChannelsChanged(e.AddedItems, e.RemovedItems, source);
                }
            }
        }
    }
}
