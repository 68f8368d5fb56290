/*
 * Contract for a data-file reader: BeginRead takes a config version, data and completion arrive
 * through events, and state is exposed afterwards.
 */
using System;
using System.Threading.Tasks;

namespace RentaZa.DAQami.DataFiles
{
    // Definition of what TDMS reader needs to implement 
    public interface IDataFileStreamReader
    {
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<ReadCompletedEventArgs> ReadCompleted;

        Task BeginRead(double configVersion);

        bool ReadComplete { get; }

        Exception ReadError { get; }
    }
}
