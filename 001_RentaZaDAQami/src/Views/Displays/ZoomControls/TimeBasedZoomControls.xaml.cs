/*
 * WPF user control whose constructor just loads the layout declared in its XAML.
 */
namespace RentaZa.DAQami.Views.Displays.ZoomControls {
    using System.Windows.Controls;

    public partial class TimeBasedZoomControls : UserControl {
        public TimeBasedZoomControls() {
            InitializeComponent();
        }
    }
}
