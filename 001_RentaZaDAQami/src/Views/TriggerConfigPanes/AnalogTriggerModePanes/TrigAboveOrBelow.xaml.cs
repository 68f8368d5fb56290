/*
 * Code-behind for the analog trigger pane for above-or-below modes; the constructor only loads its
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.TriggerConfigPanes.AnalogTriggerModePanes
{
    /// <summary>
    /// Interaction logic for TrigAboveOrBelow.xaml
    /// </summary>
    public partial class TrigAboveOrBelow : UserControl
    {
        public TrigAboveOrBelow()
        {
            InitializeComponent();
        }
    }
}
