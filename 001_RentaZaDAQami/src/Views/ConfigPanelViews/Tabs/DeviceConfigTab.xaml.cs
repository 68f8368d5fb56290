/*
 * Code-behind for the device configuration tab; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Tabs
{
    /// <summary>
    /// Interaction logic for DeviceConfigTab.xaml
    /// </summary>
    public partial class DeviceConfigTab : UserControl
    {
        public DeviceConfigTab()
        {
            this.InitializeComponent();
        }
    }
}
