/*
 * Code-behind for the trial reminder window: it loads its XAML layout and handles one button,
 * whose click shows a fixed test message with Yes and No buttons through the application's own
 * message box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RentaZa.DAQami.ViewModels;

namespace RentaZa.DAQami.Views.Licensing
{
    /// <summary>
    /// Interaction logic for TrialNag.xaml
    /// </summary>
    public partial class TrialNag : Window
    {
        public TrialNag()
        {
            InitializeComponent();
        }

        private void OnTestDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Controls.DAQamiMessageBox.Show (
                    "Test Message",
                    "Test Caption",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
        }
    }
}
