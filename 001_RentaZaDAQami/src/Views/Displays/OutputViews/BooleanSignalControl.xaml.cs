namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Output control of one channel for the BooleanSignalViewModel.
    /// </summary>
    public partial class BooleanSignalControl : UserControl
    {
        public BooleanSignalControl()
        {
            InitializeComponent();
        }
    }
}
