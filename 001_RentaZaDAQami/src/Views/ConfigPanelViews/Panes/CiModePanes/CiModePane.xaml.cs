/*
 * Base class for the Ci mode panes. When a pane loads, it finds the enclosing CiConfigPane and
 * keeps that pane's view model. It then uses the view model to build a units item each time a
 * custom entry is completed.
 */
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.CiModePanes
{
    public class CiModePane : UserControl
    {
        //------------------------------------------------------------
        #region Private 
        //------------------------------------------------------------
        private CiConfigPaneViewModel _configPaneVm;

        /// <summary>
        /// Handles the CustomEntryCompleted event for the UnitsComboBox.
        /// </summary>
        protected void OnCustomEntryCompleted(object sender, RoutedEventArgs args)
        {
            // OnModePaneLoaded must have run first; until then _configPaneVm is null and this line
            // throws.
            var eArgs = (CustomEntryCompletedEventArgs)args;
            eArgs.Result = _configPaneVm.CreateCustomUnitsItem(eArgs.Value);
            // Marking the routed event handled skips later handlers on the route that ignore
            // handled events.
            eArgs.Handled = true;
        }

        /// <summary>
        /// Finds the CiConfigPane parent of this mode pane.
        /// </summary>
        protected void OnModePaneLoaded(object sender, RoutedEventArgs e)
        {
            var ciConfigPane = ControlFinder.FindParent<CiConfigPane>(this);
            // Throws InvalidCastException if the parent's DataContext is a different view model
            // type.
            _configPaneVm = (CiConfigPaneViewModel)ciConfigPane.DataContext;
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------
    }
}
