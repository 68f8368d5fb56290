/*
 * Channel pane on ChannelConfigPaneBase that loads its XAML and, once its channel grid loads with
 * nothing selected, selects the grid's first item.
 */
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    /// <summary>
    /// Interaction logic for CoConfigPane.xaml
    /// </summary>
    public partial class CoConfigPane : ChannelConfigPaneBase
    {
        public CoConfigPane()
        {
            this.InitializeComponent();
        }

        //------------------------------------------------------------
        #region Private 
        //------------------------------------------------------------
        /// <summary>
        /// Select the first item in the ChannelGrid if nothing is edited or selected yet.
        /// </summary>
        private void OnChannelGridLoaded(object sender, RoutedEventArgs e)
        {
            var grid = (DataGrid)sender;
            // Any existing selection is kept; only a selection count of zero leads to the default
            // pick.
            if (grid.SelectedItems != null && grid.SelectedItems.Count < 1)
            {
                var itemsSource = grid.ItemsSource as IList;
                // A source that does not implement IList, or that has no items, leaves the grid
                // with no selection.
                if (itemsSource != null && itemsSource.Count > 0)
                    grid.SelectedItems.Add(itemsSource[0]);
            }
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------
    }
}
