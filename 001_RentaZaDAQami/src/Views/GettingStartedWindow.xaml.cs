namespace RentaZa.DAQami.Views
{
    using System.Windows;

    /// <summary>
    /// Start-up window: new configuration, recent configurations and data files. The markup makes
    /// a GettingStartedViewModel for callers that pass none; its DialogResult closes the window.
    /// </summary>
    public partial class GettingStartedWindow : Window
    {
        public GettingStartedWindow()
        {
            InitializeComponent();
        }
    }
}
