namespace RentaZa.DAQami.Views.StatusBar
{
    using System.Windows.Controls;

    /// <summary>
    /// Status-bar warning listing the channels with an open thermocouple. DataContext is the
    /// OpenTcWarningViewModel.
    /// </summary>
    public partial class OpenTcWarning : UserControl
    {
        public OpenTcWarning()
        {
            InitializeComponent();
        }
    }
}
