namespace RentaZa.DAQami.Views.Displays.Settings
{
    using System.Windows;

    /// <summary>
    /// Settings dialog of the scalar display (title, theme, trace names and colours, value font
    /// size). DataContext is the ScalarDisplaySettingsViewModel; its DialogResult closes the dialog.
    /// </summary>
    public partial class ScalarDisplaySettings : Window
    {
        public ScalarDisplaySettings()
        {
            InitializeComponent();
        }
    }
}
