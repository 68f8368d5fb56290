namespace RentaZa.DAQami.Views.Displays.Settings {
    using System.Windows;
    using System.Windows.Controls;
    using RentaZa.DAQami.ViewModels.Displays.Settings;

    public partial class GraphDisplaySettings {
        public GraphDisplaySettings() {
            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e) {
            // Click comes before the command: taking the focus makes a number box that Enter left
            // hand its typed value over first (number boxes update on focus loss, so that a
            // decimal point can be typed).
            OKButton.Focus();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) {
            // Makes ShowDialog return false to the caller.
            DialogResult = false;
            Close();
        }

        private GraphDisplaySettingsViewModel ViewModel { get { return DataContext as GraphDisplaySettingsViewModel; } }

        private void OnTracesGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged bubbles up from nested selectors, so only events raised by a
            // DataGrid are passed on.
            if (e.OriginalSource is DataGrid) {
                var dataGrid = (DataGrid)e.OriginalSource;
                var vm = ViewModel;
                if (vm != null) {
                    // The grid's DataContext is passed along so the view model can tell whose
                    // selection changed.
                    var dataContext = dataGrid.DataContext;
                    ViewModel.SelectedChannelsChanged(e.AddedItems, e.RemovedItems, dataContext);
                }
            }
        }
    }
}
