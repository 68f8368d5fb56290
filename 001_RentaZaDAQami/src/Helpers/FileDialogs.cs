/*
 * Shows the application's open, save and folder dialogs and returns the chosen path, or null when
 * the user cancels. The static constructor builds the filter strings once from the assembly's
 * product name and localized labels. The public entry points pick a start folder, try to create it
 * if missing, and then delegate to OpenFile or SaveFile. Those run the dialog through
 * Util.InvokeOnUIThread at Send priority, owned by the main window, and copy the result out
 * through a captured local.
 */
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using System.Reflection;
using System;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Helpers
{
    public static class FileDialogs
    {
        private static readonly string _productName;
        private static readonly string _openDataFileFilter;
        private static readonly string _saveDataFileFilter;
        private static readonly string _configFileFilter;

        static FileDialogs()
        {
            // The product name prefixes every filter description and also names the default
            // data-save folder.
            _productName = Util.GetAssemblyProperty<AssemblyProductAttribute>().Product;

            // Each filter follows the dialog format "description|patterns", with patterns
            // separated by ';' and further pairs appended with '|'. Example: the open filter
            // becomes "<product> <data label>|*.tdms;*.mcx;*.mcd|<legacy label>|*.mcx;*.mcd".
            var nameBuilder = new StringBuilder();
            nameBuilder.Append(_productName).Append(" ").Append(LocalizedFileDialogs.FILE_FILTER_DATA);
            nameBuilder.Append("|*").Append(".tdms");
            nameBuilder.Append(";*").Append(".mcx");
            nameBuilder.Append(";*").Append(".mcd");
            nameBuilder.Append("|").Append(LocalizedFileDialogs.LegacyData);
            nameBuilder.Append("|*").Append(".mcx");
            nameBuilder.Append(";*").Append(".mcd");
            _openDataFileFilter = nameBuilder.ToString();

            // The builder is reused, so it is cleared before each new filter to keep earlier text
            // out.
            nameBuilder.Clear();
            nameBuilder.Append(_productName).Append(" ").Append(LocalizedFileDialogs.FILE_FILTER_DATA);
            nameBuilder.Append("|*").Append(".tdms");
            _saveDataFileFilter = nameBuilder.ToString();

            nameBuilder.Clear();
            nameBuilder.Append(_productName).Append(" ").Append(LocalizedFileDialogs.FILE_FILTER_CONFIGURATION);
            nameBuilder.Append("|*").Append(".amicfg");
            _configFileFilter = nameBuilder.ToString();
        }

        public static string OpenConfiguration()
        {
            // The configuration dialogs open in the folder set in the preferences.
            var directory = App.Services.Preferences.DefaultConfigFilePath.Value;
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (IOException)
                {
                }
            }

            return OpenFile(LocalizedFileDialogs.FILE_OPEN_CONFIGURATION, _configFileFilter, directory);
        }

        public static string OpenDataFile()
        {
            // The start folder is the directory part of the data logger's resolved destination
            // path.
            var directory = Path.GetDirectoryName(App.Services.DataLogger.GetResolvedDestination());

            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (IOException)
                {
                }
            }

            return OpenFile(LocalizedFileDialogs.FILE_OPEN_SAVED_DATA, _openDataFileFilter, directory);
        }

        public static string BrowseFolder(string initialPath)
        {
            string result = null;
            // The dialog result is written into the captured result local, which is read only
            // after the invoke call returns.
            Util.InvokeOnUIThread(new Action(() =>
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = initialPath;
                // The WPF main window is wrapped as an IWin32Window so the Windows Forms dialog
                // can be owned by it.
                var dr = dialog.ShowDialog(Application.Current.MainWindow.GetIWin32Window());

                // Any result other than Cancel counts as a choice and returns the selected path.
                if (dr != System.Windows.Forms.DialogResult.Cancel)
                {
                    result = dialog.SelectedPath;
                }

            }), System.Windows.Threading.DispatcherPriority.Send);

            return result;
        }

        private static string OpenFile(string title, string filter, string defaultPath)
        {
            string result = null;
            Util.InvokeOnUIThread(new Action(() =>
            {
                var fileDialog = new OpenFileDialog
                {
                    Title = title,
                    Filter = filter,
                    InitialDirectory = defaultPath
                };

                // ShowDialog returns a nullable bool, and only an explicit true is taken as a
                // chosen file.
                var dialogResult = fileDialog.ShowDialog(Application.Current.MainWindow);

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    result = fileDialog.FileName;
                }

            }), System.Windows.Threading.DispatcherPriority.Send);

            return result;
        }

        public static string SaveConfiguration()
        {
            var directory = App.Services.Preferences.DefaultConfigFilePath.Value;
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (IOException)
                {
                }
            }

            return SaveFile(LocalizedFileDialogs.FILE_SAVE_CONFIGURATION, _configFileFilter, directory);
        }

        public static string SaveDataFile()
        {
            var documentsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The start path is Documents, then a fixed vendor folder, then the product name;
            // unlike the other entry points, it is not created beforehand.
            var fileName = Path.Combine(documentsFolderPath, "Zennovik Electronic", _productName);

            return SaveFile(LocalizedFileDialogs.FILE_SAVE_DATA, _saveDataFileFilter, fileName);
        }

        /// <summary>
        /// Public, so callers can supply their own title and filter; the return is null unless the
        /// user confirms a file name.
        /// </summary>
        public static string SaveFile(string title, string filter, string initialDir)
        {
            string result = null;
            Util.InvokeOnUIThread(new Action(() =>
            {
                var fileDialog = new SaveFileDialog
                {
                    Title = title,
                    Filter = filter,
                    InitialDirectory = initialDir
                };

                var dialogResult = fileDialog.ShowDialog(Application.Current.MainWindow);

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    result = fileDialog.FileName;
                }

            }), System.Windows.Threading.DispatcherPriority.Send);

            return result;
        }
    }
}
