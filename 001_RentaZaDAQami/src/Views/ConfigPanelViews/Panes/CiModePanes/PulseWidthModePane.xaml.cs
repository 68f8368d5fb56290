/*
 * Pulse width mode pane that loads its XAML and relies on CiModePane for view model and units
 * handling.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for PulseWidthModePane.xaml
    /// </summary>
    public partial class PulseWidthModePane : CiModePane
    {
        public PulseWidthModePane()
        {
            this.InitializeComponent();
        }
    }
}
