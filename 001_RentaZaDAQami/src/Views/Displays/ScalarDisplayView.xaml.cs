namespace RentaZa.DAQami.Views.Displays
{
    using System.Windows.Controls;

    /// <summary>
    /// Body of the scalar display: one value box per channel. DataContext is the ScalarViewDisplayModel.
    /// </summary>
    public partial class ScalarDisplayView : UserControl
    {
        public ScalarDisplayView()
        {
            InitializeComponent();
        }
    }
}
