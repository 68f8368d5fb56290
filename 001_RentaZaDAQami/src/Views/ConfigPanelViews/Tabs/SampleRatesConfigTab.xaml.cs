/*
 * Code-behind for the sample rates tab; construction loads the XAML layout, and nothing else is
 * defined here.
 */
using System.Windows.Controls;
using System.Windows;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Tabs
{
    /// <summary>
    /// Interaction logic for SampleRatesConfigTab.xaml
    /// </summary>
    public partial class SampleRatesConfigTab : UserControl
    {
        public SampleRatesConfigTab()
        {
            InitializeComponent();
        }
    }
}
