/*
 * Channel pane derived from ChannelConfigPaneBase. Besides loading its XAML, it preselects the
 * first channel row once the channel grid has loaded, so a channel starts selected without user
 * action.
 */
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    /// <summary>
    /// Interaction logic for CiConfigPane.xaml
    /// </summary>
    public partial class CiConfigPane : ChannelConfigPaneBase
    {
        public CiConfigPane()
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
            // A sender that is not a DataGrid makes this cast throw.
            var grid = (DataGrid)sender;
            if (grid.SelectedItems != null && grid.SelectedItems.Count < 1)
            {
                var itemsSource = grid.ItemsSource as IList;
                // With 3 channels and none selected, the first channel is selected; an empty
                // source or one that is not an IList changes nothing.
                if (itemsSource != null && itemsSource.Count > 0)
                    grid.SelectedItems.Add(itemsSource[0]);
            }
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------
    }
}
