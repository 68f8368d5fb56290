/*
 * Mismatched mode pane that only loads its XAML; load and custom-units handling come from
 * CiModePane.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for MismatchedModePane.xaml
    /// </summary>
    public partial class MismatchedModePane : CiModePane
    {
        public MismatchedModePane()
        {
            this.InitializeComponent();
        }
    }
}
