/*
 * Dialog for the end of the trial period; its code-behind only loads the XAML.
 */
namespace RentaZa.DAQami.Views.Licensing {
    using System.Windows;

    public partial class TrialPeriodCompleteDialog {
        public TrialPeriodCompleteDialog() {
            InitializeComponent();
        }
    }
}
