namespace RentaZa.DAQami.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Toolbar of the main window: device and display menus, preview/log/stop, acquisition time,
    /// the configuration/display flip button and the gear menu. DataContext is the
    /// MainToolbarViewModel.
    /// </summary>
    public partial class MainToolbar : UserControl
    {
        public MainToolbar()
        {
            InitializeComponent();
        }
    }
}
