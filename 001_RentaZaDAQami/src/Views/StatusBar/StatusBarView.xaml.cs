namespace RentaZa.DAQami.Views.StatusBar
{
    using System.Windows.Controls;

    /// <summary>
    /// Status bar of the main window: acquisition state, actual rates and write-buffer usage.
    /// DataContext is the StatusBarViewModel.
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
