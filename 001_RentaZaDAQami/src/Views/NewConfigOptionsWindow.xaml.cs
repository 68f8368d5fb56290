namespace RentaZa.DAQami.Views
{
    using System.Windows;

    /// <summary>
    /// Asks whether a new configuration is made automatically or by hand. The markup makes its own
    /// NewConfigOptionsViewModel; its DialogResult closes the window.
    /// </summary>
    public partial class NewConfigOptionsWindow : Window
    {
        public NewConfigOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
