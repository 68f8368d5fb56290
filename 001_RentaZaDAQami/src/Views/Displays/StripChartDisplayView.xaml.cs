namespace RentaZa.DAQami.Views.Displays
{
    using System.Windows.Controls;

    /// <summary>
    /// Body of the strip-chart display: legend, graph and scroll bar. DataContext is the StripChartDisplayModel.
    /// </summary>
    public partial class StripChartDisplayView : UserControl
    {
        public StripChartDisplayView()
        {
            InitializeComponent();
        }
    }
}
