namespace RentaZa.DAQami.Views.StatusBar
{
    using System.Windows.Controls;

    /// <summary>
    /// Status-bar warning that logging is disabled, with a purchase button. DataContext is the
    /// LoggingDisabledWarningViewModel.
    /// </summary>
    public partial class LoggingDisabledWarning : UserControl
    {
        public LoggingDisabledWarning()
        {
            InitializeComponent();
        }
    }
}
