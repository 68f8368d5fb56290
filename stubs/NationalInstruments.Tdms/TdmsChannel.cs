// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsChannel
// (only the members this program calls): a named series of double samples with properties.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public class TdmsChannel
    {
        private readonly TdmsPropertySet _properties;
        private readonly List<Segment> _segments = new List<Segment>();

        public TdmsChannel(string name, TdmsDataType dataType)
        {
            Name = name;
            DataType = dataType;
            _properties = new TdmsPropertySet(this);
        }

        public string Name { get; private set; }

        public TdmsDataType DataType { get; private set; }

        /// <summary>The channel group the channel was added to; null before that.</summary>
        internal TdmsChannelGroup Group { get; set; }

        /// <summary>The number of samples in the channel.</summary>
        public long DataCount { get; private set; }

        public void AddProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            TdmsProperty property = _properties.Set(name, dataType, value);
            TdmsFile file = TdmsFile.FileOf(this);
            if (file != null)
                file.WriteProperty(property);
        }

        /// <summary>Null when the channel has no property of that name.</summary>
        public TdmsProperty GetProperty(string name)
        {
            return _properties.Get(name);
        }

        internal IEnumerable<TdmsProperty> Properties
        {
            get { return _properties.All; }
        }

        /// <summary>Appends the samples to the end of the channel, in the file.</summary>
        public void AppendData(double[] data)
        {
            TdmsFile file = TdmsFile.FileOf(this);
            if (file == null)
                throw new InvalidOperationException("The channel '" + Name + "' does not belong to a file.");
            if (data.Length > 0)
                file.WriteData(this, data);
        }

        /// <summary>
        /// Reads up to <paramref name="count"/> samples from <paramref name="startIndex"/>; fewer
        /// when the channel ends first. Only double samples exist.
        /// </summary>
        public IList<T> GetData<T>(long startIndex, int count)
        {
            if (typeof(T) != typeof(double))
                throw new NotSupportedException("Only double channel data is supported.");

            long available = Math.Max(0L, DataCount - Math.Max(0L, startIndex));
            int length = (int)Math.Max(0L, Math.Min(count, available));
            double[] result = new double[length];
            if (length > 0)
            {
                TdmsFile file = TdmsFile.FileOf(this);
                if (file == null)
                    throw new InvalidOperationException("The channel '" + Name + "' does not belong to a file.");

                long index = Math.Max(0L, startIndex);
                int segmentIndex = FindSegment(index);
                int done = 0;
                while (done < length)
                {
                    Segment segment = _segments[segmentIndex];
                    long offsetInSegment = index - segment.FirstIndex;
                    int take = (int)Math.Min(length - done, segment.Count - offsetInSegment);
                    file.ReadSamples(segment.FileOffset + offsetInSegment * sizeof(double), result, done, take);
                    done += take;
                    index += take;
                    segmentIndex++;
                }
            }
            return (IList<T>)(object)result;
        }

        /// <summary>Records that <paramref name="count"/> samples of the channel lie at <paramref name="fileOffset"/>.</summary>
        internal void AddSegment(long fileOffset, int count)
        {
            _segments.Add(new Segment(DataCount, fileOffset, count));
            DataCount += count;
        }

        private int FindSegment(long index)
        {
            int low = 0;
            int high = _segments.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (_segments[middle].FirstIndex <= index)
                    low = middle;
                else
                    high = middle - 1;
            }
            return low;
        }

        private struct Segment
        {
            public Segment(long firstIndex, long fileOffset, int count)
            {
                FirstIndex = firstIndex;
                FileOffset = fileOffset;
                Count = count;
            }

            public readonly long FirstIndex;
            public readonly long FileOffset;
            public readonly int Count;
        }
    }
}
