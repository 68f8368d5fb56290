namespace RentaZa.DAQami.Views.OpenDataFile
{
    using System.Windows;

    /// <summary>
    /// Lets the user pick the part of a large data file to load. DataContext is the
    /// OpenLargeTDMSDialogViewModel; its DialogResult closes the dialog.
    /// </summary>
    public partial class OpenLargeTDMSDialog : Window
    {
        public OpenLargeTDMSDialog()
        {
            InitializeComponent();
        }
    }
}
