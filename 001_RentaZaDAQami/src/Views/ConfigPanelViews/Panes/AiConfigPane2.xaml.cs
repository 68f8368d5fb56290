/*
 * Code-behind for a channel configuration pane. It turns a completed custom entry into a units
 * item built by the view model in DataContext. When the channel grid loads with no selection, it
 * selects the grid's first row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    /// <summary>
    /// Interaction logic for AiConfigPane2.xaml
    /// </summary>
    public partial class AiConfigPane2 : ChannelConfigPaneBase
    {
        public AiConfigPane2()
        {
            InitializeComponent();
        }

        // custom ut
        void OnCustomEntryCompleted(object sender, RoutedEventArgs args)
        {
            // Both direct casts throw InvalidCastException if the event args or the DataContext
            // are of another type.
            CustomEntryCompletedEventArgs eventData = (CustomEntryCompletedEventArgs)args;
            AiConfigPaneViewModel2 viewModel = (AiConfigPaneViewModel2)DataContext;
            eventData.Result = viewModel.CreateCustomUnitsItem(eventData.Value);
            // Marking the event handled means handlers later on the route skip it unless they are
            // registered for handled events.
            eventData.Handled = true;
        }

        void OnChannelGridLoaded(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            if (grid.SelectedItems != null && grid.SelectedItems.Count < 1)
            {
                // If ItemsSource is not an IList, or is an empty one, the selection is left as it
                // is.
                IList items = grid.ItemsSource as IList;
                if (items != null && items.Count > 0)
                {
                    grid.SelectedItems.Add(items[0]);
                }
            }
        }
    }
}
