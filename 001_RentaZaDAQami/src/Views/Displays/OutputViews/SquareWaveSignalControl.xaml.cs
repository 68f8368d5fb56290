namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Output control of one channel for the SquareWaveSignalViewModel.
    /// </summary>
    public partial class SquareWaveSignalControl : UserControl
    {
        public SquareWaveSignalControl()
        {
            InitializeComponent();
        }
    }
}
