/*
 * Code-behind for the analog trigger pane for rising-or-falling modes; it only loads its XAML
 * layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.TriggerConfigPanes.AnalogTriggerModePanes
{
    /// <summary>
    /// Interaction logic for TrigRisingOrFalling.xaml
    /// </summary>
    public partial class TrigRisingOrFalling : UserControl
    {
        public TrigRisingOrFalling()
        {
            InitializeComponent();
        }
    }
}
