using System;

// In RentaZa.DAQami (not .DataFiles) because it is thrown by the data file writer and caught by the
// acquisition service, and this is the namespace both see.
namespace RentaZa.DAQami
{
    /// <summary>
    /// The data file name holds characters the TDMS library cannot use under the system locale.
    /// </summary>
    public class TdmsFileNameDoesNotMatchSystemLocaleException : Exception
    {
        public TdmsFileNameDoesNotMatchSystemLocaleException(string fileName)
            : base("The data file name '" + fileName + "' does not match the system locale.")
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
