/*
 * Property names kept as constants so the code writing TDMS data files and the code reading them
 * use identical keys.
 */
namespace RentaZa.DAQami.DataFiles
{
    public static class TdmsFileTags
    {
        public const string IsIrregularTiming = "IsIrregularTiming";
        public const string ChannelKey = "ChannelKey";
        public const string StartTime = "StartTime";
        public const string ScanRate = "ScanRate";
        public const string TimeStamps = "TimeStamps";
        /// <summary>
        /// The stored text is spelled "UISettings".
        /// </summary>
        public const string UiSettings = "UISettings";
        public const string FormatVersion = "FormatVersion";
    }
}
