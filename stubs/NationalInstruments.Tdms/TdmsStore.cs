// Part of the stand-in for National Instruments Measurement Studio's TDMS library: the file layout,
// which is this stand-in's own and not the real TDMS format.
//
// The file starts with the 8 ASCII bytes "RZTDMS01" and then holds records, appended in the order
// the changes were made; nothing is ever rewritten. A record is
//   byte type, int32 headerLength, int32 dataLength, header bytes, data bytes   (little-endian)
// and the header, written with BinaryWriter (strings length-prefixed UTF-8), is
//   1 file property     property
//   2 channel group     group name
//   3 group property    group name, property
//   4 channel           group name, channel name, int32 data type
//   5 channel property  group name, channel name, property
//   6 channel data      group name, channel name        (data: the samples as doubles)
// where a property is: string name, byte data type, value (int32, double, bool, string, or a
// DateTime as Int64 from ToBinary). A later property record of the same name replaces the value.
// Reading stops at the first record that is cut off, so a file can be read while it is written,
// and a file left by a crash keeps every complete record.
using System;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    internal sealed class TdmsStore : IDisposable
    {
        private const int RecordPrefixLength = 9;
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("RZTDMS01");

        private enum RecordType : byte
        {
            FileProperty = 1,
            ChannelGroup = 2,
            GroupProperty = 3,
            Channel = 4,
            ChannelProperty = 5,
            ChannelData = 6
        }

        private readonly object _lock = new object();
        private readonly FileStream _stream;
        private readonly bool _writable;
        private long _end;

        private TdmsStore(FileStream stream, bool writable)
        {
            _stream = stream;
            _writable = writable;
        }

        /// <summary>
        /// Opens the file for writing (created when missing; others may read it meanwhile) or for
        /// reading only (it must exist; others may be writing it).
        /// </summary>
        public static TdmsStore Open(string path, bool writable, bool bufferingDisabled)
        {
            FileStream stream;
            if (writable)
                stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete, bufferingDisabled ? 1 : 65536);
            else
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536);

            TdmsStore store = new TdmsStore(stream, writable);
            try
            {
                store.CheckSignature();
            }
            catch
            {
                stream.Dispose();
                throw;
            }
            return store;
        }

        private void CheckSignature()
        {
            if (_stream.Length == 0)
            {
                if (_writable)
                {
                    _stream.Write(Signature, 0, Signature.Length);
                    _stream.Flush();
                }
                _end = _stream.Length;
                return;
            }

            byte[] signature = new byte[Signature.Length];
            _stream.Position = 0;
            if (ReadFully(signature, 0, signature.Length) != signature.Length || !SameBytes(signature, Signature))
                throw new IOException("The file '" + _stream.Name + "' is not a data file of this program's layout.");
            _end = _stream.Length;
        }

        /// <summary>Rebuilds the groups, channels and properties of <paramref name="file"/> from the records.</summary>
        public void Load(TdmsFile file)
        {
            lock (_lock)
            {
                long length = _stream.Length;
                long position = length == 0 ? 0 : Signature.Length;
                byte[] prefix = new byte[RecordPrefixLength];
                while (position + RecordPrefixLength <= length)
                {
                    _stream.Position = position;
                    if (ReadFully(prefix, 0, prefix.Length) != prefix.Length)
                        break;
                    RecordType type = (RecordType)prefix[0];
                    int headerLength = BitConverter.ToInt32(prefix, 1);
                    int dataLength = BitConverter.ToInt32(prefix, 5);
                    long dataOffset = position + RecordPrefixLength + headerLength;
                    long recordEnd = dataOffset + dataLength;
                    if (headerLength < 0 || dataLength < 0 || recordEnd > length)
                        break;

                    byte[] header = new byte[headerLength];
                    if (ReadFully(header, 0, headerLength) != headerLength)
                        break;
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(header), Encoding.UTF8))
                        LoadRecord(file, type, reader, dataOffset, dataLength);
                    position = recordEnd;
                }

                _end = Math.Max(position, length == 0 ? 0 : Signature.Length);
                // A record cut off by a crash is dropped, so new records follow the last whole one.
                if (_writable && _end < length)
                    _stream.SetLength(_end);
            }
        }

        private static void LoadRecord(TdmsFile file, RecordType type, BinaryReader reader, long dataOffset, int dataLength)
        {
            TdmsChannelGroup group;
            TdmsChannel channel;
            switch (type)
            {
                case RecordType.FileProperty:
                    ReadProperty(reader, file.AddProperty);
                    break;
                case RecordType.ChannelGroup:
                    string groupName = reader.ReadString();
                    if (file.GetChannelGroup(groupName) == null)
                        file.AddChannelGroup(new TdmsChannelGroup(groupName));
                    break;
                case RecordType.GroupProperty:
                    group = file.GetChannelGroup(reader.ReadString());
                    if (group != null)
                        ReadProperty(reader, group.AddProperty);
                    break;
                case RecordType.Channel:
                    group = file.GetChannelGroup(reader.ReadString());
                    string channelName = reader.ReadString();
                    TdmsDataType dataType = (TdmsDataType)reader.ReadInt32();
                    if (group != null && group.GetChannel(channelName) == null)
                        group.AddChannel(new TdmsChannel(channelName, dataType));
                    break;
                case RecordType.ChannelProperty:
                    channel = FindChannel(file, reader);
                    if (channel != null)
                        ReadProperty(reader, channel.AddProperty);
                    break;
                case RecordType.ChannelData:
                    channel = FindChannel(file, reader);
                    if (channel != null)
                        channel.AddSegment(dataOffset, dataLength / sizeof(double));
                    break;
            }
        }

        private static TdmsChannel FindChannel(TdmsFile file, BinaryReader reader)
        {
            TdmsChannelGroup group = file.GetChannelGroup(reader.ReadString());
            string channelName = reader.ReadString();
            return group == null ? null : group.GetChannel(channelName);
        }

        private static void ReadProperty(BinaryReader reader, Action<string, TdmsPropertyDataType, object> add)
        {
            string name = reader.ReadString();
            TdmsPropertyDataType dataType = (TdmsPropertyDataType)reader.ReadByte();
            object value;
            switch (dataType)
            {
                case TdmsPropertyDataType.I32:
                    value = reader.ReadInt32();
                    break;
                case TdmsPropertyDataType.Double:
                    value = reader.ReadDouble();
                    break;
                case TdmsPropertyDataType.Boolean:
                    value = reader.ReadBoolean();
                    break;
                case TdmsPropertyDataType.TimeStamp:
                    value = DateTime.FromBinary(reader.ReadInt64());
                    break;
                case TdmsPropertyDataType.TdmsString:
                    value = reader.ReadString();
                    break;
                default:
                    return;
            }
            add(name, dataType, value);
        }

        private static void WriteProperty(BinaryWriter writer, TdmsProperty property)
        {
            writer.Write(property.Name);
            writer.Write((byte)property.DataType);
            object value = property.GetValue();
            switch (property.DataType)
            {
                case TdmsPropertyDataType.I32:
                    writer.Write((int)value);
                    break;
                case TdmsPropertyDataType.Double:
                    writer.Write((double)value);
                    break;
                case TdmsPropertyDataType.Boolean:
                    writer.Write((bool)value);
                    break;
                case TdmsPropertyDataType.TimeStamp:
                    writer.Write(((DateTime)value).ToBinary());
                    break;
                case TdmsPropertyDataType.TdmsString:
                    writer.Write((string)value);
                    break;
            }
        }

        public void AppendFileProperty(TdmsProperty property)
        {
            Append(RecordType.FileProperty, writer => WriteProperty(writer, property), null);
        }

        public void AppendGroup(string groupName)
        {
            Append(RecordType.ChannelGroup, writer => writer.Write(groupName), null);
        }

        public void AppendGroupProperty(string groupName, TdmsProperty property)
        {
            Append(RecordType.GroupProperty, writer =>
            {
                writer.Write(groupName);
                WriteProperty(writer, property);
            }, null);
        }

        public void AppendChannel(string groupName, string channelName, TdmsDataType dataType)
        {
            Append(RecordType.Channel, writer =>
            {
                writer.Write(groupName);
                writer.Write(channelName);
                writer.Write((int)dataType);
            }, null);
        }

        public void AppendChannelProperty(string groupName, string channelName, TdmsProperty property)
        {
            Append(RecordType.ChannelProperty, writer =>
            {
                writer.Write(groupName);
                writer.Write(channelName);
                WriteProperty(writer, property);
            }, null);
        }

        /// <summary>Appends the samples; returns the file position of the first one.</summary>
        public long AppendData(string groupName, string channelName, double[] data)
        {
            return Append(RecordType.ChannelData, writer =>
            {
                writer.Write(groupName);
                writer.Write(channelName);
            }, data);
        }

        /// <summary>Writes one record at the end of the file; returns the position of its data.</summary>
        private long Append(RecordType type, Action<BinaryWriter> writeHeader, double[] data)
        {
            byte[] header;
            using (MemoryStream headerStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(headerStream, Encoding.UTF8))
                    writeHeader(writer);
                header = headerStream.ToArray();
            }

            int dataLength = data == null ? 0 : data.Length * sizeof(double);
            byte[] record = new byte[RecordPrefixLength + header.Length + dataLength];
            record[0] = (byte)type;
            Buffer.BlockCopy(BitConverter.GetBytes(header.Length), 0, record, 1, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(dataLength), 0, record, 5, 4);
            Buffer.BlockCopy(header, 0, record, RecordPrefixLength, header.Length);
            if (dataLength > 0)
                Buffer.BlockCopy(data, 0, record, RecordPrefixLength + header.Length, dataLength);

            lock (_lock)
            {
                long recordStart = _end;
                _stream.Position = recordStart;
                _stream.Write(record, 0, record.Length);
                _end = recordStart + record.Length;
                return recordStart + RecordPrefixLength + header.Length;
            }
        }

        /// <summary>Reads <paramref name="count"/> samples starting at a file position.</summary>
        public void ReadSamples(long fileOffset, double[] destination, int destinationIndex, int count)
        {
            byte[] bytes = new byte[count * sizeof(double)];
            lock (_lock)
            {
                _stream.Position = fileOffset;
                if (ReadFully(bytes, 0, bytes.Length) != bytes.Length)
                    throw new EndOfStreamException("The data file '" + _stream.Name + "' ends before the channel data.");
            }
            Buffer.BlockCopy(bytes, 0, destination, destinationIndex * sizeof(double), bytes.Length);
        }

        public void Flush()
        {
            lock (_lock)
            {
                if (_writable)
                    _stream.Flush();
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        private int ReadFully(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = _stream.Read(buffer, offset + total, count - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }

        private static bool SameBytes(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
                return false;
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                    return false;
            }
            return true;
        }
    }
}
