/*
 * Code-behind for the AiModePane shown when the measurement type is mismatched; its constructor
 * only loads the pane's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.AiModePanes
{
    /// <summary>
    /// Interaction logic for MismatchedMeasurementTypePane.xaml
    /// </summary>
    public partial class MismatchedMeasurementTypePane : AiModePane
    {
        public MismatchedMeasurementTypePane()
        {
            InitializeComponent();
        }
    }
}
