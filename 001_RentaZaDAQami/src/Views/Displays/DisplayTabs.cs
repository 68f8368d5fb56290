/*
 * Code-behind for the display tabs view; it only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Views.Displays
{
    /// <summary>
    /// Interaction logic for DisplayTabs.xaml
    /// </summary>
    public partial class DisplayTabs
    {
        public DisplayTabs()
        {
            InitializeComponent();
        }
    }
}
