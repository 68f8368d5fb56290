using System.Windows;

namespace RentaZa.DAQami.Views
{
    /// <summary>
    /// Interaction logic for AddNetworkDevicesWindow.xaml
    /// </summary>
    public partial class AddNetworkDevicesWindow : Window
    {
        public AddNetworkDevicesWindow()
        {
            // Builds the busy indicator, device grids and OK/Cancel buttons declared in the
            // markup.
            InitializeComponent();
        }
    }
}
