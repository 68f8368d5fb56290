/*
 * Code-behind for the network device configuration pane, which only loads its XAML-defined content
 * on construction.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    /// <summary>
    /// Interaction logic for NetworkDeviceConfigPane.xaml
    /// </summary>
    public partial class NetworkDeviceConfigPane : UserControl
    {
        public NetworkDeviceConfigPane()
        {
            this.InitializeComponent();
        }
    }
}
