/*
 * Code-behind for the channels tab; it loads its XAML and scrolls the tab's main scroll viewer in
 * response to mouse wheel input routed to its handler.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Tabs
{
    /// <summary>
    /// Interaction logic for ChannelsConfigTab.xaml
    /// </summary>
    public partial class ChannelsConfigTab : UserControl
    {
        //------------------------------------------------------------
        #region Private 
        //------------------------------------------------------------
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = MainScrollViewer;
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up: an offset of 300 with a Delta of 120 becomes 180.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------

        //------------------------------------------------------------
        #region Public 
        //------------------------------------------------------------
        public ChannelsConfigTab()
        {
            InitializeComponent();
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------
    }
}
