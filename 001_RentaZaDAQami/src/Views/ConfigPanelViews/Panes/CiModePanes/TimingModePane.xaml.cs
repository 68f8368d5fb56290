/*
 * Timing mode pane; it loads its XAML, and CiModePane provides lookup of the parent view model on
 * load.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for TimingModePane.xaml
    /// </summary>
    public partial class TimingModePane : CiModePane
    {
        public TimingModePane()
        {
            this.InitializeComponent();
        }
    }
}
