using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Tdms;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Service;
using RentaZaDAQami.Tests.App;
using Xunit;

namespace RentaZaDAQami.Tests.Jobs
{
    /// <summary>
    /// The display and data-file jobs, at the deepest layer Mono reaches (their view models need WPF):
    /// opening a large data file over the range the range dialog chose, and the data-logging options'
    /// create-new / overwrite choice as the data file writer carries it out. Boards 50-59.
    /// </summary>
    public class DisplayDataJobTests : DataFileTestBase
    {
        /// <summary>
        /// Logs one analog input of a stand-in board at 100 S/s as DataLoggerService does, the
        /// channel being the one its PrepLogFile picks: samples first + i for i in 0..count-1.
        /// </summary>
        private static void Log(TdmsStreamWriter writer, int boardNum, int count, double first)
        {
            var hal = new HalBase(new HalPlugin[] { new ULPlugin() });
            IHalDeviceInfo info = hal.DeviceManager.GetAvailableDevices(InterfaceType.Any).First();
            IHalDevice device = hal.DeviceManager.ConfigureDevice(boardNum, info);
            HalChannelGroup aiGroup = device.ChannelGroups[ChannelGroupType.AnalogIn];
            aiGroup.First().IsActive = true;
            var channel = DataLoggerService.GetChannelsToLog(hal.DeviceManager.GetConfiguredDevices()).Single();
            aiGroup.RequestedInputScanRate = 100;
            aiGroup.ActualInputScanRate = 100;
            aiGroup.InputStartTime = new DateTime(2024, 3, 5, 14, 7, 9);

            bool added = false;
            channel.NewDataAvailable += (sender, e) =>
            {
                if (!added)
                    writer.AddChannel(0, channel, e.ChannelGroup, e.Device, e.IsIrregularTiming);
                added = true;
                writer.AddData(0, e.NewData.ToArray());
            };
            channel.AddData(0, Enumerable.Range(0, count).Select(i => first + i).ToList(), aiGroup);
            writer.CloseAsync().Wait();
            hal.DeviceManager.UnconfigureDevice(device);
        }

        [Fact]
        public void DataFileOpensOverTheRangeTheLargeFileDialogChose()
        {
            // HistoryDataService.OpenDataFile: the range dialog's start and end (seconds from the
            // acquisition start) go to the reader before BeginRead.
            string path = Path.Combine(_dir, "large.tdms");
            Log(new TdmsStreamWriter(path, ProjectXml, false, false), 50, 1000, 0);

            var reader = new TdmsStreamReader(path);
            reader.RelativeReadStartTime = 2.005;
            reader.RelativeReadEndTime = 3.5;
            var packets = Read(reader);

            Assert.True(reader.ReadComplete);
            Assert.Null(reader.ReadError);
            // The first sample at or after 2.005 s is 201; the last at or before 3.5 s is 350.
            Assert.Equal(201, packets[0].StartIndex);
            Assert.Equal(Enumerable.Range(201, 150).Select(i => (double)i), packets.SelectMany(e => e.Data));
        }

        [Fact]
        public void RangeIsMeasuredFromTheAcquisitionStartInEveryGroup()
        {
            // Two groups at 10 S/s, the second started 1 s after the first: sample i of group k
            // holds k * 100 + i and lies k + i / 10 s after the acquisition start.
            string path = Path.Combine(_dir, "groups.tdms");
            var start = new DateTime(2024, 3, 5, 14, 7, 9);
            using (var file = new TdmsFile(path, new TdmsFileOptions { Access = TdmsFileAccess.ReadWrite }))
            {
                file.AddProperty("FormatVersion", TdmsPropertyDataType.I32, TdmsStreamWriter.FORMAT_VERSION);
                file.AddProperty("UISettings", TdmsPropertyDataType.TdmsString, ProjectXml);
                for (int key = 0; key < 2; key++)
                {
                    var group = new TdmsChannelGroup(key == 0 ? "Analog" : "Digital");
                    file.AddChannelGroup(group);
                    group.AddProperty("StartTime", TdmsPropertyDataType.TimeStamp, start.AddSeconds(key));
                    group.AddProperty("ScanRate", TdmsPropertyDataType.Double, 10.0);
                    group.AddProperty("IsIrregularTiming", TdmsPropertyDataType.Boolean, false);
                    var channel = new TdmsChannel("Channel" + key, TdmsDataType.DoubleFloat);
                    group.AddChannel(channel);
                    channel.AddProperty("ChannelKey", TdmsPropertyDataType.I32, key);
                    channel.AppendData(Enumerable.Range(0, 50).Select(i => key * 100.0 + i).ToArray());
                }
            }

            // A range between two samples of the later group gives the sample on either side.
            var reader = new TdmsStreamReader(path);
            reader.RelativeReadStartTime = 1.12;
            reader.RelativeReadEndTime = 1.18;
            Assert.Equal(new[] { 101.0, 102.0 }, Read(reader).Where(e => e.ChannelNumber == 1).SelectMany(e => e.Data));
        }

        [Fact]
        public void LoggingOverwritesTheTargetFileOnlyInOverwriteMode()
        {
            // DataLoggerService.PrepLogFile passes overwrite = (LoggerMode == OverwriteTargetFile);
            // in create-new mode it first picks a free name, so the writer never meets a file.
            string path = Path.Combine(_dir, "log.tdms");
            Log(new TdmsStreamWriter(path, ProjectXml, false, false), 51, 10, 0);

            Assert.Throws<IOException>(() => new TdmsStreamWriter(path, ProjectXml, false, false));
            Assert.Equal(Enumerable.Range(0, 10).Select(i => (double)i), Read(new TdmsStreamReader(path)).SelectMany(e => e.Data));

            Log(new TdmsStreamWriter(path, ProjectXml, true, false), 52, 5, 100);
            Assert.Equal(Enumerable.Range(100, 5).Select(i => (double)i), Read(new TdmsStreamReader(path)).SelectMany(e => e.Data));
        }
    }
}
