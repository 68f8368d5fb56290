using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RentaZa.DAQami.DataFiles;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// A temporary folder for the data files of one test, the project XML they carry, and a read
    /// of a whole file as HistoryDataService reads it.
    /// </summary>
    public abstract class DataFileTestBase : IDisposable
    {
        protected const string ProjectXml = "<DAQamiProject Version=\"3.2\"><Setting Name=\"x\" /></DAQamiProject>";
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), "DataFileTests_" + Guid.NewGuid().ToString("N"));

        protected DataFileTestBase()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>
        /// Runs Progress callbacks at once on the reporting thread, as the UI thread would in turn.
        /// </summary>
        private class InlineSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        protected static List<DataAvailableEventArgs> Read(TdmsStreamReader reader)
        {
            var received = new List<DataAvailableEventArgs>();
            reader.DataAvailable += (sender, e) => { lock (received) received.Add(e); };
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineSynchronizationContext());
            try
            {
                reader.BeginRead(3.2).Wait();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return received.OrderBy(e => e.StartIndex).ToList();
        }
    }
}
