/*
 * Backs a start window that lists recent configuration and data files and offers commands to open
 * one or to create a new configuration. In design mode it fills both lists with sample paths and
 * creates no commands. Otherwise it reads the recent lists from RecentFiles and builds the
 * observable collections and their read-only wrappers on the UI thread. Opening a path that no
 * longer exists asks whether to drop it from the recent list and returns without setting
 * DialogResult. Any other path sets DialogResult to true before the asynchronous open, and a
 * failed open shows the window again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Collections.ObjectModel;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;
using Util = RentaZa.DAQami.Helpers.Util;
using RentaZa.DAQami.Controls;
using System.Windows;
using RentaZa.DAQami.Views;

namespace RentaZa.DAQami.ViewModels
{
    public class GettingStartedViewModel : ViewModel
    {
        /// <summary>
        /// Assigned only in the non-design branch of the constructor, so NewConfig returns null at
        /// design time, as OpenConfig and OpenData do.
        /// </summary>
        private readonly ICommand _newConfig;
        #region Fields

        private ICommand _openConfig;
        private ICommand _openData;

        private ObservableCollection<string> _recentConfigFiles;
        private ObservableCollection<string> _recentDataFiles;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="GettingStartedViewModel"/> class.
        /// </summary>
        public GettingStartedViewModel()
        {
            // Initialize design-time data.
            if (IsDesignTime)
            {
                _recentConfigFiles = new ObservableCollection<string>();
                _recentConfigFilesAsReadOnly = new ReadOnlyObservableCollection<string>(_recentConfigFiles);
                _recentConfigFiles.Add(@"C:/Test Config 1.amicfg");
                _recentConfigFiles.Add(@"C:/Test Config 2.amicfg");
                _recentConfigFiles.Add(@"C:/Test Config 3.amicfg");

                _recentDataFiles = new ObservableCollection<string>();
                _recentDataFilesAsReadOnly = new ReadOnlyObservableCollection<string>(_recentDataFiles);
                _recentDataFiles.Add(@"C:/Test Data 1.dat");
                _recentDataFiles.Add(@"C:/Test Data 2.dat");
                _recentDataFiles.Add(@"C:/Test Data 3.dat");
            }
            else
            {
                _openConfig = new DelegateCommand(DoOpenConfig);
                _openData = new DelegateCommand(DoOpenData);

                // Both recent lists are read before switching to the UI thread; only the
                // collection construction runs inside the UI-thread action.
                var recentConfigs = RecentFiles.GetRecentConfigFiles();
                var recentDataFiles = RecentFiles.GetRecentDataFiles();

                _newConfig = new DelegateCommand(DoCreateNewConfig);
                Util.InvokeOnUIThread(() =>
                {
                    // Initialize data.
                    _recentConfigFiles = new ObservableCollection<string>(recentConfigs);
                    // The properties expose these wrappers, which follow the inner collections, so
                    // a later Remove on _recentConfigFiles or _recentDataFiles reaches the bound
                    // view.
                    _recentConfigFilesAsReadOnly = new ReadOnlyObservableCollection<string>(_recentConfigFiles);
                    _recentDataFiles = new ObservableCollection<string>(recentDataFiles);
                    _recentDataFilesAsReadOnly = new ReadOnlyObservableCollection<string>(_recentDataFiles);
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        private async void DoOpenData(object parameter)
        {
            // A parameter that is not a string becomes null here.
            var filePath = parameter as string;
            // A null or empty path skips the existence check and goes straight to
            // OpenDataFileAsync; only a non-empty path that is missing on disk triggers the
            // prompt.
            if (!string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
            {
                var result = DAQamiMessageBox.Show(LocalizedGettingStarted.FileNotFound, LocalizedGettingStarted.FileNotFoundCaption,
                                                   MessageBoxButton.YesNo,
                                                   MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    //Remove the missing items from the recent list, so that list is up to date.
                    RecentFiles.RemoveRecentDataFile(filePath);
                    // Removing the path from the local collection as well as from RecentFiles
                    // keeps the list shown in the window in step with the stored one.
                    _recentDataFiles.Remove(filePath);
                }
                // Returns whether or not the entry was removed, so a missing file never reaches
                // the open call.
                return;
            }

            // Set before the await, so it is true even when the open later fails.
            DialogResult = true;
            var openedSuccessfully = await App.Services.HistoryDataService.OpenDataFileAsync(filePath, false);
            // On failure the start window is scheduled to show again instead of leaving the user
            // with no choice.
            if (!openedSuccessfully)
                ReopenView();
        }

        private async void DoOpenConfig(object parameter)
        {
            var filePath = parameter as string;
            // Same check as DoOpenData: null or empty paths pass through to OpenConfigAsync.
            if (!string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
            {
                var result = DAQamiMessageBox.Show(LocalizedGettingStarted.FileNotFound, LocalizedGettingStarted.FileNotFoundCaption,
                                                   MessageBoxButton.YesNo,
                                                   MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    //Remove the missing items from the recent list, so that list is up to date.
                    RecentFiles.RemoveRecentConfigFile(filePath);
                    // Removes the missing path from the bound collection so the displayed list
                    // matches RecentFiles.
                    _recentConfigFiles.Remove(filePath);
                }
                return;
            }

            // Set before the await, so it stays true even when OpenConfigAsync reports failure.
            DialogResult = true;
            var openedSuccessfully = await App.Services.ConfigManager.OpenConfigAsync(filePath);
            if (!openedSuccessfully)
                ReopenView();
        }

        private void ReopenView()
        {
            // BeginInvokeOnUIThread queues the dialog at Normal priority, owned by
            // MainWindowViewModel, instead of opening it inside the current call.
            Util.BeginInvokeOnUIThread(() => DialogManager.ShowDialog<GettingStartedWindow>(MainWindowViewModel, null), System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion Public Methods

        #region Interface Methods


        /// <summary>
        /// Private member for <see cref="DialogResult"/>.
        /// </summary>
        private bool? _dialogResult;

        /// <summary>
        /// Gets/sets whether the attached view was the result of a dialog window being confirmed.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                // Notification fires only on a real change, so setting true twice raises one
                // PropertyChanged.
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => this.DialogResult);
                }
            }
        }

        #endregion Interface Methods

        #region Properties

        #region OpenConfig
        /// <summary>
        /// Gets the OpenConfig command.
        /// </summary>
        public ICommand OpenConfig
        {
            get { return _openConfig; }
        }
        #endregion OpenConfig

        #region OpenData
        /// <summary>
        /// Gets the OpenData command.
        /// </summary>
        public ICommand OpenData
        {
            get { return _openData; }
        }
        #endregion OpenData

        #region NewConfig
        /// <summary>
        /// Gets the NewConfig command.
        /// </summary>
        public ICommand NewConfig
        {
            get
            {
                return _newConfig;
            }
        }
        private void DoCreateNewConfig(object parameter)
        {
            // Only an explicit true from the options dialog sets DialogResult; false or null leave
            // this window's result unchanged.
            var newConfigurationResult = DialogManager.ShowDialog<NewConfigOptionsWindow>(this, null);
            if (newConfigurationResult == true)
            {
                DialogResult = true;
            }
        }
        #endregion NewConfig

        #region RecentConfigurations

        private ReadOnlyObservableCollection<string> _recentConfigFilesAsReadOnly;
        /// <summary>
        /// Gets the collection of recent configurations.
        /// </summary>
        public ReadOnlyObservableCollection<string> RecentConfigFiles
        {
            get { return _recentConfigFilesAsReadOnly; }
        }
        #endregion RecentConfigurations

        #region RecentDataFiles

        private ReadOnlyObservableCollection<string> _recentDataFilesAsReadOnly;
        /// <summary>
        /// Gets the collection of recent data files.
        /// </summary>
        public ReadOnlyObservableCollection<string> RecentDataFiles
        {
            get { return _recentDataFilesAsReadOnly; }
        }
        #endregion RecentDataFiles
        #endregion Properties
    }
}
