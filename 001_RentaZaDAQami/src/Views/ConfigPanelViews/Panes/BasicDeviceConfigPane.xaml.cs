/*
 * Code-behind for the basic device configuration pane; it only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    public partial class BasicDeviceConfigPane : UserControl
    {
        public BasicDeviceConfigPane()
        {
            this.InitializeComponent();
        }
    }
}
