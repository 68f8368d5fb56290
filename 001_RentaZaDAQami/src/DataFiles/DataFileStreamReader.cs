using System;
using System.IO;
using System.Threading.Tasks;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// Reader for the data files that are neither TDMS (.tdms) nor legacy .mcd files, which in
    /// practice means legacy .mcx files. The layout of those files is not known to this version, so
    /// opening one reports that its format cannot be read.
    /// </summary>
    public class DataFileStreamReader : IDataFileStreamReader
    {
        private readonly TdmsDataFileInfo _fileInfo = null;

        public event EventHandler<DataAvailableEventArgs> DataAvailable = delegate { };
        public event EventHandler<ReadCompletedEventArgs> ReadCompleted = delegate { };

        public DataFileStreamReader(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(null, path);

            throw new NotSupportedException("The format of data files with the extension '" + Path.GetExtension(path) + "' cannot be read.");
        }

        public TdmsDataFileInfo FileInfo
        {
            get { return _fileInfo; }
        }

        public Task BeginRead(double configVersion)
        {
            throw new NotSupportedException();
        }

        public bool ReadComplete
        {
            get { return true; }
        }

        public Exception ReadError
        {
            get { return null; }
        }
    }
}
