/*
 * Events mode pane for the Ci configuration; it loads its XAML and inherits view model lookup from
 * CiModePane.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for EventsModePane.xaml
    /// </summary>
    public partial class EventsModePane : CiModePane
    {
        public EventsModePane()
        {
            this.InitializeComponent();
        }
    }
}
