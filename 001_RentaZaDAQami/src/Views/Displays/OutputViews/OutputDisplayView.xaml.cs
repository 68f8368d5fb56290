namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Body of the output display: one output control per channel. DataContext is the
    /// OutputDisplayModel.
    /// </summary>
    public partial class OutputDisplayView : UserControl
    {
        public OutputDisplayView()
        {
            InitializeComponent();
        }
    }
}
