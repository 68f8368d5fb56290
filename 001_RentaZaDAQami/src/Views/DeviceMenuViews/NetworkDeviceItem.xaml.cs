/*
 * Code-behind for a network device menu item control; its constructor only loads the layout
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.DeviceMenuViews
{
    /// <summary>
    /// Interaction logic for NetworkDeviceItem.xaml
    /// </summary>
    public partial class NetworkDeviceItem : UserControl
    {
        #region Construction

        public NetworkDeviceItem()
        {
            InitializeComponent();
        }

        #endregion
    }
}
