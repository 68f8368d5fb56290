namespace RentaZa.DAQami.Views.Displays.OutputViews
{
    using System.Windows.Controls;

    /// <summary>
    /// Output control of one channel for the DCSignalViewModel.
    /// </summary>
    public partial class DCSignalControl : UserControl
    {
        public DCSignalControl()
        {
            InitializeComponent();
        }
    }
}
