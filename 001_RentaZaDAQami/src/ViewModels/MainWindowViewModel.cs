/*
 * Serves as the top-level view model for the main window. It builds or restores the device,
 * display-tab, configuration and toolbar panels, tracks which panel the flip area shows, and
 * mirrors the current config and data file paths. Both constructors end in Init, which subscribes
 * weakly to ConfigManager and HistoryDataService events and creates the file commands outside
 * design time. GetSerializableProperties and the deserializing constructor share the
 * SerializerKeys names, so the two must stay in step. Close decides whether the window may shut,
 * possibly stopping acquisition and saving the config first, while WindowLoaded and HandleArgs
 * open a file passed as an argument and show the startup dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MelvaVik;
using RentaZa.DAQami.Commands;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ConfigPanel;
using RentaZa.DAQami.ViewModels.Displays;
using RentaZa.DAQami.Views;
using RentaZa.DAQami.Views.Licensing;

namespace RentaZa.DAQami.ViewModels
{
    /* MainWindowViewModel is serialized.  Keep deserializer in mind when adding editing this class. */
    public class MainWindowViewModel : ViewModel, IGalsarenSerializable ,IDisposable
    {
        #region Class Constants

        /// <summary>
        /// These keys are used both when writing and when reading the property dictionary, so
        /// renaming one stops saved files from loading. DisplayPanel is only read, and only for
        /// files whose FileVersion is below 3.1.
        /// </summary>
        private static class SerializerKeys
        {
            // Serialization keys
            public const string Services = "Services";
            public const string Hal = "Hal";
            public static string DevicePanel = "DevicePanel";
            public static string DisplayPanel = "DisplayPanel";
            public static string DisplayTabs = "DisplayTabs";
            public static string ConfigPanel = "ConfigPanel";
        }

        #endregion

        #region Class Variables

        /// <summary>
        /// Initialized here so that BusyQueue is non-null before any binding reads it.
        /// </summary>
        private BusyOperationQueue _busyQueue = new BusyOperationQueue();

        #endregion

        #region Class Data Members

        /// <summary>
        /// Set by Close only after the save check passes. Any later Close call then returns true at
        /// once, without prompting again.
        /// </summary>
        private bool _isShutDown;
        private string _currentConfigFile;
        private string _currentDataFile;

        private ViewModel _selectedFlipPanelPage;
        private DisplayTabsViewModel _displayTabs;
        private ViewModel _configPanel;
        private MainToolbarViewModel _mainToolbar;
        private DevicePanelViewModel _devicePanel;
        private HalBase _hal;
        private ViewModel _previousFlipPanelPage;
        private GettingStartedViewModel _gettingStarted;
        /// <summary>
        /// Set by HandleArgs before its first await, so it is already true when WindowLoaded
        /// reaches its check and skips the getting started dialog.
        /// </summary>
        private bool _skipGettingStarted;
        /// <summary>
        /// Holds the arguments HandleArgs received before the main window was loaded; WindowLoaded
        /// replays them.
        /// </summary>
        private IList<string> _initialArgs;

        private ICommand _newConfigCommand;
        private ICommand _openConfigCommand;
        private ICommand _openDataCommand;
        private ICommand _saveConfigCommand;
        private ICommand _saveAsConfigCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts a new session with fresh panels and one empty display tab. DevicePanel must be
        /// assigned before ConfigPanel, which is built from it. Because SelectedFlipPanelPage is
        /// still null, assigning DisplayTabs also makes it the shown page.
        /// </summary>
        public MainWindowViewModel(HalBase hal)
        {
            _hal = hal;

            DevicePanel = new DevicePanelViewModel();
            MainToolbar = new MainToolbarViewModel(hal);
            DisplayTabs = new DisplayTabsViewModel();
            DisplayTabs.Add(new DisplayPanelViewModel());
            ConfigPanel = new ConfigPanelViewModel(DevicePanel, hal);

            Init();
        }

        /// <summary>
        /// Restores the view model from deserialized properties. MainToolbar is never serialized
        /// and is always rebuilt from the restored hal.
        /// </summary>
        public MainWindowViewModel(DeserializationResult properties)
        {
            _hal = properties.GetValue<HalBase>(SerializerKeys.Hal);

            //DisplayPanelViewModel serialized as DisplayPanel in versions prior to DisplayTabs change
            if (properties.FileVersion < 3.1)
            {
                // For a FileVersion below 3.1, such as 3.0, only the hal and a single display
                // panel are read. The panel is wrapped in a new DisplayTabsViewModel, and the
                // device and config panels start out fresh.
                var displayPanelViewModel = properties.GetValue<DisplayPanelViewModel>(SerializerKeys.DisplayPanel);

                DisplayTabs = new DisplayTabsViewModel();
                DisplayTabs.Add(displayPanelViewModel);

                DevicePanel = new DevicePanelViewModel();
                ConfigPanel = new ConfigPanelViewModel(DevicePanel, _hal);
            }
            else
            {
                // From FileVersion 3.1 on, all three panels are read back under the same keys that
                // GetSerializableProperties writes.
                DevicePanel = properties.GetValue<DevicePanelViewModel>(SerializerKeys.DevicePanel);
                DisplayTabs = properties.GetValue<DisplayTabsViewModel>(SerializerKeys.DisplayTabs);
                ConfigPanel = properties.GetValue<ConfigPanelViewModel>(SerializerKeys.ConfigPanel);
            }

            MainToolbar = new MainToolbarViewModel(_hal);

            Init();
        }

        private void Init()
        {
            // In the designer, App.Services is never touched. No handlers are attached, and the
            // command fields, and so the command properties, stay null.
            if (!IsDesignTime)
            {
                CurrentConfigFile = App.Services.ConfigManager.CurrentConfigPath;
                CurrentDataFile = App.Services.HistoryDataService.DataFilePath;

                // The weak subscriptions mean the services do not keep this view model alive
                // through their event lists.
                WeakEventHandlers.AddWeakConfigChangedHandler(App.Services.ConfigManager, OnConfigChanged);
                WeakEventHandlers.AddWeakFileInfoChangedHandler(App.Services.HistoryDataService, OnFileInfoChanged);
                // ConfigSaved only updates the shown path, whereas ConfigChanged also flips the
                // view back to the display tabs.
                WeakEventManager<ConfigManager, ConfigSavedEventArgs>.AddHandler(App.Services.ConfigManager, "ConfigSaved", OnConfigSaved);

                // create commands
                _newConfigCommand = new CreateConfigCommand();
                _openConfigCommand = new OpenConfigCommand();
                _openDataCommand = new OpenDataCommand();
                _saveConfigCommand = new SaveConfigCommand();
                _saveAsConfigCommand = new SaveAsConfigCommand();
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the four entries that the deserializing constructor reads for FileVersion 3.1 or
        /// later. The toolbar, the selected page and the file paths are not saved.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                {SerializerKeys.Hal, _hal},
                {SerializerKeys.DevicePanel, DevicePanel},
                {SerializerKeys.DisplayTabs, DisplayTabs},
                {SerializerKeys.ConfigPanel, ConfigPanel},
            };
        }

        #endregion

        #region Properties

        public DisplayTabsViewModel DisplayTabs
        {
            get
            {
                return _displayTabs;
            }
            private set
            {
                if (_displayTabs != value)
                {
                    _displayTabs = value;
                    OnPropertyChanged("DisplayTabs");

                    // The first panel assigned becomes the shown flip page; later replacements
                    // leave the current selection alone.
                    if (SelectedFlipPanelPage == null)
                    {
                        SelectedFlipPanelPage = value;
                    }
                }
            }
        }

        public ViewModel ConfigPanel
        {
            get
            {
                return _configPanel;
            }
            private set
            {
                if (_configPanel != value)
                {
                    _configPanel = value;                    
                    OnPropertyChanged(() => ConfigPanel);
                }
            }
        }

        public MainToolbarViewModel MainToolbar
        {
            get
            {
                return _mainToolbar;
            }
            private set
            {
                if (_mainToolbar != value)
                {
                    _mainToolbar = value;
                    OnPropertyChanged(() => MainToolbar);
                }
            }
        }

        public DevicePanelViewModel DevicePanel
        {
            get
            {
                return _devicePanel;
            }
            private set
            {
                if (_devicePanel != value)
                {
                    _devicePanel = value;
                    OnPropertyChanged(() => DevicePanel);
                }
            }
        }

        public ViewModel PreviousFlipPanelPage
        {
            get { return _previousFlipPanelPage; }
            set
            {
                if (_previousFlipPanelPage != value)
                {
                    _previousFlipPanelPage = value;
                    OnPropertyChanged(() => PreviousFlipPanelPage);
                }
            }
        }

        public ViewModel SelectedFlipPanelPage
        {
            get
            {
                return _selectedFlipPanelPage;
            }
            set
            {
                // Records the outgoing page before switching. For example, going from DisplayTabs
                // to ConfigPanel leaves PreviousFlipPanelPage as DisplayTabs. Setting the page
                // that is already selected does nothing and keeps the previous value.
                if (_selectedFlipPanelPage != value)
                {
                    PreviousFlipPanelPage = _selectedFlipPanelPage;
                    _selectedFlipPanelPage = value;
                    OnPropertyChanged(() => SelectedFlipPanelPage);
                }
            }
        }

        public ICommand NewConfig
        {
            get { return _newConfigCommand; }
        }

        public ICommand OpenConfig
        {
            get { return _openConfigCommand; }
        }

        public ICommand OpenData
        {
            get { return _openDataCommand; }
        }

        public ICommand SaveConfig
        {
            get { return _saveConfigCommand; }
        }

        public ICommand SaveAsConfig
        {
            get { return _saveAsConfigCommand; }
        }

        public BusyOperationQueue BusyQueue
        {
            get
            {
                return _busyQueue;
            }
            set
            {
                if (_busyQueue != value)
                {
                    _busyQueue = value;
                    OnPropertyChanged("BusyQueue");
                }
            }
        }

        public string CurrentConfigFile
        {
            get
            {
                return _currentConfigFile;
            }
            private set
            {
                // Unlike the other setters, this one has no equality check, so PropertyChanged
                // fires even when a save reports the same path again.
                _currentConfigFile = value;
                OnPropertyChanged(() => CurrentConfigFile);
            }
        }

        public string CurrentDataFile
        {
            get
            {
                return _currentDataFile;
            }
            private set
            {
                if (_currentDataFile != value)
                {
                    _currentDataFile = value;
                    OnPropertyChanged(() => CurrentDataFile);
                }
            }
        }

        /// <summary>
        /// Marked volatile because it is cleared inside the callback given to
        /// StopAcquisitionDoAfterIdle. While it is set, Close returns false, so a repeated close
        /// request does not prompt again.
        /// </summary>
        private volatile bool _waitingForIdle;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when the window may close. The checks run in order: an earlier crash,
        /// already shut down, waiting for a stop, an acquisition still running, then unsaved
        /// config.
        /// </summary>
        public async Task<bool> Close()
        {
            // After an unhandled exception, closing is never held up by prompts or saving.
            if (App.UnhandledExceptionOccurred)
            {
                return true;
            }

            if (_isShutDown)
            {
                return true;
            }

            if (_waitingForIdle)
            {
                return false;
            }

            if (App.Services.AcquisitionDataService.State != ScanStatus.Idle)
            {
                var result = DAQamiMessageBox.Show(LocalizedLabels.AcquisitionInProgress,
                    LocalizedLabels.ConfirmExit,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    _waitingForIdle = true;

                    // Even after the await this path returns false, so the window stays open. The
                    // actual close comes later from the callback, which calls MainWindow.Close on
                    // the UI thread at Send priority.
                    await App.Services.AcquisitionDataService.StopAcquisitionDoAfterIdle(
                            delegate
                            {
                                _waitingForIdle = false;
                                Util.InvokeOnUIThread(delegate
                                {
                                    Application.Current.MainWindow.Close();
                                }, DispatcherPriority.Send);
                            });
                    return false;
                }

                // Answering No keeps the window open and leaves the acquisition running.
                return false;         
            }

            // the configuration needs to be written to disk because they may try and 
            // run something in the viewer that requires it to be saved.
            string fileName = App.Services.ConfigManager.CheckSaveOldConfig(out bool cancel);

            // A cancelled save prompt keeps the window open, and _isShutDown stays false so the
            // check runs again next time.
            if (cancel)
            {
                return false;
            }

            // A null name means there is nothing to save.
            if (fileName != null)
            {
                await App.Services.ConfigManager.SaveConfig(fileName);
            }

            // Set only after any save has completed, so a failed save does not mark the window as
            // shut down.
            _isShutDown = true;

            return true;
        }

        #endregion

        #region EventHandlers

        private void OnFileInfoChanged(object sender, FileInfoChangedEventArgs args)
        {
            CurrentDataFile = args.FilePath;
        }

        private void OnConfigSaved(object sender, ConfigSavedEventArgs e)
        {
            CurrentConfigFile = e.Path;
        }

        private void OnConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            CurrentConfigFile = e.Path;
            // Loading a different config always brings the display tabs back into view.
            ShowDisplayTabs();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method and ShowConfigurationPanel keep the toolbar in step: the configuration flip
        /// button shows while the display tabs are up and hides on the config panel.
        /// </summary>
        internal void ShowDisplayTabs()
        {
            SelectedFlipPanelPage = DisplayTabs;
            _mainToolbar.ShowConfigurationFlipButton = true;
        }

        internal void ShowConfigurationPanel()
        {
            SelectedFlipPanelPage = ConfigPanel;
            _mainToolbar.ShowConfigurationFlipButton = false;
        }

        /// <summary>
        /// Replays any arguments deferred by HandleArgs before the dialogs, so a file opened from
        /// the command line can suppress getting started. The trial nag appears while a trial is
        /// active. The trial-complete dialog appears only when no key is installed and the user has
        /// not suppressed it in preferences.
        /// </summary>
        public void WindowLoaded()
        {
            if (_initialArgs != null)
            {
                HandleArgs(_initialArgs);
            }

            var licenseService = App.Services.Licensing;
            if (licenseService.TrialActive)
            {
                //show trial nag
                DialogManager.ShowDialog<TrialNag>(this);
            }
            else if (!licenseService.KeyInstalled && !App.Services.Preferences.SuppressTrialCompleteDialog.Value)
            {
                //show trial is over
                DialogManager.ShowDialog<TrialPeriodCompleteDialog>(this);
            }

            if (!_skipGettingStarted)
            {
                _gettingStarted = new GettingStartedViewModel();
                DialogManager.ShowDialog<GettingStartedWindow>(this, _gettingStarted);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. If the window is not loaded yet,
        /// the arguments are stored for WindowLoaded, and a second early call overwrites the first.
        /// </summary>
        public async void HandleArgs(IList<string> args)
        {
            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsLoaded)
            {
                _initialArgs = args;
                return;
            }

            Application.Current.MainWindow.Activate();

            //first argument is the exe path, so skip it
            if (args.Count > 1)
            {
                // Only args[1] is used and any further arguments are ignored. For example, with
                // {"app.exe", "run.cfg"} the file run.cfg is opened if it exists.
                var fileName = args[1];
            
                // An existing file that is neither a data nor a config file is ignored without a
                // message, and getting started still shows; a path that does not exist shows an
                // error.
                if (File.Exists(fileName))
                {
                    if (fileName.IsDataFile())
                    {
                        _skipGettingStarted = true;

                        await App.Services.HistoryDataService.OpenDataFileAsync(fileName);
                    }
                    else if (fileName.IsConfigFile())
                    {
                        _skipGettingStarted = true;

                        await App.Services.ConfigManager.OpenConfigAsync(fileName);
                    }
                }
                else
                {
                    ErrorDialog.Show(String.Format(LocalizedErrorMessages.Error_UnableToOpenFile, fileName));
                }
            }
        }

        #endregion
    }
}
