namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Output control of one channel for the WaveformSignalViewModel.
    /// </summary>
    public partial class WaveformSignalControl : UserControl
    {
        public WaveformSignalControl()
        {
            InitializeComponent();
        }
    }
}
