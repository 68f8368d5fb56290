using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceModels;

// The tests reach the WPF-free parts of the data side (CSV table, destination tokens) through
// internal members; the rest needs a running WPF application.
[assembly: InternalsVisibleTo("RentaZaDAQami.Tests")]

namespace RentaZa.DAQami.DataExporters
{
    /// <summary>
    /// Writes the data of one device subsystem as comma separated values. The file starts with one
    /// "label, value" line each for the device, serial number, channel count, scan rate, start time
    /// and sample count, then an empty line, then the column titles (sample, time, one column per
    /// channel) and one row per sample.
    /// </summary>
    public class CSVDataExporter : DataExporter
    {
        /// <summary>
        /// Samples read from the channels and written per pass; progress and cancellation are
        /// checked once per pass.
        /// </summary>
        private const int ROWS_PER_PASS = 10000;

        private static readonly FileFilter[] _fileFilters =
        {
            new FileFilter("CSV (*.csv)", "*.csv")
        };

        public CSVDataExporter(string exportDir, ExportOptions options)
            : base(exportDir, options)
        {
        }

        public override string Extension
        {
            get { return ".csv"; }
        }

        public override FileFilter[] FileFilters
        {
            get { return _fileFilters; }
        }

        protected override void ConvertData(DeviceModel device,
                                            IEnumerable<IInputChannelModel> channels,
                                            int dataCountLimit,
                                            FormattingStreamWriter writer,
                                            ExportProgress progress,
                                            CancellationToken cancelToken)
        {
            var channelList = channels.ToList();
            var firstChannel = channelList.First();
            var firstData = firstChannel.Data;

            // Every channel is read over its own range; the rows follow the first channel.
            var startIndices = new long[channelList.Count];
            var counts = new long[channelList.Count];
            for (int i = 0; i < channelList.Count; i++)
                GetExportRange(channelList[i], out startIndices[i], out counts[i]);

            long rowCount = Math.Min(counts[0], dataCountLimit);
            int timeAccuracy = GetTimeAccuracy(firstData.ScanRate);
            string relativeTimeFormat = "F" + timeAccuracy;

            var headerLines = new List<string[]>
            {
                new[] { LocalizedDataExport.Device, device.Name },
                new[] { LocalizedDataExport.SerialNumber, device.SerialNumber },
                new[] { LocalizedDataExport.ChannelCount, channelList.Count.ToString(FormatProvider) },
                new[] { LocalizedDataExport.ScanRate, firstData.ScanRate.ToString(FormatProvider) },
                new[] { LocalizedDataExport.StartTime, GetFirstPointTimeString(firstChannel) },
                new[] { LocalizedDataExport.SampleCount, rowCount.ToString(FormatProvider) }
            };

            WriteTable(writer,
                       headerLines,
                       channelList.Select(channel => channel.Name).ToList(),
                       rowCount,
                       (passStart, passCount) =>
                       {
                           var values = new IList<double>[channelList.Count];
                           for (int i = 0; i < channelList.Count; i++)
                           {
                               int available = (int)Math.Max(0, Math.Min(passCount, counts[i] - passStart));
                               values[i] = available > 0
                                   ? channelList[i].Data.GetRange(startIndices[i] + passStart, available)
                                   : new double[0];
                           }
                           return values;
                       },
                       sample => Options.UseRelativeTime
                           ? firstData.RelativeTimeFromIndex(startIndices[0] + sample).TotalSeconds.ToString(relativeTimeFormat, FormatProvider)
                           : TimeFormatter.ToString(firstData.AbsoluteTimeFromIndex(startIndices[0] + sample), _absoluteTimeFormat, timeAccuracy, FormatProvider),
                       passCount =>
                       {
                           if (progress != null)
                               progress.Add(passCount);
                       },
                       cancelToken);
        }

        /// <summary>
        /// Writes the "label, value" header lines, an empty line, the column titles and then
        /// rowCount rows of sample number, time and one value per channel. readValues(first, count)
        /// gives, per channel, the values of samples first..first+count-1 (a shorter list leaves
        /// the remaining cells empty); getTime gives the time text of a sample; passWritten is told
        /// the number of rows after every pass.
        /// </summary>
        internal void WriteTable(TextWriter writer,
                                 IList<string[]> headerLines,
                                 IList<string> channelNames,
                                 long rowCount,
                                 Func<long, int, IList<double>[]> readValues,
                                 Func<long, string> getTime,
                                 Action<int> passWritten,
                                 CancellationToken cancelToken)
        {
            string separator = GetSeparator(Options.Separator);
            string valueFormat = string.Format(LocalizedDataExport.DecimalFormat, Options.Precision);

            foreach (string[] headerLine in headerLines)
                WriteLine(writer, separator, headerLine);
            writer.WriteLine();

            var titles = new List<string>(channelNames.Count + 2);
            titles.Add(LocalizedDataExport.Sample);
            titles.Add(Options.UseRelativeTime ? LocalizedDataExport.Time : LocalizedDataExport.DateTime);
            titles.AddRange(channelNames);
            WriteLine(writer, separator, titles.ToArray());

            var fields = new string[channelNames.Count + 2];
            for (long passStart = 0; passStart < rowCount; passStart += ROWS_PER_PASS)
            {
                cancelToken.ThrowIfCancellationRequested();

                int passCount = (int)Math.Min(ROWS_PER_PASS, rowCount - passStart);
                IList<double>[] values = readValues(passStart, passCount);

                for (int row = 0; row < passCount; row++)
                {
                    long sample = passStart + row;
                    fields[0] = sample.ToString(FormatProvider);
                    fields[1] = getTime(sample);
                    for (int i = 0; i < channelNames.Count; i++)
                        fields[i + 2] = row < values[i].Count ? values[i][row].ToString(valueFormat, FormatProvider) : string.Empty;
                    WriteLine(writer, separator, fields);
                }

                passWritten(passCount);
            }
        }

        private void WriteLine(TextWriter writer, string separator, params string[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    writer.Write(separator);
                if (Options.DoubleQuotesAroundValues)
                    writer.Write("\"" + fields[i] + "\"");
                else
                    writer.Write(fields[i]);
            }
            writer.WriteLine();
        }

        private static string GetSeparator(SeparatorType separator)
        {
            switch (separator)
            {
                case SeparatorType.Tab:
                    return "\t";
                case SeparatorType.Semicolon:
                    return ";";
                case SeparatorType.Comma:
                    return ",";
                // WindowsSetting: the list separator of the current culture.
                default:
                    return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            }
        }

        /// <summary>
        /// Fractional second digits that resolve one sample period: 3 at 1000 Hz, 0 at 1 Hz or
        /// slower.
        /// </summary>
        private static int GetTimeAccuracy(double scanRate)
        {
            var log = Math.Log10(scanRate);
            if (double.IsNaN(log) || log <= 0)
                return 0;
            return (int)Math.Ceiling(log);
        }
    }
}
