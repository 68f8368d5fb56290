/*
 * Carries one file path, fixed at construction, to handlers of file-information change events.
 */
using System;

namespace RentaZa.DAQami.Service
{
    public class FileInfoChangedEventArgs : EventArgs
    {
        public FileInfoChangedEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
