namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// When scanning has finished, what to do with the temp auto-export file.
    /// </summary>
    public enum AutoExportMode
    {
        /// <summary>
        /// Always export the temp auto-export file to ...\Documents\DAQami\Data
        /// </summary>
        AlwaysExport,

        /// <summary>
        ///  Toss the temp auto-export file.
        /// </summary>
        NeverExport,

        /// <summary>
        /// Prompts user with a Yes, No dialog inviting the user to export the temp auto-export file to ...\Documents\DAQami\Data.
        /// </summary>
        AlwaysAsk,
    }
}
