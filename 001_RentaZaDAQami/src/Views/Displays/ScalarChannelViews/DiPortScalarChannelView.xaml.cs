/*
 * Closes the enclosing context menu once a different trace colour is picked in its combo box.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Views.Displays.ScalarChannelViews
{
    /// <summary>
    /// Interaction logic for DiPortScalarChannelView.xaml
    /// </summary>
    public partial class DiPortScalarChannelView
    {
        public DiPortScalarChannelView()
        {
            InitializeComponent();
        }

        private void OnTraceColorComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection with no removed item, such as an initial selection made when nothing was
            // selected before, is ignored, so filling the combo does not close the menu.
            if (e.RemovedItems.Count == 0)
                return;

            ContextMenu cm = ControlFinder.FindParent<ContextMenu>((FrameworkElement)sender);
            cm.IsOpen = false;
        }
    }
}
