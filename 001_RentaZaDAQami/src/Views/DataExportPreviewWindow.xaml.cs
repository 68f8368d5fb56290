/*
 * Code-behind for the export preview dialog: apart from loading its XAML, it only handles the
 * cancel button, which reports a false dialog result and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels;
using Microsoft.Win32;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.DataExport;

namespace RentaZa.DAQami.Views
{
	public partial class DataExportPreviewWindow
	{
        #region Construction

        public DataExportPreviewWindow()
        {
            InitializeComponent();
        }

        #endregion
        #region Event Handlers

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // A caller that opened the window with ShowDialog receives false.
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
