/*
 * Code-behind for a WPF user control; the constructor only loads the layout defined in XAML.
 */
namespace RentaZa.DAQami.Views.Displays.ZoomControls {
    using System.Windows.Controls;

    public partial class MultiplierBasedZoomControls : UserControl {
        public MultiplierBasedZoomControls() {
            InitializeComponent();
        }
    }
}
