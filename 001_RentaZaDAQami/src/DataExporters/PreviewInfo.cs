namespace RentaZa.DAQami.DataExporters
{
    /// <summary>
    /// The preview of one export file: a header naming the device and subsystem, and the text the
    /// file would start with.
    /// </summary>
    public class PreviewInfo
    {
        public PreviewInfo(string header, string text)
        {
            Header = header;
            Text = text;
        }

        public string Header { get; private set; }

        public string Text { get; private set; }
    }
}
