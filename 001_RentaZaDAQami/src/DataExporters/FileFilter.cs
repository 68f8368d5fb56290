namespace RentaZa.DAQami.DataExporters
{
    /// <summary>
    /// One entry of a file dialog filter: the label shown and the pattern, such as "*.csv".
    /// </summary>
    public class FileFilter
    {
        public FileFilter(string label, string extension)
        {
            Label = label;
            Extension = extension;
        }

        public string Label { get; private set; }

        public string Extension { get; private set; }
    }
}
