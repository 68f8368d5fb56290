/*
 * Manages the lifecycle of the application's configuration: creating a new one (automatic or
 * manual), opening, saving, saving under a new name and closing. Before replacing a loaded
 * configuration, public entry points call CheckSaveOldConfig to learn whether and where to save
 * it. The long-running work goes through the main window view model's BusyQueue, while view-model
 * changes are marshalled with Util.InvokeOnUIThread. CurrentConfigPath and ConfigLoaded are the
 * shared state: OnConfigurationChanged updates the path and raises ConfigChanged, and SaveConfig
 * updates it and raises ConfigSaved. Failures are shown in an ErrorDialog, and the operation then
 * reports false or simply returns.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.Displays;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.Enums;
using MelvaVik.Exceptions;

# pragma warning disable 1591

namespace RentaZa.DAQami.Service
{
    public class ConfigManager
    {
        /// <summary>
        /// Both events start with an empty handler, so OnConfigurationChanged and SaveConfig can
        /// raise them without a null check.
        /// </summary>
        public event EventHandler<ConfigChangedEventArgs> ConfigChanged = (param0, param1) => { };
        public event EventHandler<ConfigSavedEventArgs> ConfigSaved = (param0, param1) => { };
      
        public ConfigManager()
        {
        }

        /// <summary>
        /// A null or blank value means the configuration has never been saved to a file, and
        /// SaveCurrentConfig then falls back to SaveAsConfig.
        /// </summary>
        public string CurrentConfigPath { get; private set; }
        /// <summary>
        /// When false, CheckSaveOldConfig skips the save prompt. It is set to true after a new or
        /// opened configuration, and CloseConfig leaves it unchanged.
        /// </summary>
        public bool ConfigLoaded { get; set; }

        //WARINING: false can be returned even if !cancelled
        //checkSaveOld should be set to false when loading the first configuration
        //   and opening the last configured.
        public async Task<bool> NewConfig(bool autoConfig, bool checkSaveOld)
        {
            //save existing project
            if (checkSaveOld)
            {
                bool cancelled;
                // The returned path is where the old configuration should be written; null means
                // there is nothing to save or the user declined.
                var oldConfigPath = CheckSaveOldConfig(out cancelled);

                if (cancelled)
                    return false;

                if (!string.IsNullOrWhiteSpace(oldConfigPath))
                {
                    try
                    {
                        // If this save fails, the method returns false before
                        // StartNewConfigOperation runs, so the loaded configuration is left in
                        // place.
                        await MainWindowViewModel
                            .BusyQueue.StartOperationAsync(LocalizedBusyReasons.SavingConfiguration,
                            () => DAQamiProjectSerializer.SerializeProject(oldConfigPath));
                    }
                    catch (Exception exception)
                    {
                        ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileSaveException + " " + exception.Message);
                        return false;
                    }
                }
            }

            // The result is false if the user cancels, if saving the old configuration fails, or
            // if building the new configuration throws.
            return await StartNewConfigOperation(autoConfig);
        }

        /// <summary>
        /// The automatic and manual branches differ only in the worker they queue. When either
        /// worker throws, the history data file path is cleared and the load error is shown.
        /// </summary>
        private async Task<bool> StartNewConfigOperation(bool autoConfig)
        {
            if (autoConfig)
            {
                try
                {
                    await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.CreatingConfiguration,
                        DoAutoNewConfig);
                }
                catch (Exception exception)
                {
                    App.Services.HistoryDataService.DataFilePath = null;
                    ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileLoadException + " " + exception.Message);
                    return false;
                }
                return true;
            }

            try
            {
                await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.CreatingConfiguration,
                    DoManualNewConfig);
            }
            catch (Exception exception)
            {
                App.Services.HistoryDataService.DataFilePath = null;
                ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileLoadException + " " + exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DoAutoConfig runs on the calling thread; the view-model updates then run on the UI
        /// thread at Send priority. ConfigChanged is raised with an empty path, so
        /// CurrentConfigPath becomes "" and still counts as unsaved.
        /// </summary>
        private void DoAutoNewConfig()
        {
            var device = App.Services.DeviceManager.DoAutoConfig();
            Util.InvokeOnUIThread(() =>
            {
                App.Services.HistoryDataService.DataFilePath = null;

                ConfigLoaded = true;
                // The event fires before the display tabs are rebuilt below, so handlers still see
                // the previous tabs.
                OnConfigurationChanged("", ConfigChangedEventType.NewAutoConfig);

                DisplayModel newDisplayModel = GetAutoDisplay(device);
                var displayTabs = MainWindowViewModel.DisplayTabs;
                // Any existing tabs are discarded and replaced by a single panel whose first row
                // holds the generated display.
                displayTabs.Clear();
                var newDisplayPanelModel = new DisplayPanelViewModel();
                displayTabs.Add(newDisplayPanelModel);
                newDisplayPanelModel.AddDisplayToNewRow(0, newDisplayModel);

                //store the identified devices
                App.Services.DeviceManager.RefreshDetectedDeviceList();
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// An empty display panel is set up before DoManualConfig runs, and ConfigChanged is raised
        /// only after it returns. Unlike the automatic path, RefreshDetectedDeviceList runs here on
        /// the calling thread rather than inside the UI callback.
        /// </summary>
        private void DoManualNewConfig()
        {
            Util.InvokeOnUIThread(() =>
            {
                var displayTabs = MainWindowViewModel.DisplayTabs;
                displayTabs.Clear();
                var newDisplayPanelModel = new DisplayPanelViewModel();
                displayTabs.Add(newDisplayPanelModel);
            }, System.Windows.Threading.DispatcherPriority.Send);

            App.Services.DeviceManager.DoManualConfig();
            Util.InvokeOnUIThread(() =>
            {
                App.Services.HistoryDataService.DataFilePath = null;

                ConfigLoaded = true;
                OnConfigurationChanged("", ConfigChangedEventType.NewManualConfig);
            }, System.Windows.Threading.DispatcherPriority.Send);

            //store the identified devices
            App.Services.DeviceManager.RefreshDetectedDeviceList();
        }

        /// <summary>
        /// Picks a display type from the device's active channels. If any of them is an input, it
        /// builds a strip chart showing the input channels; otherwise it builds an output display
        /// showing the output channels. Digital ports are expanded into their active bits of the
        /// matching direction. For example, an analog input plus a port with two output bits gives
        /// a strip chart with only the analog trace.
        /// </summary>
        private static DisplayModel GetAutoDisplay(DeviceModel deviceModel)
        {
            DisplayModel displayModel;
            ReadOnlyObservableCollection<ChannelModel> activeChannels = deviceModel.ActiveChannels;
            // Here a digital port counts by its own Direction, while the loops below check the
            // direction of each bit.
            bool anyInputs = activeChannels.Any(channel => channel.Direction == IODirection.Input);
            if (anyInputs)
            {
                displayModel = new StripChartDisplayModel();
                if (deviceModel != null)
                {
                    foreach (var chan in activeChannels)
                    {
                        if (chan is DigitalPortModel)
                        {
                            var port = (DigitalPortModel)chan;
                            foreach (var digChan in port.Channels)
                            {
                                // Inactive bits and bits in the other direction are skipped, even
                                // when the port itself is active.
                                if (digChan.IsActive && digChan.Direction == IODirection.Input)
                                {
                                    displayModel.AddTrace(digChan);
                                }
                            }
                        }
                        else
                        {
                            if (chan.Direction == IODirection.Input)
                            {
                                displayModel.AddTrace(chan);
                            }
                        }
                    }
                }
            }
            else
            {
                displayModel = new OutputDisplayModel();
                if (deviceModel != null)
                {
                    foreach (var chan in activeChannels)
                    {
                        if (chan is DigitalPortModel)
                        {
                            DigitalPortModel port = (DigitalPortModel)chan;
                            foreach (var digChan in port.Channels)
                            {
                                if (digChan.IsActive && digChan.Direction == IODirection.Output)
                                {
                                    displayModel.AddTrace(digChan);
                                }
                            }
                        }
                        else
                        {
                            if (chan.Direction == IODirection.Output)
                            {
                                displayModel.AddTrace(chan);
                            }
                        }
                    }
                }
            }

            return displayModel;
        }

        /// <summary>
        /// Asks whether to save the loaded configuration and returns the path to save to, but does
        /// not save anything itself. It returns null with cancelled=false when nothing is loaded or
        /// the user answers No, and null with cancelled=true on Cancel. On Yes, it returns
        /// CurrentConfigPath when one is set.
        /// </summary>
        public string CheckSaveOldConfig(out bool cancelled)
        {
            if (!ConfigLoaded)
            {
                cancelled = false;
                return null;
            }

            var saveRes = DAQamiMessageBox.Show(LocalizedLabels.ConfirmSaveConfigContent,
                LocalizedLabels.ConfirmSaveConfigCaption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (saveRes == MessageBoxResult.No)
            {
                cancelled = false;
                return null;
            }

            if (saveRes == MessageBoxResult.Cancel)
            {
                cancelled = true;
                return null;
            }

            if (!string.IsNullOrWhiteSpace(CurrentConfigPath))
            {
                cancelled = false;
                return CurrentConfigPath;
            }

            string oldConfigPath = null;
            // The Save dialog is shown until it yields a non-blank path. If the dialog is
            // dismissed (null result), the user is asked again and can answer No or Cancel. A
            // blank non-null result goes straight back to the dialog.
            while (string.IsNullOrWhiteSpace(oldConfigPath))
            {
                oldConfigPath = FileDialogs.SaveConfiguration();

                if (oldConfigPath == null)
                {
                    var saveRes2 = DAQamiMessageBox.Show(LocalizedLabels.ConfirmSaveConfigContent,
                    LocalizedLabels.ConfirmSaveConfigCaption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    if (saveRes2 == MessageBoxResult.No)
                    {
                        cancelled = false;
                        return null;
                    }

                    if (saveRes2 == MessageBoxResult.Cancel)
                    {
                        cancelled = true;
                        return null;
                    }
                }
            }

            cancelled = false;
            return oldConfigPath;
        }

        /// <summary>
        /// A null path makes OpenConfig show an Open dialog. While an acquisition is running, the
        /// user must agree to stop it first; answering No returns false.
        /// </summary>
        public async Task<bool> OpenConfigAsync(string configFilePath)
        {
            if (App.Services.AcquisitionDataService.State != ScanStatus.Idle)
            {
                var res = DAQamiMessageBox.Show(LocalizedDialogs.MessageStopCurrentAcquisitionForOpenFile,
                    LocalizedDialogs.TitleStopCurrentAcquisitionForOpenFile,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (res != MessageBoxResult.Yes)
                {
                    return false;
                }

                // StopAcquisitionDoAfterIdle yields a task whose result is the open task, so the
                // double await unwraps that inner task to reach its bool.
                return 
                    await await App.Services.AcquisitionDataService.StopAcquisitionDoAfterIdle(
                        () => OpenConfigAsyncInternal(configFilePath)
                        ) ;
            }

            return
                 await OpenConfigAsyncInternal(configFilePath);
        }


        /// <summary>
        /// Maps failures to messages. A version mismatch gets its own message.
        /// ProjectSerializationException, thrown when the old configuration cannot be saved, is
        /// reported as a save error. Anything else is reported as a failure to open the given file.
        /// </summary>
        private async Task<bool> OpenConfigAsyncInternal(string configFilePath)
        {
            try
            {
                return await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.LoadingConfiguration, () =>
                              OpenConfig(configFilePath));
            }
            catch (MelvaVik.Exceptions.InvalidSerializationVersionException)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_IncompatibleConfigVersion);
                return false;
            }
            catch (ProjectSerializationException exception)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileSaveException + exception.Message);
                return false;
            }
            catch (Exception exception)
            {
                ErrorDialog.Show(string.Format(LocalizedErrorMessages.Error_UnableToOpenFile, configFilePath) + " " + exception.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Runs inside the busy queue. The order is: ask about saving, choose the file, save the
        /// old configuration, then load. If the Open dialog is cancelled, false is returned before
        /// the old configuration is written.
        /// </summary>
        private bool OpenConfig(string configFilePath)
        {
            //save existing project
            bool cancelled;
            var oldConfigPath = App.Services.ConfigManager.CheckSaveOldConfig(out cancelled);
            if (cancelled)
                return false;

            // Show Open dialog as needed
            if (configFilePath == null)
            {
                configFilePath = FileDialogs.OpenConfiguration();
                if (configFilePath == null)
                    return false;
            }

            if (!string.IsNullOrEmpty(oldConfigPath))
            {
                try
                {
                    DAQamiProjectSerializer.SerializeProject(oldConfigPath);
                }
                catch (Exception e)
                {
                    // The failure is wrapped so OpenConfigAsyncInternal reports it as a save error
                    // rather than an open error.
                    throw new ProjectSerializationException(e.Message, e);
                }
            }

            // Exceptions from loading propagate unwrapped, so nothing below runs and ConfigLoaded
            // and CurrentConfigPath keep their old values.
            DAQamiProjectSerializer.DeserializeProjectFile(configFilePath);
            Helpers.RecentFiles.AddRecentConfigFile(configFilePath);
            App.Services.DeviceManager.RefreshDetectedDeviceList();
            App.Services.HistoryDataService.DataFilePath = null;
            ConfigLoaded = true;
            OnConfigurationChanged(configFilePath, ConfigChangedEventType.Existing);
            return true;
        }

        public async Task SaveCurrentConfig()
        {
            if (string.IsNullOrWhiteSpace(CurrentConfigPath))
            {
                //Show SaveAs diaog
                await SaveAsConfig();
            }
            else
            {
                await SaveConfig(CurrentConfigPath);
            }
        }

        /// <summary>
        /// Raises ConfigChanged with a null path and the Existing type; ConfigLoaded is not reset.
        /// </summary>
        public void CloseConfig()
        {
            CurrentConfigPath = null;
            OnConfigurationChanged(null, ConfigChangedEventType.Existing);
        }

        public async Task SaveAsConfig()
        {
            // A null path means the dialog was cancelled, in which case nothing is saved.
            var path = FileDialogs.SaveConfiguration();
            if (path != null)
            {
                await SaveConfig(path);
            }
        }

        /// <summary>
        /// The path is assigned before the event is raised so that handlers can read the new
        /// CurrentConfigPath.
        /// </summary>
        private void OnConfigurationChanged(string path, ConfigChangedEventType type)
        {
            CurrentConfigPath = path;
            ConfigChanged(this, new ConfigChangedEventArgs(path, type));
        }

        /// <summary>
        /// Application.Current.MainWindow belongs to the WPF dispatcher thread, so the view model
        /// is fetched through the UI thread on every access. The result is null if the window's
        /// DataContext is not a MainWindowViewModel.
        /// </summary>
        private MainWindowViewModel MainWindowViewModel
        {
            get { return Util.InvokeOnUIThread<MainWindowViewModel>(() => Application.Current.MainWindow.DataContext as MainWindowViewModel, System.Windows.Threading.DispatcherPriority.Send); }
        }

        public async Task SaveConfig(string path)
        {
            // This check sits outside the try, so a blank path reaches the caller as an exception
            // instead of an error dialog.
            if (string.IsNullOrWhiteSpace(path))
                throw new System.InvalidOperationException("Path cannot be null or white space!");

            try
            {
                await
                    MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.SavingConfiguration,
                        () =>
                            {
                                DAQamiProjectSerializer.SerializeProject(path);
                                Helpers.RecentFiles.AddRecentConfigFile(path);
                            });
            }
            catch (Exception exception)
            {
                // On failure, CurrentConfigPath is left unchanged and ConfigSaved is not raised.
                ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileSaveException + exception.Message);
                return;
            }

            // Recording the path only after a successful save lets later SaveCurrentConfig calls
            // overwrite this file without asking.
            CurrentConfigPath = path;

            var e = new ConfigSavedEventArgs(path);
            this.ConfigSaved(this, e);
        }
    }
}
