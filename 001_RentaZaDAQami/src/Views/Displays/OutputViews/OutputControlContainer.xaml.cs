using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;

//  For things to show up on the output displays, things have to be in a hierarchy with a frameworkelement, not FrameworkContentElement

namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    /// <summary>
    /// Interaction logic for OutputControlContainer.xaml
    /// </summary>
    public partial class OutputControlContainer
    {
        #region Constructors
        public OutputControlContainer()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handler Functions...

        /// <summary>
        /// Closes the trace colour context menu once a colour is picked. A change with no removed
        /// item is the first value being set, so the menu stays open.
        /// </summary>
        private void OnTraceColorComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            ContextMenu cm = ControlFinder.FindParent<ContextMenu>((DependencyObject)sender);
            // The combo box may not be hosted in a context menu.
            if (cm == null)
                return;

            cm.IsOpen = false;
        }

        #endregion
    }
}
