/*
 * Code-behind for the voltage-type AiModePane; its constructor only calls InitializeComponent to
 * build the pane's XAML content, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.AiModePanes
{
    /// <summary>
    /// Interaction logic for VoltageTypePane.xaml
    /// </summary>
    public partial class VoltageTypePane : AiModePane
    {
        public VoltageTypePane()
        {
            InitializeComponent();
        }
    }
}
