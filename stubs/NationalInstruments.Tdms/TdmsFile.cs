// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsFile
// (only the members this program calls): a data file of channel groups, channels and properties.
// The layout on disk is this stand-in's own (see TdmsStore.cs): every change is appended to the
// file as a record, so the file can be read while it is being written.
using System;

namespace NationalInstruments.Tdms
{
    public class TdmsFile : IDisposable
    {
        private readonly string _path;
        private readonly TdmsFileOptions _options;
        private readonly TdmsPropertySet _properties;
        private readonly TdmsChannelGroupCollection _groups = new TdmsChannelGroupCollection();
        private TdmsStore _store;
        private bool _loaded;
        private bool _loading;

        /// <summary>
        /// Opens the file, reading what it holds; with ReadWrite access a missing file is created.
        /// </summary>
        public TdmsFile(string path, TdmsFileOptions options)
        {
            _path = path;
            _options = options ?? new TdmsFileOptions();
            _properties = new TdmsPropertySet(this);
            AutoSave = true;
            Open();
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// When true (the default) every change is saved at once; when false, changes are saved by
        /// <see cref="Save"/> or <see cref="Close"/>.
        /// </summary>
        public bool AutoSave { get; set; }

        public bool IsOpen
        {
            get { return _store != null; }
        }

        /// <summary>
        /// Opens the file again after <see cref="Close"/>; the groups, channels and properties
        /// already known are kept. Does nothing when the file is open.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
                return;

            _store = TdmsStore.Open(_path, _options.Access == TdmsFileAccess.ReadWrite, _options.BufferingDisabled);
            if (!_loaded)
            {
                _loading = true;
                try
                {
                    _store.Load(this);
                }
                catch
                {
                    _store.Dispose();
                    _store = null;
                    throw;
                }
                finally
                {
                    _loading = false;
                }
                _loaded = true;
            }
        }

        /// <summary>Saves pending changes and closes the file.</summary>
        public void Close()
        {
            if (!IsOpen)
                return;
            try
            {
                _store.Flush();
            }
            finally
            {
                _store.Dispose();
                _store = null;
            }
        }

        /// <summary>Passes every change made so far to the file.</summary>
        public void Save()
        {
            GetOpenStore().Flush();
        }

        public void Dispose()
        {
            Close();
        }

        public void AddProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            WriteProperty(_properties.Set(name, dataType, value));
        }

        /// <summary>Null when the file has no property of that name.</summary>
        public TdmsProperty GetProperty(string name)
        {
            return _properties.Get(name);
        }

        /// <summary>Null when the file has no channel group of that name.</summary>
        public TdmsChannelGroup GetChannelGroup(string name)
        {
            TdmsChannelGroup group;
            _groups.TryGetValue(name, out group);
            return group;
        }

        public TdmsChannelGroupCollection GetChannelGroups()
        {
            return _groups;
        }

        public void AddChannelGroup(TdmsChannelGroup group)
        {
            _groups.Add(group);
            group.File = this;
            WriteGroup(group);
        }

        /// <summary>The file a property owner (file, channel group or channel) belongs to, or null.</summary>
        internal static TdmsFile FileOf(object owner)
        {
            TdmsFile file = owner as TdmsFile;
            if (file != null)
                return file;
            TdmsChannelGroup group = owner as TdmsChannelGroup;
            if (group != null)
                return group.File;
            TdmsChannel channel = owner as TdmsChannel;
            if (channel != null && channel.Group != null)
                return channel.Group.File;
            return null;
        }

        internal void WriteProperty(TdmsProperty property)
        {
            if (_loading)
                return;
            TdmsStore store = GetOpenStore();
            TdmsChannelGroup group = property.Owner as TdmsChannelGroup;
            TdmsChannel channel = property.Owner as TdmsChannel;
            if (channel != null)
                store.AppendChannelProperty(channel.Group.Name, channel.Name, property);
            else if (group != null)
                store.AppendGroupProperty(group.Name, property);
            else
                store.AppendFileProperty(property);
            Saved();
        }

        internal void WriteChannel(TdmsChannel channel)
        {
            if (_loading)
                return;
            TdmsStore store = GetOpenStore();
            store.AppendChannel(channel.Group.Name, channel.Name, channel.DataType);
            foreach (TdmsProperty property in channel.Properties)
                store.AppendChannelProperty(channel.Group.Name, channel.Name, property);
            Saved();
        }

        internal void WriteData(TdmsChannel channel, double[] data)
        {
            long offset = GetOpenStore().AppendData(channel.Group.Name, channel.Name, data);
            channel.AddSegment(offset, data.Length);
            Saved();
        }

        internal void ReadSamples(long fileOffset, double[] destination, int destinationIndex, int count)
        {
            GetOpenStore().ReadSamples(fileOffset, destination, destinationIndex, count);
        }

        private void WriteGroup(TdmsChannelGroup group)
        {
            if (_loading)
                return;
            TdmsStore store = GetOpenStore();
            store.AppendGroup(group.Name);
            foreach (TdmsProperty property in group.Properties)
                store.AppendGroupProperty(group.Name, property);
            foreach (TdmsChannel channel in group.GetChannels())
            {
                store.AppendChannel(group.Name, channel.Name, channel.DataType);
                foreach (TdmsProperty property in channel.Properties)
                    store.AppendChannelProperty(group.Name, channel.Name, property);
            }
            Saved();
        }

        private void Saved()
        {
            if (AutoSave)
                _store.Flush();
        }

        private TdmsStore GetOpenStore()
        {
            if (_store == null)
                throw new InvalidOperationException("The file '" + _path + "' is closed.");
            return _store;
        }
    }
}
