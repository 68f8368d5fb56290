using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LegacyCompatibility;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelGroups;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.OpenDataFile;
using RentaZa.DAQami.Views.OpenDataFile;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared;
using MathUtils = RentaZa.DAQami.Shared.MathUtils;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
       
                                        
namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Provides an interface for file related operations within DAQami.
    /// </summary>
    public class HistoryDataService
    {
        #region Constants

        public const string LEGACY_HEADER_EXTENSION = ".mch";

        #endregion

        #region Private Fields
              
        private string _dataFilePath;
        private IDictionary<int, IHalInputChannel> _channelMap;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryDataService"/> class.
        /// </summary>
        public HistoryDataService()
        {
           
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs when [file changed].
        /// </summary>
        public event EventHandler<FileInfoChangedEventArgs> FileInfoChanged = delegate { };

        /// <summary>
        /// Notifies that file load progressed. This indicates some level of percentage of time
        /// in the data file has been read.
        /// </summary>
        public event EventHandler<FileLoadProgressChangedEventArgs> FileLoadProgressChanged = delegate { };

        /// <summary>
        /// Notifies that loading a data file or configuration file has completed.
        /// </summary>
        public event EventHandler<EventArgs> FileLoadComplete = delegate { };

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens a DAQami data file, configuring the system to allow review of the file contents.
        /// Checks the current acquisition state. If the acquisition state is not idle, the user will be
        /// prompted to confirm an acquisition stop.
        /// </summary>
        /// <param name="path">The path of the data file to load.
        /// If the <paramref name="path"/> is null, a file open browser window will be displayed. </param>
        /// <param name="skipChecks">if set to <c>true</c>, no user interaction is required to perform the file open operation. this will bypass
        /// the checks for persistent channel groups, custom script channels, if acquisition is in progress, if the script manager is in use, etc...</param>
        /// <returns>
        /// true if the file was successfully opened
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "State must be handled for all possible states.")]
        public async Task<bool> OpenDataFileAsync(string path, bool skipChecks = false)
        {
            // The stop prompt appears only when an acquisition is running. If the user answers No,
            // the state is still not idle, so the call falls through and returns false.
            if ((App.Services.AcquisitionDataService.State != ScanStatus.Idle) &&
                (MessageBoxResult.Yes == DAQamiMessageBox.Show(LocalizedDialogs.MessageStopCurrentAcquisitionForOpenFile,
                                                     LocalizedDialogs.TitleStopCurrentAcquisitionForOpenFile,
                                                     MessageBoxButton.YesNo, MessageBoxImage.Question)))
            {
                // The open is deferred until the acquisition service has reached idle.
                return await await App.Services.AcquisitionDataService.StopAcquisitionDoAfterIdle(() => OpenDataFileInternal(path, skipChecks));
            }
            if (App.Services.AcquisitionDataService.State == ScanStatus.Idle)
            {
                return await OpenDataFileInternal(path, skipChecks);
            }

            return false;
        }

        /// <summary>
        /// Opens a DAQami data file, configuring the system to allow review of the file contents.
        /// </summary>
        /// <param name="path">The path of the data file to load.
        /// If the <paramref name="path"/> is null, a file open browser window will be displayed. </param>
        /// <param name="skipChecks">if set to <c>true</c>, no user interaction is required to perform the file open operation. this will bypass
        /// the checks for persistent channel groups, custom script channels, if acquisition is in progress, if the script manager is in use, etc...</param>
        /// <returns>
        /// true if the file was successfully opened, otherwise false
        /// </returns>
        private async Task<bool> OpenDataFileInternal(string path, bool skipChecks)
        {
            try
            {
                // The dialog prompt and the load both run inside the busy operation. Exceptions
                // raised by OpenDataFile are caught by the handlers below.
                await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.LoadingDataFile, () =>
                {
                    if (path == null)
                    {
                        // A null path means the user is asked for a file. If they cancel the
                        // dialog, the path stays null and nothing is opened.
                        path = FileDialogs.OpenDataFile();
                    }
                    
                    if (path != null)
                    {
                        OpenDataFile(path, skipChecks);
                    }
                });

                // A null path here means the file dialog was cancelled.
                if (path == null)
                {
                    return false;
                }
                MainWindowViewModel.ShowDisplayTabs();
                return true;
            }
            catch (DataFormatVersionTooHighException)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_IncompatibleDataFileVersion);
                return false;
            }
            catch (InvalidSerializationVersionException)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_IncompatibleDataFileVersion);
                return false;
            }
            catch (ProjectSerializationException e)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_ConfigurationFileSaveException + e.Message);
                return false;
            }
            catch (TdmsFilePropertyException e)
            {
                // Names the missing or invalid TDMS property so that the user can identify which
                // one is at fault.
                ErrorDialog.Show(string.Format(LocalizedErrorMessages.Error_TdmsFileInvalidOrMissingProperty, e.TagName));
                return false;
            }
            catch (Exception e)
            {
                // Fallback handler. It includes the path and the exception message, since the more
                // specific version and property errors are handled above.
                ErrorDialog.Show(string.Format(LocalizedErrorMessages.Error_UnableToOpenFile, path) + " " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens a DAQami data file, configuring the system to allow review of the file contents.
        /// </summary>
        /// <param name="dataFilePath">The path of the data file to load. Must not be null.</param>
        /// <param name="skipChecks">if set to <c>true</c>, no user interaction is required to perform the file open operation. this will bypass
        /// the checks for persistent channel groups, custom script channels, if acquisition is in progress, if the script manager is in use, etc...</param>
        /// <returns>
        /// true if the file was successfully opened, otherwise false
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "required for backwards compatibility with older version of DAQami")]
        private bool OpenDataFile(string dataFilePath, bool skipChecks)
        {
            if (dataFilePath == null)
            {
                throw new ArgumentNullException("dataFilePath");
            }

            // check if we are closing current persistent channels
            if (!skipChecks)
            {
                bool cancel;
                // Lets the user save the current configuration before it is replaced. A cancel
                // here leaves everything untouched, because nothing has been closed yet.
                var saveConfigOldFileName = App.Services.ConfigManager.CheckSaveOldConfig(out cancel);

                if (cancel)
                {
                    return false;
                }

                if (!String.IsNullOrEmpty(saveConfigOldFileName))
                {
                    try
                    {
                        DAQamiProjectSerializer.SerializeProject(saveConfigOldFileName);
                    }
                    catch (Exception e)
                    {
                        // Any save failure is wrapped so the caller shows the configuration-save
                        // message rather than the generic open-file error.
                        throw new ProjectSerializationException(e.Message, e);
                    }

                    RecentFiles.AddRecentConfigFile(saveConfigOldFileName);
                }
            }

            // close current config
            App.Services.ConfigManager.CloseConfig();

            DeviceModel[] devices = null;
            // The configured-device collection is copied on the UI thread at Send priority. The
            // unconfigure loop then runs over a snapshot, so it is not iterating a collection it
            // changes.
            Util.InvokeOnUIThread(() =>
            {
                devices = new DeviceModel[App.Services.DeviceManager.ConfiguredDevices.Count];
                App.Services.DeviceManager.ConfiguredDevices.CopyTo(devices, 0);
            }, DispatcherPriority.Send);
            foreach (var d in devices)
            {
                App.Services.DeviceManager.UnconfigureDevice(d);
            }

            // create the file reader
            IDataFileStreamReader fileReader;
            double fileVersion;
            // The extension is lower-cased so the switch matches .TDMS and .MCD too. Every other
            // extension goes to the native reader.
            var extension = System.IO.Path.GetExtension(dataFilePath).ToLower();
            switch (extension)
            {
                case ".mcd":
                    // Legacy .mcd data keeps its configuration in a sibling file with the same
                    // base name and the .mch extension, which must exist next to the data file.
                    var legacyHeaderPath = System.IO.Path.ChangeExtension(dataFilePath, LEGACY_HEADER_EXTENSION);
                    var header = LegacyConfigurationFileLoader.DeserializeProject(legacyHeaderPath);
                    fileReader = new LegacyDataFileStreamReader(dataFilePath, header);
                    // Legacy files carry no project XML, so version 0 marks them for BeginRead.
                    fileVersion = 0;
                    break;
                case ".tdms":
                    var tdmsReader = new TdmsStreamReader(dataFilePath);
                    fileReader = tdmsReader;
                    var info = tdmsReader.FileInfo;
                    // Any subsystem holding more than one million samples makes the user pick a
                    // time range before reading. The file info is read before this choice, so the
                    // check costs no data read.
                    if (info.Subsystems.Any(subsystem => subsystem.MaxDataCount > AcquisitionDataService.MAX_DATA_COUNT))
                    {
                        bool? tdmsDialogResult = null;
                        var tdmsDialogViewModel = new OpenLargeTDMSDialogViewModel(info);
                        Util.InvokeOnUIThread(() =>
                        {
                            tdmsDialogResult = DialogManager.ShowDialog<OpenLargeTDMSDialog>(MainWindowViewModel, tdmsDialogViewModel);
                        }, DispatcherPriority.Send);

                        // Both a cancelled dialog (null) and a declined one (false) abort the
                        // open. At this point the old configuration is already closed and the
                        // devices are unconfigured.
                        if (((tdmsDialogResult == null) || (tdmsDialogResult == false)))
                        {
                            return false;
                        }

                        // The read window must be set before BeginRead, because the reader is
                        // started further down and uses these bounds.
                        tdmsReader.RelativeReadStartTime = tdmsDialogViewModel.RelativeStartTime;
                        tdmsReader.RelativeReadEndTime = tdmsDialogViewModel.RelativeEndTime;
                    }

                    fileVersion = DAQamiProjectSerializer.DeserializeProjectXml(info.ProjectXml);
                    break;
                default:
                    fileReader = new DataFileStreamReader(dataFilePath);
                    var projectXml = ((DataFileStreamReader)fileReader).FileInfo.ProjectXml;
                    fileVersion = DAQamiProjectSerializer.DeserializeProjectXml(projectXml);
                    break;
            }
            RecentFiles.AddRecentDataFile(dataFilePath);

            // Runs after the project XML has been deserialized, so the configured devices and
            // their scan rates here are the ones from the file.
            UpdateMaxRelativeTimes();

            App.Services.DeviceManager.RefreshDetectedDeviceList();

            // Handlers are attached before BeginRead so that no early data packet or completion is
            // missed.
            fileReader.DataAvailable += OnFileDataAvailable;
            fileReader.ReadCompleted += OnFileReadCompleted;

            Util.InvokeOnUIThread(() =>
            {
                // begin the read loop
                fileReader.BeginRead(fileVersion);
            }, DispatcherPriority.Send);

            DataFilePath = dataFilePath;

            // Blocks this worker thread, polling every 100 ms, until the reader reports
            // completion. The busy operation therefore spans the whole read.
            while (fileReader.ReadComplete == false)
            {
                Thread.Sleep(100);
            }

            // file read is complete, unsubscribe handlers
            fileReader.DataAvailable -= OnFileDataAvailable;
            fileReader.ReadCompleted -= OnFileReadCompleted;
                        
            // Marks the configuration as loaded only after all data has been streamed to the
            // displays.
            App.Services.ConfigManager.ConfigLoaded = true;

            Util.InvokeOnUIThread(() =>
            {
                MainWindowViewModel.ShowDisplayTabs();
            }, DispatcherPriority.Send);

            return true;
        }

        private void UpdateMaxRelativeTimes()
        { 
            // The value is the sample period derived from the fastest scan rate. Every active
            // input channel gets the same limit.
            double maxRelativeTime = GetMaxRelativeTime();
            var devices = App.Services.DeviceManager.ConfiguredDevices;
            foreach (var device in devices)
            {
                foreach (var channel in device.ActiveChannels)
                {
                    if (channel is IInputChannelModel)
                    {
                        var data = ((IInputChannelModel)channel).Data;
                        data.MaxAvailableRelativeTime = maxRelativeTime;
                    }
                }
            }
        }

        private static double GetMaxRelativeTime()
        {
            
            // Starts at negative infinity so that the first device's rate always wins the Max
            // comparison, even when that rate is zero.
            double maxRate = double.NegativeInfinity;
            var devices = App.Services.DeviceManager.ConfiguredDevices;
            foreach (var d in devices)
            {
                var groupVm = d.ChannelGroups;
                var compositeGroupVm = groupVm.Composite;
                // A burst-of-N-scans composite group paces all subsystems together, so its single
                // requested rate stands for the whole device and the per-subsystem rates are not
                // consulted.
                if (compositeGroupVm != null && compositeGroupVm.PacerType == InputPacerType.Composite)
                {
                    maxRate = Math.Max(maxRate, compositeGroupVm.RequestedScanRate);
                }
                else
                {
                    // A subsystem with no active input channels keeps a rate of zero, so it never
                    // raises the device maximum.
                    double aDataRate = 0;
                    double dDataRate = 0;
                    double cDataRate = 0;

                    if (groupVm.Analog != null)
                    {
                        // if analog channels are active
                        var aRunning = d.ActiveChannels.Any(channel =>
                        {
                            if (channel is AiChannelModel)
                            {
                                return true;
                            }
                            return false;
                        });
                        if (aRunning)
                        {
                            aDataRate = groupVm.Analog.RequestedScanRate;
                        }
                    }

                    if (groupVm.Digital != null)
                    {
                        // if digital inputs are active
                        var dRunning = d.ActiveChannels.Any(channel =>
                            {
                                if (channel is DigitalPortModel)
                                {
                                    // A digital port counts only when one of its bits is both
                                    // active and set as an input. Active output bits produce no
                                    // recorded data.
                                    return ((DigitalPortModel) channel).Channels.Any(diChan =>
                                                                                        diChan.IsActive &&
                                                                                        diChan.Direction ==
                                                                                        IODirection.Input);
                                }
                                return false;
                            });

                        if(dRunning)
                        {
                            dDataRate = groupVm.Digital.RequestedScanRate;
                        }
                    }

                    if (groupVm.Counter != null)
                    {
                        // if counter inputs are active
                        var cRunning = d.ActiveChannels.Any(channel =>
                        {
                            if (channel is CiChannelModel)
                            {
                                return true;
                            }
                            return false;
                        });
                        if (cRunning)
                        {
                            cDataRate = groupVm.Counter.RequestedScanRate;
                        }
                    }

                    // Keeps the fastest rate across all devices and all of their active
                    // subsystems.
                    maxRate = MathUtils.Max(maxRate, aDataRate, dDataRate, cDataRate);
                }
            }

            // Converts the fastest scan rate into a sample period in microseconds. For example, a
            // fastest rate of 1000 scans per second gives 1e6 / 1000 = 1000 microseconds.
            return MathConstants.MICROSECONDS_IN_SECOND / maxRate;
        }

        /// <summary>
        /// Called when file reading is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFileReadCompleted(object sender, ReadCompletedEventArgs e)
        {
            FileLoadComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the DataAvailable event of the FileReader control.
        /// </summary>
        /// <remarks>This is used in file loading only.</remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataAvailableEventArgs"/> instance containing the event data.</param>
        private void OnFileDataAvailable(object sender, DataAvailableEventArgs e)
        {
            // Data arriving before a channel map has been assigned is dropped.
            if (DataFileChannelMap == null)
            {
                return;
            }

            IHalInputChannel halChannel;

            // Channel numbers that have no entry in the map are ignored.
            if (DataFileChannelMap.TryGetValue(e.ChannelNumber, out halChannel))
            {
                FileLoadProgressChangedEventArgs args;

                // Irregularly timed data carries per-sample timestamps. Regular data is described
                // by the start time and scan rate alone.
                if (e.IsIrregularTiming)
                {
                    args = new FileLoadProgressChangedEventArgs(halChannel, e.Data, e.TimeStamps, e.StartIndex,
                        e.ScanRate, e.StartTime, e.IsFirstPacket);
                }
                else
                {
                    args = new FileLoadProgressChangedEventArgs(halChannel, e.Data, e.StartIndex, e.ScanRate, e.StartTime,
                        e.IsFirstPacket);
                }

                FileLoadProgressChanged(this, args);
            }
        }

        #endregion
        #region Properties

        private MainWindowViewModel MainWindowViewModel
        {
            get
            {
                // Resolves the view model afresh on every access through the main window. It
                // yields null if that DataContext is a different type.
                return Application.Current.MainWindow.DataContext as MainWindowViewModel;
            }
        }
        /// <summary>
        /// Gets or sets the data file being viewed.
        /// </summary>
        /// <value>
        /// The data file path.
        /// </value>
        public string DataFilePath
        {
            get { return _dataFilePath; }
            set
            {
                // FileInfoChanged is raised only when the path actually changes, so reopening the
                // same file does not raise it again.
                if (_dataFilePath != value)
                {
                    _dataFilePath = value;
                    FileInfoChanged(this, new FileInfoChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the data file channel map.
        /// </summary>
        /// <value>
        /// The data file channel map.
        /// </value>
        public IDictionary<int, IHalInputChannel> DataFileChannelMap
        {
            get { return _channelMap; }
            set { _channelMap = value; }
        }

        #region IPersist Properties

        public HistoryDataServiceSerializerObject SerializerObject
        {
            // Each get builds a new serializer object that wraps the current channel map.
            get { return new HistoryDataServiceSerializerObject(DataFileChannelMap); }
            set
            {
                // Restoring the persisted state replaces the channel map that OnFileDataAvailable
                // uses to route incoming data.
                DataFileChannelMap = value.ChannelMap; 
            }
        }

        #endregion

        #endregion
    }
}
