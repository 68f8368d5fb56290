/*
 * Turns an open TDMS data file into a plain summary: the file name, the stored project XML and one
 * TdmsSubsystemInfo per channel group, in the file's group order. The format version is checked
 * first, so a file that is too new fails before anything else is read. Every required property
 * goes through GetValue, which throws TdmsFilePropertyException when the property is missing or
 * has another type. For each group, ChannelKeys follows the channel positions, with -1 for the
 * time stamp channel of irregular timing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using NationalInstruments.Tdms;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// The properties and channel layout of a data file written by <see cref="TdmsStreamWriter"/>.
    /// Everything is copied in the constructor, so the file may be closed afterwards.
    /// </summary>
    public class TdmsDataFileInfo
    {
        /// <summary>
        /// Marks the time stamp channel in ChannelKeys, since that channel carries no ChannelKey
        /// property.
        /// </summary>
        private const int NO_CHANNEL_KEY = -1;

        public TdmsDataFileInfo(TdmsFile file)
        {
            FileName = file.Path;

            int formatVersion = GetValue<int>(file.GetProperty(TdmsFileTags.FormatVersion), TdmsFileTags.FormatVersion);
            // Versions equal to or below the writer's own are accepted.
            if (formatVersion > TdmsStreamWriter.FORMAT_VERSION)
                throw new DataFormatVersionTooHighException(formatVersion);

            ProjectXml = DecodeProjectXml(GetValue<string>(file.GetProperty(TdmsFileTags.UiSettings), TdmsFileTags.UiSettings));

            var subsystems = new List<TdmsSubsystemInfo>();
            foreach (TdmsChannelGroup group in file.GetChannelGroups())
                subsystems.Add(ReadSubsystem(group));
            Subsystems = subsystems;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// The project (configuration) XML stored with the data.
        /// </summary>
        public string ProjectXml { get; private set; }

        public IList<TdmsSubsystemInfo> Subsystems { get; private set; }

        private static TdmsSubsystemInfo ReadSubsystem(TdmsChannelGroup group)
        {
            DateTime startTime = GetValue<DateTime>(group.GetProperty(TdmsFileTags.StartTime), TdmsFileTags.StartTime);
            // Irregularly timed groups must still carry a double scan rate property.
            double scanRate = GetValue<double>(group.GetProperty(TdmsFileTags.ScanRate), TdmsFileTags.ScanRate);
            bool isIrregularTiming = GetValue<bool>(group.GetProperty(TdmsFileTags.IsIrregularTiming), TdmsFileTags.IsIrregularTiming);

            TdmsChannelCollection channels = group.GetChannels();
            var channelKeys = new List<int>();
            long maxDataCount = 0;
            for (int i = 0; i < channels.Count; i++)
            {
                TdmsChannel channel = channels[i];
                // The longest channel sets the count, the time stamp channel included.
                maxDataCount = Math.Max(maxDataCount, channel.DataCount);

                // The writer creates the time stamp channel before the data channels of the group.
                if (isIrregularTiming && i == 0)
                {
                    if (channel.Name != TdmsFileTags.TimeStamps)
                        throw new TdmsFilePropertyException(TdmsFileTags.TimeStamps);
                    // An irregular group whose first channel is not named as time stamps is
                    // rejected above.
                    channelKeys.Add(NO_CHANNEL_KEY);
                }
                else
                {
                    channelKeys.Add(GetValue<int>(channel.GetProperty(TdmsFileTags.ChannelKey), TdmsFileTags.ChannelKey));
                }
            }

            // An empty group or a scan rate of zero or less leaves the end time equal to the start
            // time.
            DateTime endTime = startTime;
            if (isIrregularTiming)
            {
                if (channels.Count > 0 && channels[0].DataCount > 0)
                    endTime = startTime.AddSeconds(channels[0].GetData<double>(channels[0].DataCount - 1, 1)[0]);
            }
            else if (maxDataCount > 0 && scanRate > 0)
            {
                // The last sample index over the rate, for example 1001 samples at 100 Hz end
                // (1001 - 1) / 100 = 10 s after the start.
                endTime = startTime.AddSeconds((maxDataCount - 1) / scanRate);
            }

            return new TdmsSubsystemInfo(group.Name, startTime, endTime, scanRate, isIrregularTiming, channelKeys, maxDataCount);
        }

        private static T GetValue<T>(TdmsProperty property, string tagName)
        {
            object value = property == null ? null : property.GetValue();
            // A boxed value only matches its exact type, so a property stored as double but asked
            // for as int throws.
            if (!(value is T))
                throw new TdmsFilePropertyException(tagName);
            return (T)value;
        }

        /// <summary>
        /// A new file holds the XML as Base64 of the gzip of its UTF-16 bytes (TdmsStreamWriter
        /// constructor); TdmsStreamWriter.UpdateProjectXml stores it as plain text. Both are read.
        /// </summary>
        private static string DecodeProjectXml(string value)
        {
            // The Base64 alphabet has no '<', so leading '<' after whitespace reliably means plain
            // XML.
            if (value.TrimStart().StartsWith("<", StringComparison.Ordinal))
                return value;

            try
            {
                byte[] zipped = Convert.FromBase64String(value);
                using (var input = new MemoryStream(zipped))
                using (var gs = new GZipStream(input, CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    gs.CopyTo(output);
                    // Encoding.Unicode is UTF-16 little-endian, the bytes the writer compressed.
                    return Encoding.Unicode.GetString(output.ToArray());
                }
            }
            catch (FormatException)
            {
                // Text that is not Base64 (FormatException) or bytes that are not gzip
                // (InvalidDataException) both report the settings property as invalid.
                throw new TdmsFilePropertyException(TdmsFileTags.UiSettings);
            }
            catch (InvalidDataException)
            {
                throw new TdmsFilePropertyException(TdmsFileTags.UiSettings);
            }
        }
    }
}
