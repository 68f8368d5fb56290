/*
 * Code-behind for the export options dialog; apart from loading its XAML, it only handles the
 * cancel button.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels;
using Microsoft.Win32;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.Preferences;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;

namespace RentaZa.DAQami.Views
{
	public partial class ExportOptionsWindow
	{
        #region Construction

        public ExportOptionsWindow()
        {
            InitializeComponent();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Sets a false dialog result, so a caller that used ShowDialog gets false, and then closes
        /// the window.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        
        #endregion
	}
}
