/*
 * WPF window; the constructor only builds its content from its XAML.
 */
namespace RentaZa.DAQami.Views.Licensing {
    using System.Windows;

    public partial class ExportDisabledMessageBox : Window {
        public ExportDisabledMessageBox() {
            InitializeComponent();
        }
    }
}
