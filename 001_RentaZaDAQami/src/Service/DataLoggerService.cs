using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Logs the acquired data to a data file. PrepLogFile creates the file before the scan starts;
    /// the samples of every active input channel are then written as they arrive, and
    /// FinalizeAcquisition closes the file after the scan and runs the auto-export.
    /// </summary>
    public class DataLoggerService
    {
        #region Fields

        private readonly object _writerLock = new object();
        private ServiceContainer _services;
        private TdmsStreamWriter _writer;
        private bool _writeErrorRaised;

        /// <summary>
        /// The logged channels with the key each is stored under in the file and in the
        /// HistoryDataService channel map.
        /// </summary>
        private readonly Dictionary<IHalInputChannel, int> _channelKeys = new Dictionary<IHalInputChannel, int>();

        /// <summary>
        /// Keys of the channels already added to the writer; a channel is added with its first data,
        /// once the scan has started and its actual scan rate and start time are known.
        /// </summary>
        private readonly HashSet<int> _addedChannelKeys = new HashSet<int>();

        #endregion

        #region Events

        /// <summary>
        /// Raised once when the data cannot be written to the file; no more data is logged after it.
        /// </summary>
        public event EventHandler<DataFileWriteErrorEventArgs> DataFileWriteError = delegate { };

        #endregion

        #region Constructors

        public DataLoggerService(HalBase hal)
        {
            Hal = hal;
        }

        #endregion

        #region Properties

        public HalBase Hal { get; set; }

        /// <summary>
        /// The data file path as the user entered it, with its %Y (year), %M (month), %D (day) and
        /// %T (time) tokens; kept in the preferences.
        /// </summary>
        public string UnresolvedDestination
        {
            get { return _services.Preferences.LoggerDestination.Value; }
            set { _services.Preferences.LoggerDestination.Value = value; }
        }

        /// <summary>
        /// Whether an existing file is overwritten or a new file is made; kept in the preferences.
        /// </summary>
        public DataLoggerMode LoggerMode
        {
            get { return _services.Preferences.LoggerMode.Value; }
            set { _services.Preferences.LoggerMode.Value = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called once every service of the container exists.
        /// </summary>
        public void ServiceLoadingCompleted(ServiceContainer services)
        {
            _services = services;
        }

        /// <summary>
        /// The destination with its tokens replaced by the current date and time.
        /// </summary>
        public string GetResolvedDestination()
        {
            return ResolveDestination(UnresolvedDestination, DateTime.Now);
        }

        /// <summary>
        /// Replaces %Y by the year (yyyy), %M by the month (MM), %D by the day (dd) and %T by the
        /// time (HHmmss) of the given moment.
        /// </summary>
        internal static string ResolveDestination(string unresolvedDestination, DateTime time)
        {
            return new StringBuilder(unresolvedDestination)
                .Replace("%Y", time.ToString("yyyy", CultureInfo.InvariantCulture))
                .Replace("%M", time.ToString("MM", CultureInfo.InvariantCulture))
                .Replace("%D", time.ToString("dd", CultureInfo.InvariantCulture))
                .Replace("%T", time.ToString("HHmmss", CultureInfo.InvariantCulture))
                .ToString();
        }

        /// <summary>
        /// Creates the data file for the acquisition about to start and starts listening to the
        /// active input channels. Throws NoActiveChannelsException when no channel would be logged.
        /// </summary>
        public async Task PrepLogFile()
        {
            IList<IHalDevice> devices = Hal.DeviceManager.GetConfiguredDevices();
            List<IHalInputChannel> channels = GetChannelsToLog(devices);
            if (channels.Count == 0)
                throw new NoActiveChannelsException(devices.Count > 0 ? devices[0].BoardNum : -1);

            _channelKeys.Clear();
            _addedChannelKeys.Clear();
            _writeErrorRaised = false;
            var channelMap = new Dictionary<int, IHalInputChannel>();
            for (int key = 0; key < channels.Count; key++)
            {
                _channelKeys.Add(channels[key], key);
                channelMap.Add(key, channels[key]);
            }

            // The map goes into the project XML stored in the file; on load the reader's channel
            // keys are looked up in it.
            _services.HistoryDataService.DataFileChannelMap = channelMap;
            string projectXml = DAQamiProjectSerializer.SerializeProject();

            string path = GetResolvedDestination();
            bool overwrite = LoggerMode == DataLoggerMode.OverwriteTargetFile;
            if (!overwrite)
                path = GetNewFilePath(path);
            bool isMultiDevice = devices.Count > 1;

            _writer = await Task.Run(() => new TdmsStreamWriter(path, projectXml, overwrite, isMultiDevice));

            foreach (IHalInputChannel channel in channels)
                channel.NewDataAvailable += OnNewDataAvailable;
        }

        /// <summary>
        /// Run after every scan: closes the data file and, if one was written, exports it as the
        /// auto-export preferences say.
        /// </summary>
        public async Task FinalizeAcquisition()
        {
            TdmsStreamWriter writer;
            lock (_writerLock)
            {
                writer = _writer;
                _writer = null;
                foreach (IHalInputChannel channel in _channelKeys.Keys)
                    channel.NewDataAvailable -= OnNewDataAvailable;
            }
            if (writer == null)
                return;

            try
            {
                await writer.CloseAsync();
            }
            catch (Exception) when (_writeErrorRaised)
            {
                // Already reported through DataFileWriteError.
            }

            // The writer leaves no file when no sample arrived.
            if (File.Exists(writer.FilePath) && !_services.AcquisitionDataService.CancelAutoExport)
                AutoExport();
        }

        internal static List<IHalInputChannel> GetChannelsToLog(IEnumerable<IHalDevice> devices)
        {
            var channels = new List<IHalInputChannel>();
            foreach (IHalDevice device in devices)
            {
                foreach (HalChannelGroup group in device.ChannelGroups.Values)
                {
                    // The composite groups hold the channels of the other groups.
                    if (group == null || group.GroupType == ChannelGroupType.CompositeIn || group.GroupType == ChannelGroupType.CompositeOut)
                        continue;

                    var portGroup = group as IPortBasedChannelGroup;
                    if (portGroup != null)
                    {
                        // Digital data arrives per port; a port is logged when one of its bits is
                        // an active input.
                        channels.AddRange(portGroup.Ports.Where(port =>
                            port.Any(bit => bit.IsActive && bit.Direction == IODirection.Input)));
                    }
                    else
                    {
                        channels.AddRange(group.OfType<IHalInputChannel>().Where(channel => channel.IsActive));
                    }
                }
            }
            return channels.Distinct().ToList();
        }

        /// <summary>
        /// In CreateNewFile mode an existing file is kept: "name.tdms" becomes "name_1.tdms",
        /// "name_2.tdms" and so on, whichever is free first.
        /// </summary>
        private static string GetNewFilePath(string path)
        {
            string newPath = path;
            for (int i = 1; File.Exists(newPath); i++)
                newPath = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + "_" + i + Path.GetExtension(path));
            return newPath;
        }

        /// <summary>
        /// Runs on the scan threads.
        /// </summary>
        private void OnNewDataAvailable(object sender, NewDataAvailableEventArgs e)
        {
            lock (_writerLock)
            {
                if (_writer == null || _writeErrorRaised || e.NewData.Count == 0)
                    return;

                var channel = (IHalInputChannel)sender;
                int key = _channelKeys[channel];
                try
                {
                    if (_addedChannelKeys.Add(key))
                        _writer.AddChannel(key, channel, e.ChannelGroup, e.Device, e.IsIrregularTiming);

                    // The lists belong to the scan, which reuses them; the writer keeps its own copy.
                    if (e.IsIrregularTiming)
                        _writer.AddData(key, e.NewData.ToArray(), e.TimeStamps.ToArray());
                    else
                        _writer.AddData(key, e.NewData.ToArray());
                }
                catch (Exception ex)
                {
                    _writeErrorRaised = true;
                    DataFileWriteError(this, new DataFileWriteErrorEventArgs(ex));
                }
            }
        }

        private void AutoExport()
        {
            var preferences = _services.Preferences;
            switch (preferences.AutoExport.Value)
            {
                case AutoExportMode.NeverExport:
                    return;
                case AutoExportMode.AlwaysAsk:
                    if (MessageBoxResult.Yes != DAQamiMessageBox.Show(LocalizedMenuItems.ExportData + "?", "DAQami",
                            MessageBoxButton.YesNo, MessageBoxImage.Question))
                        return;
                    break;
            }

            var options = new ExportOptions(preferences.AutoExportPrecision.Value,
                                            preferences.AutoExportUseRelativeTime.Value,
                                            preferences.AutoExportValueSeparator.Value,
                                            preferences.AutoExportDecimalSeparator.Value,
                                            preferences.AutoExportDoubleQuotesAroundValues.Value);
            var exporter = new CSVDataExporter(preferences.ExportLocation.Value, options);
            try
            {
                if (exporter.PrepExport())
                    exporter.ExportData(new Progress<BusyOperationProgress>(), CancellationToken.None);
            }
            catch (NoDataAvailableException)
            {
                // No device is configured any more, so there is nothing to export.
            }
        }

        #endregion
    }
}
