using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
  /// <summary>
  /// Interaction logic for DigitalConfigPane.xaml
  /// </summary>
  public partial class DigitalConfigPane : ChannelConfigPaneBase
  {
    public DigitalConfigPane()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs on each Loaded event, so a selection the user already made is left untouched.
    /// </summary>
    private void OnChannelGridLoaded(object sender, RoutedEventArgs e)
    {
      DataGrid grid = (DataGrid)sender;

      // Set a default selection when the grid first loads.
      if ((grid.SelectedItems != null) && (grid.SelectedItems.Count < 1))
      {
        // Only an IList source supports indexing; other source types get no default selection.
        IList itemSource = grid.ItemsSource as IList;
        if ((itemSource != null) && (itemSource.Count > 0))
        {
          // Selects the first channel, giving the pane a channel to show when the grid loads.
          grid.SelectedItems.Add(itemSource[0]);
        }
      }
    }
  }
}
