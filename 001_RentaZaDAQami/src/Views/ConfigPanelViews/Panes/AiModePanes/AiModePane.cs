/*
 * Base for AI mode panes. Once loaded, it finds the enclosing AiConfigPane2 and keeps that pane's
 * data context as the view model, which then turns completed custom-unit entries into items.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ConfigPanel;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.AiModePanes
{
    public class AiModePane : UserControl
    {
        private AiConfigPaneViewModel2 _configPaneVm;
 
        protected void OnCustomEntryCompleted(object sender, RoutedEventArgs args)
        {
            // The cast throws if args is another type. If loading found no parent pane,
            // _configPaneVm is still null here.
            var cea = (CustomEntryCompletedEventArgs) args;
            cea.Result = _configPaneVm.CreateCustomUnitsItem(cea.Value);
            // Marking the event handled stops it from routing further up the tree.
            cea.Handled = true;
        }

        protected void OnModePaneLoaded(object sender, RoutedEventArgs e)
        {
            var configPane = ControlFinder.FindParent<AiConfigPane2>(this);
            if (configPane != null)
            {
                _configPaneVm = (AiConfigPaneViewModel2)configPane.DataContext;
            }
        }
    }
}
