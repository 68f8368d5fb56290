/*
 * Writes acquisitions to TDMS files with TdmsStreamWriter and opens them again with
 * TdmsStreamReader, checking that the file header, the subsystem groups, the samples and their
 * times survive the round trip. In the logging tests, one NewDataAvailable handler on every logged
 * channel adds the channel to the writer on its first data and then appends the data. Each channel
 * is keyed by its position in the channel list. The writer is closed before the file is read.
 * Other tests write files directly through TdmsFile to check that the reader refuses a newer
 * format version or a channel with no key, and that it reads project XML stored zipped or plain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using NationalInstruments.Tdms;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Service;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// Logging to a data file and opening it again (TdmsStreamWriter -> TdmsStreamReader).
    /// </summary>
    public class DataFileTests : DataFileTestBase
    {
        [Fact]
        public void LoggedAcquisitionOpensAgainWithTheSameSamplesAndTimes()
        {
            // A board of the driver stand-in, with two analog inputs active at 100 S/s.
            var hal = new HalBase(new HalPlugin[] { new ULPlugin() });
            // First() takes whichever board the device manager lists first. Board number 20
            // differs from the board numbers used in the other tests.
            IHalDeviceInfo info = hal.DeviceManager.GetAvailableDevices(InterfaceType.Any).First();
            IHalDevice device = hal.DeviceManager.ConfigureDevice(20, info);
            HalChannelGroup aiGroup = device.ChannelGroups[ChannelGroupType.AnalogIn];
            var channels = aiGroup.Take(2).Cast<IHalInputChannel>().ToList();
            foreach (var channel in channels)
                channel.IsActive = true;
            aiGroup.RequestedInputScanRate = 100;
            // What the scan sets once it runs.
            aiGroup.ActualInputScanRate = 100;
            var startTime = new DateTime(2024, 3, 5, 14, 7, 9, 250);
            aiGroup.InputStartTime = startTime;

            // Fed the way DataLoggerService feeds it: channel added with its first data, keyed by
            // its position in the logged channel list.
            string path = Path.Combine(_dir, "log.tdms");
            var writer = new TdmsStreamWriter(path, ProjectXml, false, false);
            var added = new HashSet<int>();
            EventHandler<NewDataAvailableEventArgs> onData = (sender, e) =>
            {
                int key = channels.IndexOf((IHalInputChannel)sender);
                // HashSet.Add is true only the first time a key is seen, so AddChannel runs once
                // per channel and always before that channel's first AddData.
                if (added.Add(key))
                    writer.AddChannel(key, (IHalInputChannel)sender, e.ChannelGroup, e.Device, e.IsIrregularTiming);
                // No time stamps go with the data here; the read-back times are checked against
                // StartTime and the 100 S/s rate instead.
                writer.AddData(key, e.NewData.ToArray());
            };
            foreach (var channel in channels)
                channel.NewDataAvailable += onData;

            // 250 samples per channel in blocks of 50, as the scan delivers them.
            const int count = 250;
            for (int start = 0; start < count; start += 50)
            {
                for (int c = 0; c < channels.Count; c++)
                {
                    // Channel c holds c*1000 + i*0.5, so channel 1 runs 1000, 1000.5, ... and no
                    // value of one channel can appear in the other.
                    var block = Enumerable.Range(start, 50).Select(i => c * 1000 + i * 0.5).ToList();
                    // AddData on the channel is what raises NewDataAvailable and so reaches
                    // onData; each block starts at sample index start.
                    channels[c].AddData(start, block, aiGroup);
                }
            }
            // The file must be finished before the reader opens it, so Wait blocks until
            // CloseAsync is done.
            writer.CloseAsync().Wait();

            var reader = new TdmsStreamReader(path);
            Assert.Equal(ProjectXml, reader.FileInfo.ProjectXml);
            TdmsSubsystemInfo subsystem = Assert.Single(reader.FileInfo.Subsystems);
            Assert.Equal("Analog", subsystem.Name);
            Assert.Equal(new[] { 0, 1 }, subsystem.ChannelKeys);
            Assert.Equal(count, subsystem.MaxDataCount);
            Assert.Equal(startTime, subsystem.StartTime);
            // The last of 250 samples has index 249, so EndTime is 249 / 100 = 2.49 s after
            // StartTime.
            Assert.Equal(startTime.AddSeconds((count - 1) / 100.0), subsystem.EndTime);

            var received = Read(reader);

            Assert.True(reader.ReadComplete);
            Assert.Null(reader.ReadError);
            for (int c = 0; c < channels.Count; c++)
            {
                // Packets of both channels arrive mixed; filtering by ChannelNumber and ordering
                // by StartIndex rebuilds each channel's sequence.
                var packets = received.Where(e => e.ChannelNumber == c).OrderBy(e => e.StartIndex).ToList();
                Assert.All(packets, e =>
                {
                    Assert.False(e.IsIrregularTiming);
                    Assert.Equal(100, e.ScanRate);
                    Assert.Equal(startTime, e.StartTime);
                });
                Assert.True(packets[0].IsFirstPacket);
                var samples = packets.SelectMany(e => e.Data).ToList();
                // The joined packets must equal exactly the 250 values written, in order, with
                // nothing lost or doubled at the 50-sample block boundaries.
                Assert.Equal(Enumerable.Range(0, count).Select(i => c * 1000 + i * 0.5), samples);
            }
        }

        [Fact]
        public void LoggedSoftwarePacedCompositeScanOpensAgainWithAllItsSamplesAndTimes()
        {
            // SIM-COMBO's composite pacer (software paced on that board) at 100 S/s, with one
            // analog, one digital and one counter channel: one scan group, three file groups.
            var hal = HalRun.NewHal();
            // Board 21 is the first board named SIM-COMBO in the software device list.
            var combo = HalRun.Configure(hal, 21, info => info.Name == "SIM-COMBO");
            var composite = (CompositeInChannelGroup)combo.ChannelGroups[ChannelGroupType.CompositeIn];
            composite.RequestedInputScanRate = 100;
            composite.AiChannelGroup.First().IsActive = true;
            composite.DigitalChannelGroup.First().IsActive = true;
            composite.CiChannelGroup.First().IsActive = true;
            // The list order fixes the keys: 0 is the analog channel, 1 the first digital port and
            // 2 the counter.
            var channels = new List<IHalInputChannel>
            {
                (IHalInputChannel)composite.AiChannelGroup.First(),
                (IHalInputChannel)composite.DigitalChannelGroup.Ports.First(),
                (IHalInputChannel)composite.CiChannelGroup.First(),
            };

            string path = Path.Combine(_dir, "composite.tdms");
            var writer = new TdmsStreamWriter(path, ProjectXml, false, false);
            var logged = channels.Select(channel => new List<double>()).ToList();
            var timeStamps = new List<double>();
            EventHandler<NewDataAvailableEventArgs> onData = (sender, e) =>
            {
                // One handler serves three channels fed by the running scan, so the lock keeps
                // AddChannel, AddData and the shared lists consistent between calls.
                lock (writer)
                {
                    int key = channels.IndexOf((IHalInputChannel)sender);
                    // An empty logged list marks the channel's first data, which is when the
                    // channel is added to the writer.
                    if (logged[key].Count == 0)
                        writer.AddChannel(key, (IHalInputChannel)sender, e.ChannelGroup, e.Device, e.IsIrregularTiming);
                    // Software-paced data come with their time stamps, and these are written
                    // together with the values.
                    writer.AddData(key, e.NewData.ToArray(), e.TimeStamps.ToArray());
                    logged[key].AddRange(e.NewData);
                    // The three channels belong to one scan and are expected to share their time
                    // stamps, so channel 0's list is the expected time list for all of them.
                    if (key == 0)
                        timeStamps.AddRange(e.TimeStamps);
                }
            };
            foreach (var channel in channels)
                channel.NewDataAvailable += onData;
            // With a manual stop, Run lets the scan go for 500 ms and then cancels it.
            HalRun.UseManualStop(hal);
            HalRun.Run(hal, TimeSpan.FromMilliseconds(500));
            // The writer is closed before the boards are unconfigured and before the file is read.
            writer.CloseAsync().Wait();
            HalRun.Unconfigure(hal);

            var reader = new TdmsStreamReader(path);
            // The one scan group is written as three file groups, one per subsystem.
            Assert.Equal(new[] { "Analog", "Digital", "Counter" }, reader.FileInfo.Subsystems.Select(subsystem => subsystem.Name));
            var received = Read(reader);

            Assert.True(reader.ReadComplete);
            Assert.Null(reader.ReadError);
            Assert.NotEmpty(timeStamps);
            for (int key = 0; key < channels.Count; key++)
            {
                var packets = received.Where(e => e.ChannelNumber == key).ToList();
                Assert.All(packets, e => Assert.True(e.IsIrregularTiming));
                Assert.Equal(logged[key], packets.SelectMany(e => e.Data));
                Assert.Equal(timeStamps, packets.SelectMany(e => e.TimeStamps));
            }
        }

        [Fact]
        public void FileOfANewerFormatVersionIsRefused()
        {
            string path = Path.Combine(_dir, "newer.tdms");
            using (var file = new TdmsFile(path, new TdmsFileOptions { Access = TdmsFileAccess.ReadWrite }))
            {
                // One above the writer's version, so the reader must refuse the file in its
                // constructor and report the version it found.
                file.AddProperty("FormatVersion", TdmsPropertyDataType.I32, TdmsStreamWriter.FORMAT_VERSION + 1);
                file.AddProperty("UISettings", TdmsPropertyDataType.TdmsString, ProjectXml);
            }

            var error = Assert.Throws<DataFormatVersionTooHighException>(() => new TdmsStreamReader(path));
            Assert.Equal(TdmsStreamWriter.FORMAT_VERSION + 1, error.FormatVersion);
        }

        [Fact]
        public void DataChannelWithoutItsKeyNamesTheMissingProperty()
        {
            string path = Path.Combine(_dir, "nokey.tdms");
            using (var file = new TdmsFile(path, new TdmsFileOptions { Access = TdmsFileAccess.ReadWrite }))
            {
                file.AddProperty("FormatVersion", TdmsPropertyDataType.I32, TdmsStreamWriter.FORMAT_VERSION);
                file.AddProperty("UISettings", TdmsPropertyDataType.TdmsString, ProjectXml);
                // The group carries StartTime, ScanRate and IsIrregularTiming, and the channel has
                // data, so the only property it lacks is the channel key.
                var group = new TdmsChannelGroup("Analog");
                file.AddChannelGroup(group);
                group.AddProperty("StartTime", TdmsPropertyDataType.TimeStamp, DateTime.Now);
                group.AddProperty("ScanRate", TdmsPropertyDataType.Double, 10.0);
                group.AddProperty("IsIrregularTiming", TdmsPropertyDataType.Boolean, false);
                var channel = new TdmsChannel("AI0", TdmsDataType.DoubleFloat);
                group.AddChannel(channel);
                channel.AppendData(new[] { 1.0, 2.0 });
            }

            var error = Assert.Throws<TdmsFilePropertyException>(() => new TdmsStreamReader(path));
            Assert.Equal(TdmsFileTags.ChannelKey, error.TagName);
        }

        [Fact]
        public void ProjectXmlIsReadZippedAsCreatedAndPlainAfterAnUpdate()
        {
            // The writer's constructor stores Base64(GZip(UTF-16 XML)); UpdateProjectXml stores the text.
            string path = Path.Combine(_dir, "update.tdms");
            using (var file = new TdmsFile(path, new TdmsFileOptions { Access = TdmsFileAccess.ReadWrite }))
            {
                file.AddProperty("FormatVersion", TdmsPropertyDataType.I32, TdmsStreamWriter.FORMAT_VERSION);
                // Stored as the writer's constructor stores it: zipped, then Base64 encoded.
                file.AddProperty("UISettings", TdmsPropertyDataType.TdmsString, Zip(ProjectXml));
            }
            Assert.Equal(ProjectXml, new TdmsStreamReader(path).FileInfo.ProjectXml);

            const string updatedXml = "<DAQamiProject Version=\"3.2\"><Setting Name=\"y\" /></DAQamiProject>";
            // UpdateProjectXml writes the XML back as plain text, so the reader has to accept both
            // forms.
            TdmsStreamWriter.UpdateProjectXml(path, updatedXml);
            Assert.Equal(updatedXml, new TdmsStreamReader(path).FileInfo.ProjectXml);
        }

        private static string Zip(string text)
        {
            // Encoding.Unicode is UTF-16 little-endian, which gives two bytes per character.
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            using (var output = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so that its last block and trailer
                // reach output; reading earlier would give a cut-off stream. MemoryStream.ToArray
                // still works after the stream is closed.
                using (var gs = new GZipStream(output, CompressionMode.Compress))
                    gs.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
