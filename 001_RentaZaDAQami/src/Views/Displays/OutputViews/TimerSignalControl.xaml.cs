namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Output control of one channel for the TimerSignalViewModel.
    /// </summary>
    public partial class TimerSignalControl : UserControl
    {
        public TimerSignalControl()
        {
            InitializeComponent();
        }
    }
}
