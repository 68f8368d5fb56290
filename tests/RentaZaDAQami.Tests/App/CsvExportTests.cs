/*
 * Checks the CSV table that CSVDataExporter.WriteTable builds from ExportOptions, with no file and
 * no WPF involved. The WriteTable helper gives the exporter a one-row header block, one column per
 * channel, a row reader over the channel arrays and a time text per sample. It then splits what
 * was written into lines. The options set the significant digits, the time heading, the separator,
 * the decimal mark and quoting. A 25000-row table checks the progress passes and cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.LocalizedResources;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// The CSV table as the export options shape it (the part of the export that needs no WPF).
    /// </summary>
    public class CsvExportTests
    {
        private static string[] WriteTable(ExportOptions options, long rowCount, IList<double>[] channelData,
                                           List<int> passes = null, CancellationToken token = default(CancellationToken))
        {
            var exporter = new CSVDataExporter(Path.GetTempPath(), options);
            var writer = new StringWriter();
            // The row reader slices every channel from first for count samples, so a channel
            // shorter than the table yields a short or empty slice. The progress callback records
            // each pass's row count only when passes is given.
            exporter.WriteTable(writer,
                                new List<string[]> { new[] { LocalizedDataExport.Device, "SIM-COMBO" } },
                                channelData.Select((data, i) => "AI" + i).ToList(),
                                rowCount,
                                (first, count) => channelData.Select(data => (IList<double>)data.Skip((int)first).Take(count).ToList()).ToArray(),
                                sample => "t" + sample,
                                count => { if (passes != null) passes.Add(count); },
                                token);
            // Splitting on the writer's NewLine leaves one empty element after the final line
            // break.
            return writer.ToString().Split(new[] { writer.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void RowsAndColumnsFollowSeparatorDecimalPrecisionAndQuotes()
        {
            // Three significant digits, Time heading, semicolons, decimal comma and quoted cells:
            // 1.23456 gives 1,23, 7.0 gives 7 and 2000.0 gives 2E+03.
            var options = new ExportOptions(3, true, SeparatorType.Semicolon, DecimalFormat.Comma, true);
            var lines = WriteTable(options, 3, new IList<double>[] { new[] { 1.23456, -0.5, 2000.0 }, new[] { 7.0, 8.25 } });

            Assert.Equal("\"" + LocalizedDataExport.Device + "\";\"SIM-COMBO\"", lines[0]);
            Assert.Equal("", lines[1]);
            Assert.Equal("\"" + LocalizedDataExport.Sample + "\";\"" + LocalizedDataExport.Time + "\";\"AI0\";\"AI1\"", lines[2]);
            Assert.Equal("\"0\";\"t0\";\"1,23\";\"7\"", lines[3]);
            Assert.Equal("\"1\";\"t1\";\"-0,5\";\"8,25\"", lines[4]);
            // A channel with fewer samples than the first leaves its cell empty.
            Assert.Equal("\"2\";\"t2\";\"2E+03\";\"\"", lines[5]);
            Assert.Equal("", lines[6]);
            // The seven elements are the header block, a blank line, the column headings, three
            // rows and the empty tail left by the split.
            Assert.Equal(7, lines.Length);
        }

        [Fact]
        public void AbsoluteTimeTabsDotsAndNoQuotes()
        {
            var options = new ExportOptions(4, false, SeparatorType.Tab, DecimalFormat.Dot, false);
            var lines = WriteTable(options, 1, new IList<double>[] { new[] { 0.123456 } });

            Assert.Equal(LocalizedDataExport.Sample + "\t" + LocalizedDataExport.DateTime + "\tAI0", lines[2]);
            // With four significant digits, 0.123456 rounds to 0.1235.
            Assert.Equal("0\tt0\t0.1235", lines[3]);
        }

        [Fact]
        public void LongTablesAreWrittenInPassesThatReportProgressAndStopOnCancel()
        {
            var options = new ExportOptions(3, true, SeparatorType.Comma, DecimalFormat.Dot, false);
            var data = Enumerable.Range(0, 25000).Select(i => (double)i).ToArray();
            var passes = new List<int>();

            var lines = WriteTable(options, data.Length, new IList<double>[] { data }, passes);

            // Passes hold at most 10000 rows: 10000 + 10000 + 5000 = 25000.
            Assert.Equal(new[] { 10000, 10000, 5000 }, passes);
            // Row 24999 comes after the three lines before the table, and with three digits 24999
            // rounds to 2.5E+04.
            Assert.Equal("24999,t24999,2.5E+04", lines[3 + 24999]);

            var canceled = new CancellationTokenSource();
            canceled.Cancel();
            // A token that is already cancelled makes WriteTable throw instead of returning a
            // partial table.
            Assert.Throws<OperationCanceledException>(() => WriteTable(options, data.Length, new IList<double>[] { data }, null, canceled.Token));
        }
    }
}
