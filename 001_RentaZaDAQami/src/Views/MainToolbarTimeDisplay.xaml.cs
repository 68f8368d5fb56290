/*
 * Toolbar time display; its code-behind only loads the XAML layout.
 */
namespace RentaZa.DAQami.Views {
    using System.Windows.Controls;

    public partial class MainToolbarTimeDisplay {
        public MainToolbarTimeDisplay() {
            InitializeComponent();
        }
    }
}
