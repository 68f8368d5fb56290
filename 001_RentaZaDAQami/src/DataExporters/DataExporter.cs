/*
 * Exports the acquired channel data of every configured device to files, one file per device and
 * per subsystem (analog, digital, counter), and builds short text previews of the same data.
 * PrepExport must run first and return true: it picks the target directory and the file paths, and
 * it asks before overwriting existing files. ExportData then writes every planned file through
 * ExportSubsystemData. Derived classes supply the file format through ConvertData, Extension and
 * FileFilters. GetPreview calls the same ConvertData with a row limit, writing into memory instead
 * of a file. A cancelled export deletes the files it had started.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceModels;
using NationalInstruments;
using NationalInstruments.Tdms;
using Util = RentaZa.DAQami.Helpers.Util;

namespace RentaZa.DAQami.DataExporters
{
    public abstract class DataExporter
    {
        /// <summary>
        /// Read once, when the type is first used, from the current culture: the short date
        /// pattern, a space, then the long time pattern. It is used for the first-sample time in
        /// file names.
        /// </summary>
        protected static readonly string _absoluteTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
                                                               + " " +
                                                               CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

        /// <summary>
        /// Planned output files, filled by PrepExport and cleared to null after ExportData or a
        /// declined overwrite.
        /// </summary>
        private List<ExportFileInfo> _exportFileInfoList;
        /// <summary>
        /// True only between a successful PrepExport and the end of the next ExportData call, which
        /// always resets it.
        /// </summary>
        private bool _exportPrepped;
        private readonly ExportOptions _options;
        private readonly string _exportDir;
        /// <summary>
        /// Built once in the constructor from Options.DecimalFormat and shared with derived classes
        /// through FormatProvider.
        /// </summary>
        private IFormatProvider _formatProvider;

        #region Export Progress Class

        /// <summary>
        /// Turns running sample counts into percentage reports for the busy indicator across all
        /// files of one export.
        /// </summary>
        protected class ExportProgress
        {
            private readonly IProgress<BusyOperationProgress> _progress;
            private string _message;
            private readonly double _totalExportCount;
            private double _exportCount;

            public ExportProgress(string message, IProgress<BusyOperationProgress> progress, double totalExportCount)
            {
                _progress = progress;
                _message = message;
                _totalExportCount = totalExportCount;
            }

            /// <summary>
            /// Adds to the running total and reports it as a percentage of the whole. Example:
            /// total 2000, Add(500) twice reports 25 then 50. A total of zero gives a non-finite
            /// double rather than an exception. GetSubsystemPreview passes null instead of an
            /// instance, so ConvertData overrides receive null there.
            /// </summary>
            public void Add(long progressCount)
            {
                _exportCount += progressCount;
                _progress.Report(new BusyOperationProgress(_message, (_exportCount / _totalExportCount) * 100));
            }
        }

        #endregion Export Progress Class

        #region Export File Info Class

        private class ExportFileInfo
        {
            public ExportFileInfo(string exportPath, DeviceModel device, IEnumerable<IInputChannelModel> channels)
            {
                ExportPath = exportPath;
                Device = device;
                Channels = channels;
            }

            public string ExportPath { get; private set; }
            public DeviceModel Device { get; private set; }
            public IEnumerable<IInputChannelModel> Channels { get; private set; }
        }

        #endregion Export File Info Class

        public DataExporter(string exportDir, ExportOptions options)
        {
            _exportDir = exportDir;
            _options = options;
            _formatProvider = CreateFormatProvider(Options.DecimalFormat);
        }

        protected ExportOptions Options
        {
            get { return _options; }
        }

        public abstract string Extension { get; }

        public abstract FileFilter[] FileFilters { get; }

        /// <summary>
        /// Plans the export and returns whether ExportData may proceed. It throws
        /// NoDataAvailableException when no device is configured. Each device yields up to three
        /// files, one for each subsystem that has channels with data.
        /// </summary>
        public bool PrepExport()
        {
            var devices = App.Services.DeviceManager.ConfiguredDevices.ToArray();
            if (devices.Length < 1)
                throw new NoDataAvailableException();

            var exportDir = GetFullExportDir(_exportDir);
            var multipleDevices = devices.Length > 1;

            _exportFileInfoList = new List<ExportFileInfo>();

            foreach (var device in devices)
            {
                var deviceNamePrefix = string.Empty;
                // The device name and board number are added only when several devices are
                // configured, so their file names stay distinct in the shared directory.
                if (multipleDevices)
                    deviceNamePrefix = device.Name + " (" + LocalizedLabels.Device + " " + device.BoardNum + ") - ";

                var analogChannels = GetAnalogChannelsWithData(device);
                var digitalChannels = GetDigitalChannelsWithData(device);
                var counterChannels = GetCounterChannelsWithData(device);

                //create relevant channel filess
                if (analogChannels.Any())
                {
                    // Each file is named after the time of its first channel's first exported
                    // sample, so the name follows the LimitRange setting.
                    var exportPath = GetExportPath(exportDir, deviceNamePrefix, analogChannels.First(), LocalizedDataExport.Analog);
                    _exportFileInfoList.Add(new ExportFileInfo(exportPath, device, analogChannels));
                }
                if (digitalChannels.Any())
                {
                    var exportPath = GetExportPath(exportDir, deviceNamePrefix, digitalChannels.First(), LocalizedDataExport.Digital);
                    _exportFileInfoList.Add(new ExportFileInfo(exportPath, device, digitalChannels));
                }
                if (counterChannels.Any())
                {
                    var exportPath = GetExportPath(exportDir, deviceNamePrefix, counterChannels.First(), LocalizedDataExport.Counter);
                    _exportFileInfoList.Add(new ExportFileInfo(exportPath, device, counterChannels));
                }
            }

            //check if the export directory and/ or files are not empty
            var nonEmptyFiles = _exportFileInfoList.Where(fileInfo => File.Exists(fileInfo.ExportPath));
            // The Where query is lazy, so File.Exists is checked again both here and when the
            // names are joined.
            if (nonEmptyFiles.Any())
            {
                var fileNames = string.Join("\n", nonEmptyFiles.Select(fileInfo => fileInfo.ExportPath));
                if (MessageBoxResult.Yes != DAQamiMessageBox.Show(string.Format(LocalizedDataExport.DirectoryNotEmpty, fileNames),
                    "DAQami", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    // Declining clears the plan, so a later ExportData throws until PrepExport
                    // succeeds again.
                    _exportPrepped = false;
                    _exportFileInfoList = null;
                    return false; //User chose not to overwrite, cancel
                }
            }

            _exportPrepped = true;
            return true;
        }

        protected IFormatProvider FormatProvider
        {
            get { return _formatProvider; }
        }

        /// <summary>
        /// Clones the culture's number format, so setting the separator does not alter the shared
        /// culture object. Any value other than Dot or Comma keeps the culture's own separator.
        /// </summary>
        private static IFormatProvider CreateFormatProvider(DecimalFormat decimalSeparator)
        {
            var formatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            switch (decimalSeparator)
            {
                case DecimalFormat.Dot:
                    formatInfo.NumberDecimalSeparator = ".";
                    break;
                case DecimalFormat.Comma:
                    formatInfo.NumberDecimalSeparator = ",";
                    break;
                default:
                    break;
            }
            return formatInfo;
        }

        /// <summary>
        /// Builds a path such as exportDir\[prefix]Analog - &lt;time&gt;Extension. Characters that
        /// are invalid in paths, such as ':' in the time, become '-'.
        /// </summary>
        private string GetExportPath(string exportDir, string deviceNamePrefix, IInputChannelModel firstChannel, string subsystemName)
        {
            var firstPointTime = GetFirstPointTimeString(firstChannel);
            var fileName = RemoveInvalidPathChars(firstPointTime, '-');

            var exportPath = Path.Combine(exportDir,
                                          deviceNamePrefix + subsystemName + " - " + fileName + Extension);
            return exportPath;
        }

        /// <summary>
        /// Returns only the count part of GetExportRange. Callers pass the first channel as
        /// representative of the whole file.
        /// </summary>
        protected long GetExportDataCount(IInputChannelModel firstChannel)
        {
            long startIndex, count;
            GetExportRange(firstChannel, out startIndex, out count);
            return count;
        }

        /// <summary>
        /// Gives the first sample index and the number of samples to export. The start is never
        /// below data.StartIndexOffset. Without LimitRange, every sample from that offset to the
        /// end is exported.
        /// </summary>
        protected void GetExportRange(IInputChannelModel firstChannel, out long startingSampleIndex, out long count)
        {
            var data = firstChannel.Data;
            if (Options.LimitRange)
            {
                var relativeStartIndex = data.IndexFromRelativeTime(Options.RelativeStartTime, false);
                var relativeEndIndex = data.IndexFromRelativeTime(Options.RelativeEndTime, true);

                startingSampleIndex = Math.Max(data.StartIndexOffset, relativeStartIndex);
                // Both indices count from the acquisition start, so when LimitRange is on the
                // sample count runs from the start index to the end index, capped by the samples
                // left after the start. Example: Count 1000, start 100, end index 149 gives 50.
                count = MathUtils.Min(data.Count - startingSampleIndex, relativeEndIndex - startingSampleIndex + 1);
            }
            else
            {
                startingSampleIndex = data.StartIndexOffset;
                count = data.Count - startingSampleIndex;
            }
        }

        /// <summary>
        /// Formats the first exported sample's absolute time with _absoluteTimeFormat. The accuracy
        /// passed to the formatter is derived from the channel's scan rate.
        /// </summary>
        protected string GetFirstPointTimeString(IInputChannelModel firstChannel)
        {
            var firstPointTime = GetFirstPointTime(firstChannel);
            var channelData = firstChannel.Data;
            var sampleClock = channelData.ScanRate;

            var firstPointTimeString = TimeFormatter.ToString(firstPointTime, _absoluteTimeFormat,
                                                              GetRequiredAccuracy(1.0 / sampleClock), _formatProvider);
            return firstPointTimeString;
        }

        /// <summary>
        /// Repeats the start-index rule of GetExportRange, so the time in the file name matches the
        /// first exported row.
        /// </summary>
        private PrecisionDateTime GetFirstPointTime(IInputChannelModel channelModel)
        {
            var data = channelModel.Data;
            long startIndex;
            if (Options.LimitRange)
            {
                var relativeStartIndex = data.IndexFromRelativeTime(Options.RelativeStartTime, false);
                startIndex = Math.Max(data.StartIndexOffset, relativeStartIndex);
            }
            else
                startIndex = data.StartIndexOffset;

            return data.AbsoluteTimeFromIndex(startIndex);
        }

        /// <summary>
        /// Receives the sample period and returns the ceiling of log10 of its inverse, the rate.
        /// Example: 1000 Hz gives 3 and 1500 Hz gives 4. A rate of 0.5 gives a negative log and
        /// returns 0. A rate of zero makes the period infinite and the log negative infinity, which
        /// also returns 0.
        /// </summary>
        private static int GetRequiredAccuracy(double value)
        {
            var log = Math.Log10(1.0 / value);
            if (log < 0)
                return 0;
            return (int)Math.Ceiling(log);
        }

        /// <summary>
        /// Writes every file planned by PrepExport and returns false if the user cancelled. Any
        /// exception other than OperationCanceledException propagates after the state is reset, and
        /// no files are deleted in that case.
        /// </summary>
        public bool ExportData(IProgress<BusyOperationProgress> progress, CancellationToken cancelToken)
        {
            if (!_exportPrepped)
                throw new InvalidOperationException(
                    "This method can only be called after PrepExportPath is called and returns true.");

            var canceled = false;
            var exportedFileNames = new List<string>();
            //if WE encounter a canceled exception, we will delete the csv
            try
            {
                // The progress total adds the range of each file's first channel, the same measure
                // used for that file's data.
                var exportTotal = _exportFileInfoList.Sum(info =>
                {
                    long startingSampleIndex, count;
                    GetExportRange(info.Channels.First(), out startingSampleIndex, out count);
                    return count;
                });

                var exportProgress = new ExportProgress(LocalizedBusyReasons.ExportingData, progress, exportTotal);

                foreach (var fileInfo in _exportFileInfoList)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // The path is recorded before writing starts, so a file cancelled part-way
                    // through is deleted as well.
                    exportedFileNames.Add(fileInfo.ExportPath);
                    ExportSubsystemData(fileInfo, exportProgress, cancelToken);
                }
            }
            catch (OperationCanceledException)
            {
                canceled = true;

                foreach (var fileName in exportedFileNames)
                {
                    try
                    {
                        // Delete failures are ignored so that the remaining files are still
                        // attempted and the cancel message is still shown.
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }

                DAQamiMessageBox.Show(LocalizedDataExport.ExportCanceled, "DAQami",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                // Runs on success, on cancel and on error, so each export needs a fresh
                // PrepExport.
                _exportPrepped = false;
                _exportFileInfoList = null;
            }
            return !canceled;
        }

        /// <summary>
        /// When a history data file is open, the target is a subfolder named after that file.
        /// Otherwise it is a folder named after the acquisition start time.
        /// </summary>
        private string GetFullExportDir(string exportDirRaw)
        {
            //file export mode
            var dataFilePath = App.Services.HistoryDataService.DataFilePath;
            string fullExportDir;
            if (!string.IsNullOrEmpty(dataFilePath))
            {
                var dataFileName = Path.GetFileNameWithoutExtension(dataFilePath);
                fullExportDir = Path.Combine(exportDirRaw, dataFileName);
            }
            else //acquisition export
            {
                var acqStartUserTime = Util.GetAcquisitionStartTime();
                var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                //illegal characters
                const string dateFormat = "yyyy-MM-dd ";
                // The culture's short time pattern is cleaned before it is used as a format. For
                // example, "HH:mm" becomes "HH-mm", so the folder name shows hours and minutes
                // joined by '-' instead of ':'.
                var format = dateFormat + RemoveInvalidPathChars(timeFormat, '-');
                fullExportDir = Path.Combine(exportDirRaw, acqStartUserTime.ToString(format));
            }
            return fullExportDir;
        }

        /// <summary>
        /// Replaces the characters of both invalid-character sets with replacementChar. The result
        /// has the same length as the input.
        /// </summary>
        private string RemoveInvalidPathChars(string value, char replacementChar)
        {
            foreach (var invalidChar in Path.GetInvalidPathChars())
            {
                value = value.Replace(invalidChar, replacementChar);
            }
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(invalidChar, replacementChar);
            }
            return value;
        }

        /// <summary>
        /// Creates any missing directory, then creates or truncates the file, since overwriting was
        /// already confirmed in PrepExport. Disposing the writer closes the underlying stream.
        /// </summary>
        private void ExportSubsystemData(ExportFileInfo info, ExportProgress progress, CancellationToken cancelToken)
        {
            var path = info.ExportPath;
            var device = info.Device;
            var channels = info.Channels;

            var directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // ReSharper disable once AssignNullToNotNullAttribute
            var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);

            using (var writer = new FormattingStreamWriter(fileStream, Encoding.UTF8))
            {
                // int.MaxValue as the limit means the whole range is written. GetPreview passes a
                // small count instead.
                ConvertData(device, channels, int.MaxValue, writer, progress, cancelToken);
            }
        }

        /// <summary>
        /// Format-specific conversion implemented by derived classes. It gets the row limit, the
        /// progress object (null for previews) and the cancel token.
        /// </summary>
        protected abstract void ConvertData(DeviceModel device,
                                            IEnumerable<IInputChannelModel> channels,
                                            int dataCountLimit,
                                            FormattingStreamWriter writer,
                                            ExportProgress progress,
                                            CancellationToken cancelToken);

        /// <summary>
        /// Returns one header and text body per device and subsystem with data, in analog, digital,
        /// counter order. It throws NoDataAvailableException when no device is configured. The
        /// header prefix format differs from the prefix used in file names.
        /// </summary>
        public IList<PreviewInfo> GetPreview(int previewDataCount)
        {
            // The device list is read on the UI thread at Send priority, as the channel lookups
            // are.
            var devices = Util.InvokeOnUIThread(
                              () => App.Services.DeviceManager.ConfiguredDevices.ToArray(),
                              System.Windows.Threading.DispatcherPriority.Send);

            if (devices.Length < 1)
                throw new NoDataAvailableException();

            //one data set for each subsystem
            var previewInfoList = new List<PreviewInfo>();
            var multipleDevices = devices.Length > 1;
            foreach (var device in devices)
            {
                var prefix = string.Empty;
                if (multipleDevices)
                    prefix = device.Name + "(" + device.BoardNum + ") ";

                var analogChannels = GetAnalogChannelsWithData(device);
                if (analogChannels.Any())
                {
                    var header = prefix + LocalizedDataExport.Analog;
                    var body = GetSubsystemPreview(device, analogChannels, previewDataCount);
                    previewInfoList.Add(new PreviewInfo(header, body));
                }

                var digitalChannels = GetDigitalChannelsWithData(device);
                if (digitalChannels.Any())
                {
                    var header = prefix + LocalizedDataExport.Digital;
                    var body = GetSubsystemPreview(device, digitalChannels, previewDataCount);
                    previewInfoList.Add(new PreviewInfo(header, body));
                }

                var counterChannels = GetCounterChannelsWithData(device);
                if (counterChannels.Any())
                {
                    var header = prefix + LocalizedDataExport.Counter;
                    var body = GetSubsystemPreview(device, counterChannels, previewDataCount);
                    previewInfoList.Add(new PreviewInfo(header, body));
                }
            }

            return previewInfoList;
        }

        private string GetSubsystemPreview(DeviceModel device,
                                           IEnumerable<IInputChannelModel> channels,
                                           int previewDataCount)
        {
            string result;
            using (var stream = new MemoryStream())
            {
                using (var writer = new FormattingStreamWriter(stream, Encoding.UTF8))
                {
                    // A token from a new source that is never cancelled, because previews cannot
                    // be cancelled.
                    var token = new CancellationTokenSource().Token;
                    ConvertData(device, channels, previewDataCount, writer, null, token);
                    // Flushing moves the writer's buffered text into the stream before it is
                    // rewound and read back.
                    writer.Flush();

                    stream.Position = 0;

                    // StreamReader detects the UTF-8 byte order mark written by the writer and
                    // leaves it out of the returned text.
                    using (var sr = new StreamReader(stream))
                    {
                        result = sr.ReadToEnd();

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the analog channels whose data is not empty. The query is lazy over an array
        /// snapshot taken on the UI thread, so each enumeration checks the data again.
        /// </summary>
        private IEnumerable<AiChannelModel> GetAnalogChannelsWithData(DeviceModel device)
        {
            var activeChannels = Util.InvokeOnUIThread(
                () => device.ActiveChannels.ToArray(),
                System.Windows.Threading.DispatcherPriority.Send);
            return activeChannels
                   .Where(channel => channel is AiChannelModel && ((AiChannelModel) channel).Data.Any())
                   .Cast<AiChannelModel>();
        }

        /// <summary>
        /// Expands every active digital port that has data into its bit channels that are active
        /// and have data. The result is collected into a list at once.
        /// </summary>
        private IEnumerable<DigitalChannelModel> GetDigitalChannelsWithData(DeviceModel device)
        {
            var channelList = new List<DigitalChannelModel>();
            //we are doing this on the UI thread because of concurrency issues
            var activeChannels = Util.InvokeOnUIThread(
                () => device.ActiveChannels.ToArray(),
               System.Windows.Threading.DispatcherPriority.Send);

            var digitalPortChannels = activeChannels
                                      .Where(channel =>
                                             channel is DigitalPortModel && ((DigitalPortModel)channel).Data.Any());
            foreach (var channel in digitalPortChannels)
            {
                var portModel = (DigitalPortModel)channel;
                foreach (var digitalChannel in portModel.Channels)
                {
                    if (digitalChannel.IsActive && digitalChannel.Data.Any())
                        channelList.Add(digitalChannel);
                }
            }
            return channelList;
        }

        /// <summary>
        /// Like the analog lookup, but counter channels qualify through Data.Count greater than
        /// zero.
        /// </summary>
        private IEnumerable<CiChannelModel> GetCounterChannelsWithData(DeviceModel device)
        {
            //we are doing this on the UI thread because of concurrency issues
            var activeChannels = Util.InvokeOnUIThread(
                () => device.ActiveChannels.ToArray(),
               System.Windows.Threading.DispatcherPriority.Send);

            return activeChannels
                   .Where(channel => channel is CiChannelModel && ((CiChannelModel)channel).Data.Count > 0)
                   .Cast<CiChannelModel>();
        }

        /// <summary>
        /// Joins the filters as label and extension pairs separated by '|', the format used by the
        /// file dialog Filter property. Example: two filters give "A|*.a|B|*.b". No filters give an
        /// empty string.
        /// </summary>
        public string FileFilterString
        {
            get
            {
                var fileFilterBuilder = new StringBuilder();
                foreach (var fileFilter in FileFilters)
                {
                    fileFilterBuilder.Append(fileFilter.Label);
                    fileFilterBuilder.Append("|");
                    fileFilterBuilder.Append(fileFilter.Extension);
                    fileFilterBuilder.Append("|");
                }

                //remove last "|"
                if (fileFilterBuilder.Length > 0)
                    fileFilterBuilder.Length = fileFilterBuilder.Length - 1;

                return fileFilterBuilder.ToString();
            }
        }
    }
}
