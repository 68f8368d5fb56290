/*
 * Code-behind for a device menu item control; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.DeviceMenuViews
{
    /// <summary>
    /// Interaction logic for BasicDeviceItem.xaml
    /// </summary>
    public partial class BasicDeviceItem : UserControl
    {
        #region Construction

        public BasicDeviceItem()
        {
            InitializeComponent();
        }

        #endregion
    }
}
