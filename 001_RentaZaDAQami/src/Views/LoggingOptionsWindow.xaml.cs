/*
 * Forwards Browse and OK clicks to the view model taken from the DataContext; OK closes only when
 * AcceptChanges returns true, while Cancel closes without consulting it.
 */
using RentaZa.DAQami.ViewModels;
using System.Windows;

namespace RentaZa.DAQami.Views
{
    public partial class LoggingOptionsWindow : Window
    {
        private LoggingOptionsWindowViewModel _viewModel;

        public LoggingOptionsWindow()
        {
            InitializeComponent();
            // Null if the DataContext is not this view model type, so the Browse and OK handlers
            // would then throw.
            _viewModel = this.DataContext as LoggingOptionsWindowViewModel;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.OpenBrowseDialog();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.AcceptChanges())
            {
                Close();
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
