namespace RentaZa.DAQami.Views
{
    using System.Windows;

    /// <summary>
    /// Offers a detected device in place of a configured one that is missing at start. DataContext
    /// is the ReplaceDeviceDialogViewModel; its DialogResult closes the dialog.
    /// </summary>
    public partial class ReplaceDeviceDialog : Window
    {
        public ReplaceDeviceDialog()
        {
            InitializeComponent();
        }
    }
}
