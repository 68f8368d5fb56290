/*
 * Code-behind for the pane that configures stopping after a sample count; it only loads its XAML
 * layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels;

namespace RentaZa.DAQami.Views.ConfigPanelViews.TriggerConfigPanes
{
    /// <summary>
    /// Interaction logic for SampleCountStopTrigger.xaml
    /// </summary>
    public partial class SampleCountStopTriggerConfigPane : UserControl
    {
        public SampleCountStopTriggerConfigPane()
        {
            InitializeComponent();
        }
    }
}
