namespace RentaZa.DAQami.Views.Displays
{
    using System.Windows.Controls;

    /// <summary>
    /// Body of the block-chart display: legend, graph and scroll bar. DataContext is the BlockChartDisplayModel.
    /// </summary>
    public partial class BlockChartDisplayView : UserControl
    {
        public BlockChartDisplayView()
        {
            InitializeComponent();
        }
    }
}
