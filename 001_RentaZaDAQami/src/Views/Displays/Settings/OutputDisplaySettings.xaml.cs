using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.Displays.Settings;

namespace RentaZa.DAQami.Views.Displays.Settings
{
    /// <summary>
    /// Interaction logic for OutputDisplaySettings.xaml
    /// </summary>
    public partial class OutputDisplaySettings : Window
    {
        public OutputDisplaySettings()
        {
            InitializeComponent();
        }

        private void OnTracesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors inside cells, so only changes
            // raised by a DataGrid itself are passed on.
            if (e.OriginalSource is DataGrid)
            {
                //  This selection is triggered by either the horizontal or vertical trace settings, so track which one triggered the event...
                DataGrid senderDataGrid = (DataGrid)e.OriginalSource;

                SettingsViewModel vm = ViewModel;
                if (vm != null)
                {
                    // The grid's DataContext tells the view model which trace list the changed
                    // rows belong to.
                    object senderType = senderDataGrid.DataContext;
                    //  Update the list of selected channels...
                    ViewModel.SelectedChannelsChanged(e.AddedItems, e.RemovedItems, senderType);
                }
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Reports the cancel to the ShowDialog caller as false.
            DialogResult = false;

            this.Close();
        }

        private SettingsViewModel ViewModel
        {
            get
            {
                return DataContext as SettingsViewModel;
            }
        }
    }
}
