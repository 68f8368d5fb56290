/*
 * Period mode pane; construction loads the XAML layout, and behaviour is inherited from the
 * CiModePane base class.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for PeriodModePane.xaml
    /// </summary>
    public partial class PeriodModePane : CiModePane
    {
        public PeriodModePane()
        {
            this.InitializeComponent();
        }
    }
}
