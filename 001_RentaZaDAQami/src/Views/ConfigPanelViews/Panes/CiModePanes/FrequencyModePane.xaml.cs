/*
 * Frequency mode pane; its constructor loads the XAML, and CiModePane supplies the view model
 * hookup and units handling.
 */
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    /// <summary>
    /// Interaction logic for FrequencyModePane.xaml
    /// </summary>
    public partial class FrequencyModePane : CiModePane
    {
        public FrequencyModePane()
        {
            this.InitializeComponent();
        }
    }
}
