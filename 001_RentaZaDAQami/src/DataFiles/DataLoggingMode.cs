namespace RentaZa.DAQami.DataFiles
{
    // Enum for data log file management options
    public enum DataLoggingMode
    {
        /// <summary>
        /// This has the same members in the same order as DataLoggerMode, so the two types map one
        /// to one by numeric value.
        /// </summary>
        CreateNewFile,
        OverwriteTargetFile
    }
}
