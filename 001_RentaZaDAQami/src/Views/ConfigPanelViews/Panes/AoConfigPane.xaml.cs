using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    /// <summary>
    /// Interaction logic for AoConfigPane.xaml
    /// </summary>
    public partial class AoConfigPane : ChannelConfigPaneBase
    {
        private AoConfigPaneViewModel ViewModel => this.DataContext as AoConfigPaneViewModel;

        public AoConfigPane()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Select the first item in the ChannelGrid if nothing is edited or selected yet.
        /// </summary>
        private void OnChannelGridLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the pane is shown again, so an existing selection is kept
            // and only an empty one gets the first row.
            var grid = (DataGrid)sender;
            if (grid.SelectedItems != null && grid.SelectedItems.Count < 1)
            {
                var itemsSource = grid.ItemsSource as IList;
                // An empty source, or one that is not an IList, leaves nothing selected.
                if (itemsSource != null && itemsSource.Count > 0)
                    grid.SelectedItems.Add(itemsSource[0]);
            }
        }
    }
}
