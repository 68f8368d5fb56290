/*
 * On the first text change in the name box, selects all of its text and focuses the box, so typing
 * replaces the existing name; later changes do nothing here.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.Displays
{
    /// <summary>
    /// Interaction logic for RenameTabDialog.xaml
    /// </summary>
    public partial class RenameTabDialog
    {
        /// <summary>
        /// Cleared after the first change so later edits keep the caret where the user puts it.
        /// </summary>
        private bool _firstTextChanged = true;

        public RenameTabDialog()
        {
            InitializeComponent();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_firstTextChanged)
            {
                NameTextBox.SelectAll();
                NameTextBox.Focus();

                _firstTextChanged = false;
            }
        }
    }
}
