namespace RentaZa.DAQami.Views.Displays
{
    using System.Windows.Controls;

    /// <summary>
    /// The displays of one tab, row by row. DataContext is the DisplayPanelViewModel.
    /// </summary>
    public partial class DisplayPanel : UserControl
    {
        public DisplayPanel()
        {
            InitializeComponent();
        }
    }
}
